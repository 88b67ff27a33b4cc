/*
 * Defines contracts for company and contact records keyed by a value type TKey. Each record's own
 * ID is a plain TKey, while links to other records are nullable TKey. The free-text properties are
 * plain strings, and nothing here constrains their content.
 */
using System;
using Talrenia.Common.Models;

namespace Talrenia.Company.Models;

#region <Interfaces>

public interface ICompany<TKey>
    where TKey : struct, IEquatable<TKey>
{

    string AccountNumber { get; set; }
    bool Active { get; set; }
    DateTime? AddDate { get; set; }
    string Address1 { get; set; }
    string Address2 { get; set; }
    string AddUser { get; set; }
    string BuyerCode { get; set; }
    DateTime? ChangeDate { get; set; }
    string ChangeUser { get; set; }
    string City { get; set; }
    string CompanyName { get; set; }
    string CompanyNumber { get; set; }
    string Country { get; set; }
    decimal? CreditLimit { get; set; }
    string CreditStatusSys { get; set; }
    string CustomerGroupCode { get; set; }
    string FOBCode { get; set; }
    TKey? GLDistributionHeaderID { get; set; }
    TKey IDCompany { get; set; }
    string IndustryCode { get; set; }
    /// <summary>
    /// These three flags are independent booleans, so one company can be marked as customer and
    /// supplier at once.
    /// </summary>
    bool IsCustomer { get; set; }
    bool IsOther { get; set; }
    bool IsSupplier { get; set; }
    TKey? PaymentTermID { get; set; }
    string Phone { get; set; }
    TKey? SalesRepID { get; set; }
    string ShippingMethodCode { get; set; }
    string State { get; set; }
    bool TaxExempt { get; set; }
    string TaxID { get; set; }
    /// <summary>
    /// Unlike CreditLimit, TaxRate is non-nullable, so it always holds a value.
    /// </summary>
    decimal TaxRate { get; set; }
    string Website { get; set; }
    string ZipCode { get; set; }

}

/// <summary>
/// Contact audit data comes from IAudit, whereas company records declare their own add and change
/// fields.
/// </summary>
public interface IContact<TKey> : IAudit
    where TKey : struct, IEquatable<TKey>
{
    bool Active { get; set; }
    /// <summary>
    /// Nullable, so a contact may exist without a linked company.
    /// </summary>
    TKey? CompanyID { get; set; }
    string EmailAddress { get; set; }
    string EmergencyContactName { get; set; }
    string EmergencyContactPhone { get; set; }
    string EmergencyContactRelation { get; set; }
    string FirstName { get; set; }
    TKey IDContact { get; set; }
    string LastName { get; set; }
    string MobilePhone { get; set; }
    string OfficePhone { get; set; }
    bool Primary { get; set; }
    string TitleCode { get; set; }
    string UserID { get; set; }
}

#endregion

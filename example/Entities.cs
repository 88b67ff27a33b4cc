/*
 * The example caller's tables: companies, contacts, code tables and system code tables.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Talrenia.Common.Models;
using Talrenia.Company.Models;

namespace Talrenia.Company.Example;

/// <summary>
/// Company row that the library reaches only as ICompany&lt;int&gt;, with int as the key type the
/// example passes as TKey throughout. Its string columns have no initializers, so a new Company
/// holds null in each of them until it is set.
/// </summary>
public class Company : ICompany<int>
{
    /// <summary>
    /// EF Core's key convention looks for Id or CompanyId, and IDCompany matches neither, so
    /// without [Key] the model would have no key and building it would fail. As an int key, its
    /// value is generated on insert, which is why callers read IDCompany back after saving.
    /// </summary>
    [Key]
    public int IDCompany { get; set; }
    public string AccountNumber { get; set; }
    public bool Active { get; set; }
    public DateTime? AddDate { get; set; }
    public string Address1 { get; set; }
    public string Address2 { get; set; }
    public string AddUser { get; set; }
    public string BuyerCode { get; set; }
    public DateTime? ChangeDate { get; set; }
    public string ChangeUser { get; set; }
    public string City { get; set; }
    public string CompanyName { get; set; }
    public string CompanyNumber { get; set; }
    public string Country { get; set; }
    public decimal? CreditLimit { get; set; }
    public string CreditStatusSys { get; set; }
    public string CustomerGroupCode { get; set; }
    public string FOBCode { get; set; }
    public int? GLDistributionHeaderID { get; set; }
    public string IndustryCode { get; set; }
    public bool IsCustomer { get; set; }
    public bool IsOther { get; set; }
    public bool IsSupplier { get; set; }
    public int? PaymentTermID { get; set; }
    public string Phone { get; set; }
    public int? SalesRepID { get; set; }
    public string ShippingMethodCode { get; set; }
    public string State { get; set; }
    public bool TaxExempt { get; set; }
    public string TaxID { get; set; }
    /// <summary>
    /// Unlike the nullable CreditLimit, TaxRate cannot be null, so a company without a rate stores
    /// 0.
    /// </summary>
    public decimal TaxRate { get; set; }
    public string Website { get; set; }
    public string ZipCode { get; set; }
}

public class Contact : IContact<int>
{
    [Key]
    public int IDContact { get; set; }
    public bool Active { get; set; }
    /// <summary>
    /// Nullable, so a contact can be stored without a company; the tests add such contacts
    /// directly.
    /// </summary>
    public int? CompanyID { get; set; }
    public string EmailAddress { get; set; }
    public string EmergencyContactName { get; set; }
    public string EmergencyContactPhone { get; set; }
    public string EmergencyContactRelation { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string MobilePhone { get; set; }
    public string OfficePhone { get; set; }
    public bool Primary { get; set; }
    public string TitleCode { get; set; }
    public string UserID { get; set; }
    public string AddUser { get; set; }
    public DateTime? AddDate { get; set; }
    public string ChangeUser { get; set; }
    public DateTime? ChangeDate { get; set; }
}

/// <summary>
/// Shared shape of the code tables. The string Code is the key, so two rows of one table cannot
/// share a code. Each subclass below is its own entity type with its own DbSet in ExampleDbContext.
/// </summary>
public abstract class CodeTable : ICode
{
    [Key]
    public string Code { get; set; }
    public string Description { get; set; }
    public bool Active { get; set; }
    public int Sequence { get; set; }
}

public class CodeIndustry : CodeTable { }
public class CodeFOB : CodeTable { }
public class CodeBuyer : CodeTable { }
public class CodeShippingMethod : CodeTable { }
public class CodeCustomerGroup : CodeTable { }
public class CodeTitle : CodeTable { }

/// <summary>
/// System code tables carry only their key value, SysValue.
/// </summary>
public abstract class SysTable : ISysCode
{
    [Key]
    public string SysValue { get; set; }
}

public class SysCreditStatus : SysTable { }
public class SysTermType : SysTable { }

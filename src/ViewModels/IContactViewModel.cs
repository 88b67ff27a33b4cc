/*
 * Extends the stored contact with display and account fields: company and status details, image
 * data, then login, password and role details from the user account, and finally view-only helpers
 * such as full name and location.
 */
using Talrenia.Common.Models;

namespace Talrenia.Company.ViewModels
{
    /// <summary>
    /// Contains info relevant to the Contact read from the DB and info related to AspNet User tables.
    /// The extra info such as pwd dates can be important details for administrators for security reporting.
    /// </summary>
    public interface IContactViewModel<TKey> : IContact<TKey> where TKey : struct, IEquatable<TKey>
    {
        /// <summary>
        /// If this Contact has a related company.
        /// </summary>
        string CompanyName { get; set; }

        string ContactTitle { get; set; }

        bool IsAgent { get; set; }

        bool IsIC { get; set; }

        /// <summary>
        /// Indicates business logic restricting deleting the record.  Often because its required.
        /// </summary>
        bool CantDelete { get; set; }

        string Status { get; set; }

        /// <summary>
        /// The image can travel as raw bytes here, or as a storage identifier in AzureBlobID.
        /// </summary>
        byte[] ContactImage { get; set; }

        string AzureBlobID { get; set; }

        string ImageDescription { get; set; }

        // from user table

        DateTime? LoginDate { get; set; }

        /// <summary>
        /// This is nullable so a contact with no recorded value can still be represented.
        /// </summary>
        DateTime? LastPasswordSetDate { get; set; }

        bool UserActive { get; set; }

        /// <summary>
        /// One or more Roles from AspNetUser.  Not the same as Groups from a UI perspective. 
        /// </summary>
        string Roles { get; set; }

        bool EditRole { get; set; }

        /*ViewModel Extensions*/

        string FullName { get; set; }

        string Location { get; set; }

        bool CompanyRecord { get; set; }

        int? EmployeeNumberControl { get; set; }
    }
}

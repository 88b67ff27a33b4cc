/*
 * The example caller's view models and its subclasses of the library's logic classes.
 */
using Talrenia.Company.Helpers;
using Talrenia.Company.ViewModels;

namespace Talrenia.Company.Example;

/// <summary>
/// Adds no members. As a Company subclass it holds each column, so the company model and the entity
/// share one set of property names and types.
/// </summary>
public class CompanyViewModel : Company, ICompanyViewModel<int> { }

/// <summary>
/// Extra fields for display and account state that the Contact table lacks. The contact tests
/// expect CompanyName to be filled from the company, and UserActive to make the email required.
/// </summary>
public class ContactViewModel : Contact, IContactViewModel<int>
{
    public string CompanyName { get; set; }
    public string ContactTitle { get; set; }
    public bool IsAgent { get; set; }
    public bool IsIC { get; set; }
    public bool CantDelete { get; set; }
    public string Status { get; set; }
    public byte[] ContactImage { get; set; }
    public string AzureBlobID { get; set; }
    public string ImageDescription { get; set; }
    public DateTime? LoginDate { get; set; }
    public DateTime? LastPasswordSetDate { get; set; }
    public bool UserActive { get; set; }
    public string Roles { get; set; }
    public bool EditRole { get; set; }
    public string FullName { get; set; }
    public string Location { get; set; }
    public bool CompanyRecord { get; set; }
    public int? EmployeeNumberControl { get; set; }
}

/// <summary>
/// Both classes fix the context type to ExampleDbContext and pass it on to the library's base
/// class.
/// </summary>
public class CompanyLogic(ExampleDbContext db) : BaseCompanyLogic<int>(db);

public class ContactLogic(ExampleDbContext db) : BaseContactLogic<int>(db);

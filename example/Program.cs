/*
 * Example caller: runs one company and contact round on a SQLite file, then imports a workbook.
 * Usage: Talrenia.Company.Example <database.db> [company|contact <workbook.xlsx> [company id]]
 */
using Talrenia.Common.Excel;
using Talrenia.Company.Imports;

namespace Talrenia.Company.Example;

public static class Program
{
    public static async Task<int> Main(string[] args)
    {
        // Accepts exactly one argument, or three or more. Two is refused: a database and a kind
        // without a workbook gives exit code 2.
        if (args.Length < 1 || (args.Length > 1 && args.Length < 3))
        {
            Console.Error.WriteLine("Usage: Talrenia.Company.Example <database.db> [company|contact <workbook.xlsx> [company id]]");
            return 2;
        }

        using var db = new ExampleDbContext(args[0]);
        // EnsureCreated makes the file and tables from the model when the database is missing, and
        // leaves an existing one as it is.
        db.Database.EnsureCreated();

        var companies = new CompanyLogic(db);
        var company = companies.NewCompany<CompanyViewModel>();
        // Numbers the new company after the row count: an empty database gives EX1, and one
        // holding two companies gives EX3. ValidateCompany reports a number that is already taken,
        // and Main then returns 1.
        company.CompanyNumber = "EX" + (db.Companies.Count() + 1);
        company.CompanyName = "Example Company";
        company.Active = true;
        var errors = companies.ValidateCompany(company);
        if (!errors.IsValid)
        {
            foreach (var error in errors.Errors) Console.WriteLine($"{error.Key}: {string.Join(" ", error.Value)}");
            return 1;
        }
        var added = await companies.AddCompany(company);
        // The id is known only after AddCompany; the city change then goes through SaveCompany on
        // the model loaded by that id.
        var loaded = await companies.GetCompany<CompanyViewModel>(added.IDCompany);
        loaded.City = "Springfield";
        await companies.SaveCompany(loaded);
        Console.WriteLine($"Company {loaded.IDCompany} {loaded.CompanyNumber} '{loaded.CompanyName}' in {loaded.City}");

        var contacts = new ContactLogic(db);
        var contact = await contacts.NewContact<ContactViewModel>(added.IDCompany);
        contact.FirstName = "Jane";
        contact.LastName = "Doe";
        contact.Primary = true;
        var contactAdded = await contacts.AddContact(contact);
        await contacts.SetActive(contactAdded.IDContact, true);
        var contactLoaded = await contacts.GetContact<ContactViewModel>(contactAdded.IDContact);
        Console.WriteLine($"Contact {contactLoaded.IDContact} {contactLoaded.FirstName} {contactLoaded.LastName} of '{contactLoaded.CompanyName}', active {contactLoaded.Active}, primary {contactLoaded.Primary}");

        if (args.Length > 1)
        {
            // Any kind other than company selects the contact import. int.Parse throws
            // FormatException when the fourth argument is not a number, and without a fourth
            // argument the default company is null.
            ImportBase import = args[1] == "company"
                ? new BaseCompanyImportLogic<int>(db)
                : new BaseContactImportLogic<int>(args.Length > 3 ? int.Parse(args[3]) : null, db);
            using var file = File.OpenRead(args[2]);
            foreach (var answer in import.Run(file)) Console.WriteLine($"{answer.Key}: {answer.Value}");
        }
        return 0;
    }
}

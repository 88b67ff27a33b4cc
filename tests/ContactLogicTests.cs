/*
 * Tests ContactLogic on a fresh SQLite file for each test: a new contact's company, the single
 * primary contact per company, loading, saving, validation, deletion and SetActive. A local helper
 * writes set-up contacts straight to the context. ChangeTracker.Clear comes before each read-back,
 * so values come from the database.
 */
using Talrenia.Common.Validation;
using Talrenia.Company.Example;

namespace Talrenia.Company.Tests;

public class ContactLogicTests
{
    /// <summary>
    /// Writes the contact directly with LastName Doe, so set-up runs none of ContactLogic's
    /// validation or primary handling.
    /// </summary>
    private static Contact AddContact(ExampleDbContext db, int? companyId, string firstName, bool primary = false, string email = null)
    {
        var contact = new Contact { CompanyID = companyId, FirstName = firstName, LastName = "Doe", Primary = primary, EmailAddress = email };
        db.Contacts.Add(contact);
        db.SaveChanges();
        return contact;
    }

    [Fact]
    public async Task NewContact_StartsForTheCompanyWithItsName()
    {
        using var db = TestData.NewDb();
        var company = TestData.AddCompany(db, "C1");

        var vm = await new ContactLogic(db).NewContact<ContactViewModel>(company.IDCompany);

        Assert.Equal(company.IDCompany, vm.CompanyID);
        // TestData.AddCompany names company C1 "Company C1", so this shows the new model carries
        // the company's name and not only its id.
        Assert.Equal("Company C1", vm.CompanyName);
    }

    [Fact]
    public async Task AddContact_NewPrimaryClearsOnlyItsOwnCompanysPrimary()
    {
        using var db = TestData.NewDb();
        var first = TestData.AddCompany(db, "C1");
        var second = TestData.AddCompany(db, "C2");
        var oldPrimary = AddContact(db, first.IDCompany, "Old", primary: true);
        // Each company starts with its own primary contact. Adding a primary to the first company
        // must clear only that company's old primary and leave the second company's in place.
        var otherPrimary = AddContact(db, second.IDCompany, "Other", primary: true);

        var added = await new ContactLogic(db).AddContact(new ContactViewModel { CompanyID = first.IDCompany, FirstName = "New", LastName = "Doe", Primary = true });

        db.ChangeTracker.Clear();
        Assert.True(db.Contacts.Find(added.IDContact).Primary);
        Assert.False(db.Contacts.Find(oldPrimary.IDContact).Primary);
        Assert.True(db.Contacts.Find(otherPrimary.IDContact).Primary);
    }

    [Fact]
    public async Task GetContact_LoadsWithCompanyNameAndGivesNullForUnknown()
    {
        using var db = TestData.NewDb();
        var company = TestData.AddCompany(db, "C1");
        var contact = AddContact(db, company.IDCompany, "Jane");
        var logic = new ContactLogic(db);

        var vm = await logic.GetContact<ContactViewModel>(contact.IDContact);

        Assert.Equal("Jane", vm.FirstName);
        Assert.Equal("Company C1", vm.CompanyName);
        Assert.Null(await logic.GetContact<ContactViewModel>(contact.IDContact + 1));
    }

    [Fact]
    public async Task SaveContact_StoresChangesAndRefusesUnknownId()
    {
        using var db = TestData.NewDb();
        // A contact with no company, so the save path is checked without one.
        var contact = AddContact(db, null, "Jane");
        var logic = new ContactLogic(db);
        var vm = await logic.GetContact<ContactViewModel>(contact.IDContact);
        vm.OfficePhone = "555-0100";

        await logic.SaveContact(vm);

        db.ChangeTracker.Clear();
        Assert.Equal("555-0100", db.Contacts.Single().OfficePhone);
        // 999 names no contact, so the save must throw.
        vm.IDContact = 999;
        await Assert.ThrowsAsync<ModelValidationException>(() => logic.SaveContact(vm));
    }

    [Fact]
    public async Task ValidateContact_ChecksCompanyNamesAndEmail()
    {
        using var db = TestData.NewDb();
        var company = TestData.AddCompany(db, "C1");
        AddContact(db, company.IDCompany, "Jane", email: "jane@example.com");
        var logic = new ContactLogic(db);

        var empty = await logic.ValidateContact(new ContactViewModel());
        // An empty model fails on CompanyID as well as both names, so validation asks for a
        // company even though the column allows null.
        Assert.Equal(["CompanyID", "FirstName", "LastName"], empty.Errors.Keys.Order());

        var vm = new ContactViewModel { CompanyID = company.IDCompany, FirstName = "John", LastName = "Doe", EmailAddress = "jane@example.com" };
        // The address already belongs to Jane, so John's model gets the duplicate message, which
        // ends with a period.
        Assert.Equal("Email Address already exists.", Assert.Single((await logic.ValidateContact(vm)).Errors["EmailAddress"]));

        vm.EmailAddress = null;
        Assert.True((await logic.ValidateContact(vm)).IsValid);
        vm.UserActive = true;
        // With no address the model passes until UserActive is set, which makes the address
        // required.
        Assert.Equal("Email Address is required.", Assert.Single((await logic.ValidateContact(vm)).Errors["EmailAddress"]));
    }

    [Fact]
    public async Task DeleteContact_RemovesItThenAnswersNotFound()
    {
        using var db = TestData.NewDb();
        var contact = AddContact(db, null, "Jane");
        var logic = new ContactLogic(db);

        // DeleteContact answers with the strings OK and NOTFOUND, unlike DeleteCompany, which
        // answers true and false.
        Assert.Equal("OK", await logic.DeleteContact(contact.IDContact));
        Assert.Equal("NOTFOUND", await logic.DeleteContact(contact.IDContact));
        Assert.Empty(db.Contacts);
    }

    [Fact]
    public async Task SetActive_StoresTheNewValueAndGivesNullForUnknown()
    {
        using var db = TestData.NewDb();
        var contact = AddContact(db, null, "Jane");
        var logic = new ContactLogic(db);

        await logic.SetActive(contact.IDContact, true);

        db.ChangeTracker.Clear();
        Assert.True(db.Contacts.Single().Active);
        // SetActive on an unknown id gives null rather than throwing.
        Assert.Null(await logic.SetActive(contact.IDContact + 1, true));
    }
}

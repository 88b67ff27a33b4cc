/*
 * Tests CompanyLogic against a fresh SQLite file from TestData.NewDb for each test, covering add,
 * load, save, delete and validation. Set-up rows go in through TestData.AddCompany rather than
 * through the logic. ChangeTracker.Clear runs before each read-back, so the assertions see stored
 * values and not instances the context is still tracking.
 */
using Talrenia.Common.Validation;
using Talrenia.Company.Example;

namespace Talrenia.Company.Tests;

public class CompanyLogicTests
{
    [Fact]
    public async Task AddCompany_StoresTheNewCompany()
    {
        using var db = TestData.NewDb();
        var logic = new CompanyLogic(db);
        var vm = logic.NewCompany<CompanyViewModel>();
        vm.CompanyNumber = "C1";
        vm.CompanyName = "Acme";

        var added = await logic.AddCompany(vm);

        db.ChangeTracker.Clear();
        var stored = db.Companies.Single();
        Assert.Equal(added.IDCompany, stored.IDCompany);
        Assert.Equal("Acme", stored.CompanyName);
    }

    [Fact]
    public async Task GetCompany_LoadsByIdAndGivesNullForUnknown()
    {
        using var db = TestData.NewDb();
        var company = TestData.AddCompany(db, "C1");
        var logic = new CompanyLogic(db);

        var loaded = await logic.GetCompany<CompanyViewModel>(company.IDCompany);

        Assert.Equal("C1", loaded.CompanyNumber);
        // Only one company exists, so its id plus one names no row and the load gives null.
        Assert.Null(await logic.GetCompany<CompanyViewModel>(company.IDCompany + 1));
    }

    [Fact]
    public async Task SaveCompany_StoresChangesAndRefusesUnknownId()
    {
        using var db = TestData.NewDb();
        var company = TestData.AddCompany(db, "C1");
        var logic = new CompanyLogic(db);
        var vm = await logic.GetCompany<CompanyViewModel>(company.IDCompany);
        vm.City = "Springfield";

        await logic.SaveCompany(vm);

        db.ChangeTracker.Clear();
        Assert.Equal("Springfield", db.Companies.Single().City);
        // No company has id 999, so the save is expected to throw, with the exception's key naming
        // the id field.
        vm.IDCompany = 999;
        var ex = await Assert.ThrowsAsync<ModelValidationException>(() => logic.SaveCompany(vm));
        Assert.Equal("IDCompany", ex.Key);
    }

    [Fact]
    public async Task DeleteCompany_RemovesItOnceThenAnswersFalse()
    {
        using var db = TestData.NewDb();
        var company = TestData.AddCompany(db, "C1");
        var logic = new CompanyLogic(db);

        Assert.True(await logic.DeleteCompany(company.IDCompany));
        // The second delete finds nothing and answers false instead of throwing.
        Assert.False(await logic.DeleteCompany(company.IDCompany));
        Assert.Empty(db.Companies);
    }

    [Fact]
    public void ValidateCompany_ChecksRequiredFieldsDuplicateNumberAndTaxId()
    {
        using var db = TestData.NewDb();
        var existing = TestData.AddCompany(db, "C1");
        var logic = new CompanyLogic(db);

        var empty = logic.ValidateCompany(new CompanyViewModel());
        // An empty model fails on exactly the two required fields. Ordering the keys makes the
        // check independent of the order in which the errors were added.
        Assert.Equal(["CompanyName", "CompanyNumber"], empty.Errors.Keys.Order());

        var duplicate = logic.ValidateCompany(new CompanyViewModel { CompanyNumber = "C1", CompanyName = "Other" });
        Assert.Equal("Company Number already exists", Assert.Single(duplicate.Errors["CompanyNumber"]));
        // The stored company passes even though its number exists, so the duplicate check must
        // skip the record itself.
        Assert.True(logic.ValidateCompany(existing).IsValid);

        var taxExempt = new CompanyViewModel { CompanyNumber = "C2", CompanyName = "Other", TaxExempt = true };
        // A tax-exempt company without a TaxID fails only on TaxID, and passes once a TaxID is
        // set.
        Assert.Equal("TaxID", Assert.Single(logic.ValidateCompany(taxExempt).Errors).Key);
        taxExempt.TaxID = "T-1";
        Assert.True(logic.ValidateCompany(taxExempt).IsValid);
    }
}

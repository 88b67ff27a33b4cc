using Talrenia.Company.Example;
using Talrenia.Company.Imports;

namespace Talrenia.Company.Tests;

public class ImportTests
{
    /// <summary>
    /// The 27 header texts in the column order the company import checks. A sheet with a different
    /// header, such as the contact header below, is expected to give Format.
    /// </summary>
    private static readonly object[] CompanyHeader =
    [
        "EXAMPLE", "Example Company Name", "IsCustomer", "IsSupplier", "IsOther", "Address Line 1", "Address Line 2",
        "Address City", "Address State", "Address Postal Code", "Address Country", "CREDIT STATUS", "CreditLimit",
        "TaxExempt", "INDUSTRY CODE", "PaymentTermID", "Phone #", "Website", "FOB CODE", "BUYER CODE",
        "SHIPPING METHOD CODE", "SalesRepID", "CUSTOMER GROUP CODE", "Active", "GLDistributionHeaderID", "TAX ID", "TaxRate"
    ];

    private static readonly object[] ContactHeader = ["CompanyID", "First Name", "Last Name", "Active", "Email", "Mobile Phone #", "Office Phone #", "Title"];

    /// <summary>
    /// Fills the same 27 columns as CompanyHeader, in the same order. Null entries leave the cell
    /// out, and the import reads a missing cell as empty.
    /// </summary>
    private static object[] CompanyRow(string number, string name, string creditStatus, string industry) =>
    [
        number, name, true, false, false, "1 Main St", null, "Springfield", "IL", "62701", "US", creditStatus, 1500.5,
        false, industry, null, "555-0100", null, "ORIGIN", "BUYER", "TRUCK", null, "WHOLESALE", true, null, null, 0.07
    ];

    [Fact]
    public void CompanyImport_InsertsGoodRowsCreatesCodesAndReportsBadRows()
    {
        using var db = TestData.NewDb();
        // GOOD and HOLD are the only credit statuses, so Globex's UNKNOWN is expected to end up as
        // GOOD.
        db.CreditStatuses.AddRange(new SysCreditStatus { SysValue = "GOOD" }, new SysCreditStatus { SysValue = "HOLD" });
        // Rows name the industry by its description. Retail is expected to map to code RET, while
        // the unknown Mining becomes a new code Mining with Sequence 5, one after the highest
        // existing value of 4.
        db.Industries.Add(new CodeIndustry { Code = "RET", Description = "Retail", Sequence = 4 });
        TestData.AddCompany(db, "C0");

        var result = new BaseCompanyImportLogic<int>(db).Run(TestData.Workbook(
            CompanyHeader,
            CompanyRow("C1", "Acme", "HOLD", "Retail"),
            CompanyRow("C2", "Globex", "UNKNOWN", "Mining"),
            CompanyRow("C3", "", "GOOD", null),
            CompanyRow("C0", "Again", "GOOD", null)));

        Assert.Equal("Company Name is Required. ", result["Error-Line4"]);
        Assert.Equal("Company with this number already exists", result["Error-Line5"]);
        Assert.Equal("Records Attempted: 4\nRecords Imported: 2\nRecords Rejected: 2", result["Success"]);
        db.ChangeTracker.Clear();
        var acme = db.Companies.Single(c => c.CompanyNumber == "C1");
        var globex = db.Companies.Single(c => c.CompanyNumber == "C2");
        Assert.Equal(("HOLD", "RET", 1500.5m, 0.07m), (acme.CreditStatusSys, acme.IndustryCode, acme.CreditLimit, acme.TaxRate));
        Assert.Equal(("GOOD", "Mining", "WHOLESALE"), (globex.CreditStatusSys, globex.IndustryCode, globex.CustomerGroupCode));
        Assert.Equal(5, db.Industries.Single(c => c.Code == "Mining").Sequence);
        // Acme and Globex both carry ORIGIN, BUYER and TRUCK, yet each table is expected to hold
        // one row, so each code is created only once.
        Assert.Equal(["ORIGIN"], db.FOBs.Select(c => c.Code));
        Assert.Equal(["BUYER"], db.Buyers.Select(c => c.Code));
        Assert.Equal(["TRUCK"], db.ShippingMethods.Select(c => c.Code));
    }

    [Fact]
    public void ContactImport_InsertsGoodRowsCreatesTitlesAndUsesTheDefaultCompany()
    {
        using var db = TestData.NewDb();
        var company = TestData.AddCompany(db, "C1");

        // The default company id fills the second row, whose CompanyID cell is missing.
        var result = new BaseContactImportLogic<int>(company.IDCompany, db).Run(TestData.Workbook(
            ContactHeader,
            [company.IDCompany, "Ann", "Lee", true, "ann@example.com", "555-0101", null, "Manager"],
            [null, "Bob", "Ray", false, null, null, "555-0102", "Manager"]));

        Assert.Equal("Records Attempted: 2\nRecords Imported: 2\nRecords Rejected: 0", Assert.Single(result).Value);
        db.ChangeTracker.Clear();
        Assert.All(db.Contacts, c => Assert.Equal(company.IDCompany, c.CompanyID));
        Assert.Equal("ann@example.com", db.Contacts.Single(c => c.FirstName == "Ann").EmailAddress);
        Assert.Equal("Manager", Assert.Single(db.Titles).Code);
    }

    [Fact]
    public void Imports_AnswerFormatForAWrongHeader()
    {
        using var db = TestData.NewDb();

        // First in place of First Name is enough to give Format, and the company import is fed the
        // contact header.
        var contact = new BaseContactImportLogic<int>(null, db).Run(TestData.Workbook(["CompanyID", "First", "Last Name"], [1, "Ann", "Lee"]));
        var company = new BaseCompanyImportLogic<int>(db).Run(TestData.Workbook(ContactHeader));

        Assert.Equal("Format", Assert.Single(contact).Key);
        Assert.Equal("Format", Assert.Single(company).Key);
        Assert.Empty(db.Contacts);
    }

    [Fact]
    public void ContactImport_RejectsUnknownCompanyDuplicatesAndMissingNames()
    {
        using var db = TestData.NewDb();
        var company = TestData.AddCompany(db, "C1");
        db.Contacts.Add(new Contact { CompanyID = company.IDCompany, FirstName = "Ann", LastName = "Lee" });
        db.SaveChanges();

        var result = new BaseContactImportLogic<int>(null, db).Run(TestData.Workbook(
            ContactHeader,
            [company.IDCompany + 1, "Bob", "Ray"],
            [company.IDCompany, "Ann", "Lee"],
            [company.IDCompany, "Cy", "Fox"],
            [company.IDCompany, "Cy", "Fox"],
            [company.IDCompany, "Dee", ""]));

        Assert.Equal("Company ID is not valid. ", result["Error-Line2"]);
        Assert.Equal("Contact already exists.", result["Error-Line3"]);
        Assert.Equal("Contact already exists.", result["Error-Line5"]);
        Assert.Equal("Last Name is Required. ", result["Error-Line6"]);
        Assert.Equal("Records Attempted: 5\nRecords Imported: 1\nRecords Rejected: 4", result["Success"]);
        Assert.Equal(2, db.Contacts.Count());
    }

    [Fact]
    public void Imports_AnswerErrorWhenTheFileIsNoWorkbook()
    {
        using var db = TestData.NewDb();

        // Three bytes are not a workbook; each import is expected to answer with a single ERROR
        // entry rather than throw.
        Assert.Equal("ERROR", Assert.Single(new BaseCompanyImportLogic<int>(db).Run(new MemoryStream([1, 2, 3]))).Key);
        Assert.Equal("ERROR", Assert.Single(new BaseContactImportLogic<int>(null, db).Run(new MemoryStream([1, 2, 3]))).Key);
    }
}

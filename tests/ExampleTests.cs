/*
 * Runs Program.Main on temporary files with a contact workbook and default company 1. It then
 * checks the saved city and that Ann follows Jane in id order.
 */
using Talrenia.Company.Example;

namespace Talrenia.Company.Tests;

public class ExampleTests
{
    [Fact]
    public async Task Example_RunsARoundThenImportsAContactWorkbook()
    {
        var path = Path.Combine(Path.GetTempPath(), $"talrenia-{Guid.NewGuid():N}");
        using (var file = File.Create(path + ".xlsx"))
            TestData.Workbook(["CompanyID", "First Name", "Last Name", "Active", "Email", "Mobile Phone #", "Office Phone #", "Title"], [null, "Ann", "Lee"]).CopyTo(file);

        Assert.Equal(0, await Program.Main([path + ".db", "contact", path + ".xlsx", "1"]));

        using var db = new ExampleDbContext(path + ".db");
        Assert.Equal("Springfield", db.Companies.Single().City);
        Assert.Equal(["Jane", "Ann"], db.Contacts.OrderBy(c => c.IDContact).Select(c => c.FirstName));
    }
}

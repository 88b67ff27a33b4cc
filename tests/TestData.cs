/*
 * Each NewDb call gets its own file named by a new GUID, so tests never share rows. AddCompany and
 * Workbook build input without going through the logic classes.
 */
using NPOI.XSSF.UserModel;
using Talrenia.Company.Example;

namespace Talrenia.Company.Tests;

/// <summary>
/// A new example database on a temporary SQLite file, and workbooks built in memory.
/// </summary>
public static class TestData
{
    public static ExampleDbContext NewDb()
    {
        var db = new ExampleDbContext(Path.Combine(Path.GetTempPath(), $"talrenia-{Guid.NewGuid():N}.db"));
        db.Database.EnsureCreated();
        return db;
    }

    public static Example.Company AddCompany(ExampleDbContext db, string number)
    {
        // Names the company after its number, so C1 becomes Company C1, the name the contact tests
        // expect.
        var company = new Example.Company { CompanyNumber = number, CompanyName = "Company " + number };
        db.Companies.Add(company);
        db.SaveChanges();
        return company;
    }

    public static MemoryStream Workbook(params object[][] rows)
    {
        var workbook = new XSSFWorkbook();
        var sheet = workbook.CreateSheet();
        for (int r = 0; r < rows.Length; r++)
        {
            var row = sheet.CreateRow(r);
            for (int c = 0; c < rows[r].Length; c++)
            {
                // Only strings, bools, ints and doubles make cells; null or any other value leaves
                // the cell absent. An int goes through the double overload, so it is stored as a
                // number.
                switch (rows[r][c])
                {
                    case string s: row.CreateCell(c).SetCellValue(s); break;
                    case bool b: row.CreateCell(c).SetCellValue(b); break;
                    case int i: row.CreateCell(c).SetCellValue(i); break;
                    case double d: row.CreateCell(c).SetCellValue(d); break;
                }
            }
        }
        var bytes = new MemoryStream();
        // The false argument lets Write close bytes. ToArray still works on a closed MemoryStream,
        // and the returned stream starts at position 0.
        workbook.Write(bytes, false);
        return new MemoryStream(bytes.ToArray());
    }
}

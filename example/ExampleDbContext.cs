/*
 * The example caller's EF Core context on a SQLite file, seen by the library as ICompanyDbContext<int>.
 */
using Microsoft.EntityFrameworkCore;
using Talrenia.Common.EFCore;
using Talrenia.Common.Models;
using Talrenia.Company.Data;
using Talrenia.Company.Models;

namespace Talrenia.Company.Example;

/// <summary>
/// The path from the primary constructor is read only in OnConfiguring, so each context opens the
/// file it was built with.
/// </summary>
public class ExampleDbContext(string path) : DbContext, ICompanyDbContext<int>
{
    public DbSet<Company> Companies { get; set; }
    public DbSet<Contact> Contacts { get; set; }
    public DbSet<CodeIndustry> Industries { get; set; }
    public DbSet<CodeFOB> FOBs { get; set; }
    public DbSet<CodeBuyer> Buyers { get; set; }
    public DbSet<CodeShippingMethod> ShippingMethods { get; set; }
    public DbSet<CodeCustomerGroup> CustomerGroups { get; set; }
    public DbSet<CodeTitle> Titles { get; set; }
    public DbSet<SysCreditStatus> CreditStatuses { get; set; }
    public DbSet<SysTermType> TermTypes { get; set; }

    /// <summary>
    /// Each read builds a new GenericDbSet over the typed set, so no wrapper state outlives the
    /// call. In the shown GenericDbSet, Add and Remove go through this context, so those changes
    /// are saved by this context's SaveChanges.
    /// </summary>
    public GenericDbSet<ICompany<int>> Company => new(this, Companies);
    public GenericDbSet<IContact<int>> Contact => new(this, Contacts);
    public GenericDbSet<ICode> CodeIndustry => new(this, Industries);
    public GenericDbSet<ICode> CodeFOB => new(this, FOBs);
    public GenericDbSet<ICode> CodeBuyer => new(this, Buyers);
    public GenericDbSet<ICode> CodeShippingMethod => new(this, ShippingMethods);
    public GenericDbSet<ICode> CodeCustomerGroup => new(this, CustomerGroups);
    public GenericDbSet<ICode> CodeTitle => new(this, Titles);
    public GenericDbSet<ISysCode> SysCreditStatus => new(this, CreditStatuses);
    public GenericDbSet<ISysCode> SysTermType => new(this, TermTypes);

    /// <summary>
    /// UseSqlite names the file; callers run Database.EnsureCreated to make the file and its tables
    /// when they are missing.
    /// </summary>
    protected override void OnConfiguring(DbContextOptionsBuilder options) => options.UseSqlite("Data Source=" + path);
}

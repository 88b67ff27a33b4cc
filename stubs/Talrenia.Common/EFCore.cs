/*
 * Stand-in for the maker's Talrenia.Common package (not served): a DbContext seen through an
 * interface, and an EF Core set of an entity type seen through one of its interfaces. Queries run
 * on the EF Core set itself, so LINQ and EF Core's async operators work on it.
 */
using System.Collections;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Talrenia.Common.EFCore;

public interface IDbContext
{
    int SaveChanges();
    Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);
    EntityEntry Entry(object entity);
}

public class GenericDbSet<T> : IQueryable<T> where T : class
{
    private readonly DbContext context;
    private readonly IQueryable<T> set;

    /// <param name="set">The context's DbSet of an entity type that implements T.</param>
    public GenericDbSet(DbContext context, IQueryable<T> set)
    {
        this.context = context;
        this.set = set;
    }

    public Type ElementType => set.ElementType;
    public Expression Expression => set.Expression;
    public IQueryProvider Provider => set.Provider;
    public IEnumerator<T> GetEnumerator() => set.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public T New() => (T)Activator.CreateInstance(set.ElementType)!;
    public void Add(T entity) => context.Add(entity);
    public void Remove(T entity) => context.Remove(entity);
    public T? Find(params object?[] keyValues) => (T?)context.Find(set.ElementType, keyValues);
    public async ValueTask<T?> FindAsync(params object?[] keyValues) => (T?)await context.FindAsync(set.ElementType, keyValues);
}

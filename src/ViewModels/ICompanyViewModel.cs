namespace Talrenia.Company.ViewModels
{
    /// <summary>
    /// A company as a caller's view shows it.
    /// </summary>
    public interface ICompanyViewModel<TKey> : ICompany<TKey> where TKey : struct, IEquatable<TKey>
    {
    }
}

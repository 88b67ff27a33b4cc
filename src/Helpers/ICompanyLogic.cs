/*
 * Defines the contract for company logic: creating, loading, deleting, scaffolding, saving and
 * validating companies keyed by a value type that supports equality.
 */
using Talrenia.Common.Models;
using Talrenia.Common.Validation;
using Talrenia.Company.ViewModels;

namespace Talrenia.Company.Helpers
{
    /// <summary>
    /// Handles Company and most of the business of a Company.
    /// </summary>
    /// <typeparam name="TKey">int or Guid are recommended.</typeparam>
    public interface ICompanyLogic<TKey> where TKey : struct, IEquatable<TKey>
    {
        Task<ICompany<TKey>> AddCompany(ICompany<TKey> vm);

        /// <summary>
        /// The caller chooses the view model type, which must be a class with a parameterless
        /// constructor so an implementation can create it.
        /// </summary>
        Task<CompanyViewModel> GetCompany<CompanyViewModel>(TKey id, CancellationToken cancellationToken = default)
           where CompanyViewModel : class, ICompanyViewModel<TKey>, new();
        Task<bool> DeleteCompany(TKey id);

        CompanyViewModel NewCompany<CompanyViewModel>()
           where CompanyViewModel : class, ICompany<TKey>, new();

        Task<ICompany<TKey>> SaveCompany(ICompany<TKey> vm);

        /// <summary>
        /// Unlike the other members, this is synchronous and returns a tracker instead of a Task.
        /// </summary>
        ModelStateTracker ValidateCompany(ICompany<TKey> company);
    }
}

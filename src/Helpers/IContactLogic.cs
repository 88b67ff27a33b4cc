/*
 * Defines the contract for contact logic: adding, loading, scaffolding, saving, activating,
 * validating and deleting contacts, with loaded and new records returned as a view model type the
 * caller chooses.
 */
using Talrenia.Common.Models;
using Talrenia.Common.Validation;
using Talrenia.Company.ViewModels;

namespace Talrenia.Company.Helpers
{
    /// <summary>
    /// Handles Contact and most of the business of a Contact.
    /// </summary>
    /// <typeparam name="TKey">int or Guid are recommended.</typeparam>
    public interface IContactLogic<TKey> where TKey : struct, IEquatable<TKey>
    {
        Task<IContact<TKey>> AddContact(IContact<TKey> contact);

        Task<ContactViewModel> GetContact<ContactViewModel>(TKey id)
           where ContactViewModel : class, IContactViewModel<TKey>, new();

        Task<string> DeleteContact(TKey id);

        /// <summary>
        /// A new contact is built against a company key, so the returned view model can start out
        /// tied to that company.
        /// </summary>
        Task<ContactViewModel> NewContact<ContactViewModel>(TKey CompanyID)
           where ContactViewModel : class, IContactViewModel<TKey>, new();

        Task<IContact<TKey>> SaveContact(IContact<TKey> contact);

        Task<IContact<TKey>> SetActive(int id, bool active);

        /// <summary>
        /// Validation is asynchronous and takes the full view model rather than the bare contact.
        /// </summary>
        Task<ModelStateTracker> ValidateContact(IContactViewModel<TKey> contact);
    }
}

using Talrenia.Common.Models;

namespace Talrenia.Company.Helpers
{
    /// <summary>
    /// Maps Groups onto Contacts.  The groups may be ASPNetGroups or other.
    /// Design your logic with the intension of being able to take in an 
    /// collection of group IDs and being able to map that onto a Contact.
    /// </summary>
    public interface IContactRoleLogic<TKey, TIdentityKey>
        where TKey : struct, IEquatable<TKey>
        where TIdentityKey : IEquatable<TIdentityKey>
    {
        /// <summary>
        /// Return a query of groups that are available to the Contact.
        /// This may be more broad than GetGroupIds.
        /// </summary>
        /// <returns></returns>
        IQueryable<IContactGroup<TKey, TIdentityKey>> GetGroupsQuery();

        /// <summary>
        /// Requires that the logic implement groups that are associated with a user account
        /// to map the User-Contact info to the AspNetUser table.  This is a flag to determine that in the house UI.
        /// </summary>
        bool RequireAspNetUser { get; }

        /// <summary>
        /// Return the Contacts groups.  These match the <see cref="IContactGroup{TKey,TIdentityKey}.AspNetGroupsID"/> field in
        /// AspNetUserGroups.
        /// </summary>
        /// <param name="contact"></param>
        /// <returns></returns>
        Task<List<string>> GetGroupIds(IContact<TKey> contact);

        /// <summary>
        /// Update the contacts roles to reflect the groups.
        /// See <see cref="IContactGroup{TKey,TIdentityKey}.AspNetGroupsID"/> on the property that the GroupIds are lined with.
        /// </summary>
        /// <param name="contact"></param>
        /// <param name="GroupIds"></param>
        /// <returns></returns>
        Task<SaveRolesResult> SaveGroups(IContact<TKey> contact, List<string> GroupIds);
    }
}

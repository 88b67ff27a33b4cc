/*
 * A plain settable data holder that links one contact key to one group key and a group name; it
 * has no behavior, so any matching or uniqueness rules belong to the code that fills it.
 */
namespace Talrenia.Company.Helpers
{
    /// <summary>
    /// These group types are primarily user groups managed with ASP.NET Identity.  From the administrators perspective ASP.NET Identity
    /// acts as a wrapper for an underlying source of these groups.  The administrator may manage these groups via AspNetGroups (like a Manager)
    /// or to be member of these groups via other logic like {First Name}_{Last Name}.
    /// It is valid to use this class to define other 'flat' contact to group relationship such as lists on non-user accounts.  
    /// </summary>
    /// <typeparam name="TKey">consider using Guid or int</typeparam>
    /// <typeparam name="TIdentityKey">consider using string or Guid</typeparam>
    public class ContactGroup<TKey,TIdentityKey> : IContactGroup<TKey,TIdentityKey>
    {
        public TKey ContactID { get; set; }

        /// <summary>
        /// This is typed by the second type parameter, so the group key can follow the identity
        /// store's key type apart from the contact key.
        /// </summary>
        public TIdentityKey AspNetGroupsID { get; set; }

        public string GroupName { get; set; }
    }
}

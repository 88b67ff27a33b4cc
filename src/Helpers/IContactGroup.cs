/*
 * Defines the shape of a flat link between one contact and one group, with separate key types so
 * the group side can use a different key type from the contact.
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
    public interface IContactGroup<TKey, TIdentityKey>
    {
        TKey ContactID { get; set; }

        /// <summary>
        /// The group ID lists read and saved by the contact role logic are matched against this
        /// value.
        /// </summary>
        TIdentityKey AspNetGroupsID { get; set; }

        string GroupName { get; set; }
    }
}

/*
 * Manages company contacts through one shared company database context: it builds contact view
 * models filled with their company's name, checks contact input, adds and updates contacts by
 * copying their properties across by reflection, deletes contacts and switches their active flag.
 * Before a contact marked primary is added or saved, the other primary contacts of the same
 * company are set to non-primary. Those changes are only made on tracked entities, so they are
 * written by the same SaveChangesAsync call that stores the contact.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Talrenia.Common.EFCore;
using Talrenia.Common.Models;
using Talrenia.Common.Helpers;
using Talrenia.Common.Validation;
using Microsoft.EntityFrameworkCore;
using Talrenia.Company.Data;
using Talrenia.Company.ViewModels;

namespace Talrenia.Company.Helpers
{
    public abstract class BaseContactLogic<TKey> : IContactLogic<TKey>
        where TKey : struct, IEquatable<TKey>    
    {

        private readonly ICompanyDbContext<TKey> db;

        public BaseContactLogic(ICompanyDbContext<TKey> db)
        {
            this.db = db;
        }
        
        public virtual async Task<ContactViewModel> NewContact<ContactViewModel>(TKey CompanyID)
            where ContactViewModel : class, IContactViewModel<TKey>, new()
        {
            ContactViewModel contact = new ContactViewModel();
            contact.CompanyID = CompanyID;

            // If no company matches, FirstOrDefaultAsync yields null and the name stays empty.
            contact.CompanyName = await db.Company.Where(a => a.IDCompany.Equals(CompanyID))
                .Select(a => a.CompanyName).FirstOrDefaultAsync();
            return contact;

        }

        public virtual async Task<ModelStateTracker> ValidateContact(IContactViewModel<TKey> contact)
        {            
            ModelStateTracker modelState = new ModelStateTracker();

            if (contact.CompanyID.Equals(null)) modelState.AddModelError("CompanyID", "Company is required.");

            if (string.IsNullOrWhiteSpace(contact.FirstName)) modelState.AddModelError("FirstName", "First Name is required.");
            if (string.IsNullOrWhiteSpace(contact.LastName)) modelState.AddModelError("LastName", "Last Name is required.");

            // The contact's own record is left out of the check, so saving a contact with its
            // unchanged address does not count as a duplicate.
            bool EmailExists = await db.Contact.Where(a => a.EmailAddress == contact.EmailAddress && !a.IDContact.Equals(contact.IDContact)).AnyAsync();
            // A blank address is never reported as a duplicate, even when other contacts also have
            // none.
            if (EmailExists && !string.IsNullOrWhiteSpace(contact.EmailAddress)) modelState.AddModelError("EmailAddress", "Email Address already exists.");
            // An address is only required when the contact is an active user; this error and the
            // duplicate one share a key but cannot both be added, since one needs a blank address
            // and the other a non-blank one.
            if (string.IsNullOrWhiteSpace(contact.EmailAddress) && contact.UserActive) modelState.AddModelError("EmailAddress", "Email Address is required.");
            return modelState;            
        }

        public virtual async Task<IContact<TKey>> AddContact(IContact<TKey> contact)
        {
            IContact<TKey> model = db.Contact.New();
            Reflection.ReflectionCopy(contact, model);
            // Runs before the save below, so the new contact and the demoted ones are written
            // together.
            await UpdatePrimaryContacts(contact);
            db.Contact.Add(model);
            await db.SaveChangesAsync();
            return model;
        }

        public virtual async Task<ContactViewModel> GetContact<ContactViewModel>(TKey id)
            where ContactViewModel : class, IContactViewModel<TKey>, new()
        {            
            IContact<TKey> model = await db.Contact.FindAsync(id);
            if (model == null) return null;
            ContactViewModel contact = new ContactViewModel();
            Reflection.ReflectionCopy(model, contact);
            // A missing company leaves CompanyName null rather than failing.
            ICompany<TKey> company = db.Company.Find(contact.CompanyID);
            contact.CompanyName = company?.CompanyName;
            return contact;
        }

        public virtual async Task<IContact<TKey>> SaveContact(IContact<TKey> contact)
        {
            IContact<TKey> model = await db.Contact.FindAsync(contact.IDContact);
            // Reported as a validation error on IDContact so callers can show it like the other
            // input errors.
            if (model == null) throw new ModelValidationException("IDContact", "Contact not found");
            Reflection.ReflectionCopy(contact, model);
            await UpdatePrimaryContacts(contact);
            await db.SaveChangesAsync();
            return model;
        }

        /// <summary>
        /// Nothing is saved here; the caller's SaveChangesAsync writes the changed flags.
        /// </summary>
        protected virtual async Task UpdatePrimaryContacts(IContact<TKey> contact)
        {
            if (contact.Primary) {
                // The join casts the company key to nullable to match the contact's CompanyID, and
                // the contact being saved is left out so only the other primaries of that company
                // are found.
                var Primary = from co in db.Company
                    join c in db.Contact on (TKey?)co.IDCompany equals c.CompanyID
                    where c.Primary == true
                    where c.CompanyID.Equals(contact.CompanyID)
                    where c.IDContact.Equals(contact.IDContact)==false
                    select c;

                var Records = await Primary.ToListAsync();

                foreach(var PC in Records) {
                    PC.Primary = false;
                }
            }
        }

        

        /// <summary>
        /// Returns "OK" after a delete, or "NOTFOUND" when no contact has the id.
        /// </summary>
        public virtual async Task<string> DeleteContact(TKey id)
        {            
            IContact<TKey> model = await db.Contact.FindAsync(id);
            if (model != null)
            {
                db.Contact.Remove(model);
                await db.SaveChangesAsync();
                return "OK";
            }
            return "NOTFOUND";
        }

        public virtual async Task<IContact<TKey>> SetActive(int id, bool active)
        {
            IContact<TKey> model = await db.Contact.FindAsync(id);
            // A missing contact gives null and nothing is saved.
            if (model == null) return null;

            model.Active = active;
            await db.SaveChangesAsync();

            return model;

        }




    }
}

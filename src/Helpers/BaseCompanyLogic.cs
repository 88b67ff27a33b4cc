using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Talrenia.Common.Extensions;
using Talrenia.Common.Helpers;
using Talrenia.Common.Models;
using Talrenia.Common.Validation;
using Talrenia.Company.Data;
using Talrenia.Company.ViewModels;

namespace Talrenia.Company.Helpers
{
    /// <summary>
    /// Helper class for implementing CompanyLogic
    /// </summary>
    /// <typeparam name="TKey"></typeparam>
    public abstract class BaseCompanyLogic<TKey> : ICompanyLogic<TKey>
        where TKey : struct, IEquatable<TKey>
    {
        private readonly ICompanyDbContext<TKey> db;


        public BaseCompanyLogic(ICompanyDbContext<TKey> db)
        {
            this.db = db;
        }

        /// <summary>
        /// Creates a new CompanyViewModel instance
        /// </summary>
        /// <typeparam name="CompanyViewModel"></typeparam>
        /// <returns></returns>
        public virtual CompanyViewModel NewCompany<CompanyViewModel>()
                where CompanyViewModel : class, ICompany<TKey>, new()
        {
            var ret = new CompanyViewModel();
            return ret;
        }


        /// <summary>
        /// Adds the new company
        /// </summary>
        /// <param name="vm"></param>
        /// <returns></returns>
        public virtual async Task<ICompany<TKey>> AddCompany(ICompany<TKey> vm)
        {
            var ret = db.Company.New();
            vm.ReflectionCopy(ret);

            db.Company.Add(ret);

            await db.SaveChangesAsync();

            return ret;
        }


        /// <summary>
        /// Returns a instance of CompanyViewModel
        /// </summary>
        /// <typeparam name="CompanyViewModel"></typeparam>
        /// <param name="id"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public virtual async Task<CompanyViewModel?> GetCompany<CompanyViewModel>(TKey id, CancellationToken cancellationToken = default(CancellationToken))
            where CompanyViewModel : class, ICompanyViewModel<TKey>, new()
        {
            var ret = await db.Company
                .Where(a => a.IDCompany.Equals(id))
                .FirstOrDefaultAsync(cancellationToken);

            if (ret is null)
                return null;

            var retVm = new CompanyViewModel();
            ret.ReflectionCopy(retVm);
            return retVm;
        }


        /// <summary>
        /// Called when a CompanyViewModel is Saved
        /// </summary>
        /// <param name="vm"></param>
        /// <returns></returns>
        public virtual async Task<ICompany<TKey>> SaveCompany(ICompany<TKey> vm)
        {
            var ret = await db.Company.FindAsync(vm.IDCompany);
            if (ret is null)
                throw new ModelValidationException(nameof(vm.IDCompany), "Company not found");
            vm.ReflectionCopy(ret);

            await db.SaveChangesAsync();

            return ret;
        }
        
        /// <summary>
        /// Called by the framework before a CompanyViewModel  is saved.
        /// Validates company number is not duplicated
        /// </summary>
        /// <param name="company"></param>
        /// <returns></returns>
        public virtual ModelStateTracker ValidateCompany(ICompany<TKey> company)
        {
            ModelStateTracker ret = new ModelStateTracker();
            if (company.TaxExempt)
            {
                if (string.IsNullOrWhiteSpace(company.TaxID))
                {
                    ret.AddModelError(nameof(company.TaxID), $"Tax ID is required");
                }
            }

            if (string.IsNullOrWhiteSpace(company.CompanyName))
            {
                ret.AddModelError(nameof(company.CompanyName), "Company Name is required.");
            }

            if (string.IsNullOrWhiteSpace(company.CompanyNumber))
            {
                ret.AddModelError(nameof(company.CompanyNumber), $"Company Number is required");
            }

            // check duplicate
            if (this.db.Company.Any(a => a.CompanyNumber == company.CompanyNumber && !a.IDCompany.Equals(company.IDCompany)))
            {
                ret.AddModelError(nameof(company.CompanyNumber), "Company Number already exists");
            }

            return ret;
        }

        /// <summary>
        /// Implements default behavior of deleting a company given its TKey
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public virtual async Task<bool> DeleteCompany(TKey id)
        {
            var entity = await db.Company.FindAsync(id);
            if (entity is null) return false;

            db.Company.Remove(entity);
            await db.SaveChangesAsync();
            return true;
        }
    }
}

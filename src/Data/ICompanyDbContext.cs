/*
 * Declares a disposable, context contract keyed by a generic value type. It exposes company and
 * contact sets plus two kinds of code lookup sets, all typed through model interfaces rather than
 * concrete entity classes.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Talrenia.Common.EFCore;
using Talrenia.Common.Models;
using Talrenia.Company.Models;

namespace Talrenia.Company.Data;


/// <summary>
/// TKey must be a struct so that optional references in the models can be written as TKey?.
/// </summary>
public interface ICompanyDbContext<TKey> : IDbContext, IDisposable
    where TKey : struct, IEquatable<TKey>
{

    GenericDbSet<ICompany<TKey>> Company { get; }
    GenericDbSet<IContact<TKey>> Contact { get; }

    GenericDbSet<ICode> CodeIndustry { get; }
    GenericDbSet<ICode> CodeFOB { get; }
    GenericDbSet<ICode> CodeBuyer { get; }
    GenericDbSet<ICode> CodeShippingMethod { get; }
    GenericDbSet<ICode> CodeCustomerGroup { get; }
    GenericDbSet<ICode> CodeTitle { get; }

    GenericDbSet<ISysCode> SysCreditStatus { get; }
    GenericDbSet<ISysCode> SysTermType { get; }

}

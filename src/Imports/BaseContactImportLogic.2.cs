using Talrenia.Common.Models;

namespace Talrenia.Company.Imports
{
    public partial class BaseContactImportLogic<TKey>
        where TKey : struct, IEquatable<TKey>
    {
        private partial class ContactRow : IContact<TKey>, IAudit
        {
            public string? AddUser { get; set; }
            public DateTime? AddDate { get; set; }
            public string? ChangeUser { get; set; }
            public DateTime? ChangeDate { get; set; }
        }
    }
}

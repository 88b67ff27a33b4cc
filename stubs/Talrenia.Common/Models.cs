/*
 * Stand-in for the maker's Talrenia.Common package (not served): the model contracts that
 * Talrenia.Company uses for code tables, system code tables and audit columns.
 */
namespace Talrenia.Common.Models;

public interface ICode
{
    string Code { get; set; }
    string Description { get; set; }
    bool Active { get; set; }
    int Sequence { get; set; }
}

public interface ISysCode
{
    string SysValue { get; set; }
}

public interface IAudit
{
    string AddUser { get; set; }
    DateTime? AddDate { get; set; }
    string ChangeUser { get; set; }
    DateTime? ChangeDate { get; set; }
}

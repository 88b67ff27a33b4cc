/*
 * Stand-in for the maker's Talrenia.Common package (not served): the base of a workbook import.
 * The template's properties stand for the sheet's columns in their declared order; a string
 * property's value is the header text its column must carry, other properties are defaults.
 */
using System.ComponentModel;
using System.Globalization;
using NPOI.SS.UserModel;

namespace Talrenia.Common.Excel;

public interface IColumnFormatTemplate
{
}

public abstract class ImportBase
{
    private static readonly DataFormatter formatter = new(CultureInfo.InvariantCulture);
    private readonly IColumnFormatTemplate template;

    protected ImportBase(IColumnFormatTemplate template) => this.template = template;

    public abstract Dictionary<String, String> Run(Stream file);

    protected bool CheckFormat(IRow? header)
    {
        if (header is null) return false;
        var columns = template.GetType().GetProperties().OrderBy(p => p.MetadataToken).ToList();
        for (int i = 0; i < columns.Count; i++)
        {
            if (columns[i].GetValue(template) is string name && ParseString(header, i) != name)
                return false;
        }
        return true;
    }

    protected static string? ParseString(IRow row, int index)
    {
        var cell = row.GetCell(index);
        var text = cell is null ? null : formatter.FormatCellValue(cell).Trim();
        return String.IsNullOrEmpty(text) ? null : text;
    }

    protected static bool ParseBool(IRow row, int index)
    {
        var cell = row.GetCell(index);
        if (cell?.CellType == CellType.Boolean) return cell.BooleanCellValue;
        var text = ParseString(row, index)?.ToLowerInvariant();
        return text is "true" or "yes" or "y" or "1";
    }

    protected static decimal? ParseDecimal(IRow row, int index, bool nullable)
    {
        var cell = row.GetCell(index);
        if (cell?.CellType == CellType.Numeric) return (decimal)cell.NumericCellValue;
        var text = ParseString(row, index);
        if (text is null) return nullable ? null : 0m;
        return decimal.Parse(text, NumberStyles.Any, CultureInfo.InvariantCulture);
    }

    protected static TKey? ParseKey<TKey>(IRow row, int index) where TKey : struct
    {
        var text = ParseString(row, index);
        return text is null ? null : (TKey?)TypeDescriptor.GetConverter(typeof(TKey)).ConvertFromInvariantString(text);
    }
}

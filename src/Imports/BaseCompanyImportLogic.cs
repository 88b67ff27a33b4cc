/*
 * Imports company records from the first worksheet of an uploaded .xlsx workbook and returns a
 * dictionary of per-line messages plus a summary. Run checks the header row, parses each data row
 * into a CompanyRow, and rejects rows without a number or name. It then adds any unseen lookup
 * values to five code tables with one SaveChanges. After that it inserts companies one at a time,
 * saving and detaching each, so a failing row is recorded and the rest continue. The response keys
 * "Format", "Error-Line" plus a number, "Success" and "ERROR" carry the outcomes.
 */
using Microsoft.EntityFrameworkCore;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System.ComponentModel.DataAnnotations.Schema;
using Talrenia.Common.Excel;
using Talrenia.Common.Models;
using Talrenia.Company.Data;
using static Talrenia.Common.Excel.ImportBase;

namespace Talrenia.Company.Imports;

/// <summary>
/// TKey is the key type for the company ID and for PaymentTermID, SalesRepID and
/// GLDistributionHeaderID, which Run reads with ParseKey&lt;TKey&gt;.
/// </summary>
public class BaseCompanyImportLogic<TKey> : ImportBase where TKey : struct, IEquatable<TKey>
{
    #region Fields

    /// <summary>
    /// One context instance serves the whole Run: lookups, code-table inserts and company inserts
    /// all share its change tracker.
    /// </summary>
    private readonly ICompanyDbContext<TKey> db;

    #endregion

    #region Constructor

    /// <summary>
    /// The sample CompanyColumnFormat goes to the ImportBase constructor. Its property order lines
    /// up with the column indexes 0 to 26 that Run parses, so adding or moving a column means
    /// changing both.
    /// </summary>
    public BaseCompanyImportLogic(ICompanyDbContext<TKey> db) : base(new CompanyColumnFormat
    {
        CompanyNumber = "EXAMPLE",
        CompanyName = "Example Company Name",
        IsCustomer = true,
        IsSupplier = true,
        IsOther = false,
        Address1 = "Address Line 1",
        Address2 = "Address Line 2",
        City = "Address City",
        State = "Address State",
        ZipCode = "Address Postal Code",
        Country = "Address Country",
        CreditStatusSys = "CREDIT STATUS",
        CreditLimit = 9.999m,
        TaxExempt = false,
        IndustryCode = "INDUSTRY CODE",
        PaymentTermID = 1,
        Phone = "Phone #",
        Website = "Website",
        FOBCode = "FOB CODE",
        BuyerCode = "BUYER CODE",
        ShippingMethodCode = "SHIPPING METHOD CODE",
        SalesRepID = 1,
        CustomerGroupCode = "CUSTOMER GROUP CODE",
        Active = true,
        GLDistributionHeaderID = 1,
        TaxID = "TAX ID",
        TaxRate = 0.01m
    }) => this.db = db;

    #endregion

    #region Methods

    /// <summary>
    /// Reports problems through the returned map rather than throwing: row-level handlers catch
    /// per-row exceptions, and the outer catch handles everything else.
    /// </summary>
    public override Dictionary<String, String> Run(Stream file)
    {
        // Line keys use the 1-based line number as Excel shows it, built as row index plus one.
        Dictionary<String, String> response = new();


        try
        {
            using StreamReader stream = new(file);
            // The StreamReader is only a wrapper, because its BaseStream (the uploaded stream
            // itself) is what the workbook reads. The using disposes both when the try block ends.
            XSSFWorkbook workbook = new(stream.BaseStream, false);

            // Only the first sheet is read; any others are ignored.
            ISheet sheet = workbook.GetSheetAt(0);


            // LastRowNum is the zero-based index of the last row. With the header at index 0, a
            // header plus 10 data rows gives 10. The same value is reported later as "Records
            // Attempted".
            int rows = sheet.LastRowNum;

            int inserted = 0;
            int rejected = 0;

            // Index 0 is the header, so data starts at index 1.
            int row = 1;

            //Get Header Row and only process the rows if the format is correct.
            IRow format = sheet.GetRow(0);
            if (!CheckFormat(format))
            {
                response.Add("Format", "The uploaded file does not match the required format, download the example format above");
                return response;
            }

            List<CompanyRow> records = new();


            // The bound is inclusive because rows holds an index, not a count. GetRow returns null
            // for rows that were never written, and those are skipped without being counted as
            // rejected.
            while (row <= rows)
            {
                try
                {
                    IRow data = sheet.GetRow(row);

                    if (data != null)
                    {
                        // Column positions are fixed. CreditLimit stays nullable, while TaxRate
                        // falls back to 0 when the parse gives null. RowNumber keeps the
                        // zero-based index so later messages can still name the line.
                        CompanyRow record = new()
                        {
                            CompanyNumber = ParseString(data, 0),
                            CompanyName = ParseString(data, 1),
                            IsCustomer = ParseBool(data, 2),
                            IsSupplier = ParseBool(data, 3),
                            IsOther = ParseBool(data, 4),
                            Address1 = ParseString(data, 5),
                            Address2 = ParseString(data, 6),
                            City = ParseString(data, 7),
                            State = ParseString(data, 8),
                            ZipCode = ParseString(data, 9),
                            Country = ParseString(data, 10),
                            CreditStatusSys = ParseString(data, 11),
                            CreditLimit = ParseDecimal(data, 12, true),
                            TaxExempt = ParseBool(data, 13),
                            IndustryCode = ParseString(data, 14),
                            PaymentTermID = ParseKey<TKey>(data, 15),
                            Phone = ParseString(data, 16),
                            Website = ParseString(data, 17),
                            FOBCode = ParseString(data, 18),
                            BuyerCode = ParseString(data, 19),
                            ShippingMethodCode = ParseString(data, 20),
                            SalesRepID = ParseKey<TKey>(data, 21),
                            CustomerGroupCode = ParseString(data, 22),
                            Active = ParseBool(data, 23),
                            GLDistributionHeaderID = ParseKey<TKey>(data, 24),
                            TaxID = ParseString(data, 25),
                            TaxRate = ParseDecimal(data, 26, false) ?? 0,
                            RowNumber = row
                        };

                        // Both fields are required; a row missing either gets one message that
                        // lists each missing field.
                        if (!String.IsNullOrWhiteSpace(record.CompanyName) && !String.IsNullOrWhiteSpace(record.CompanyNumber))
                        {
                            records.Add(record);
                        }
                        else
                        {
                            String message = "";
                            if (String.IsNullOrWhiteSpace(record.CompanyNumber)) message += "Company Number is Required. ";
                            if (String.IsNullOrWhiteSpace(record.CompanyName)) message += "Company Name is Required. ";

                            // Adding one turns the zero-based index into the Excel line number;
                            // for example, index 4 is reported as "Error-Line5".
                            response.Add("Error-Line" + (row + 1), message);
                            rejected++;
                        }
                    }

                    // Only reached when parsing succeeds; the catch below advances row itself.
                    row++;
                }
                catch (Exception ex)
                {
                    String message = ex.Message;
                    // The prefix ++row both moves the loop past the failing row and gives the
                    // 1-based line number. Without the increment, the loop would retry the same
                    // row forever.
                    response.Add("Error-Line" + ++row, message);
                    rejected++;
                }
            }



            // Lookup tables are synced only when at least one row passed validation.
            if (records.Count > 0)
            {
                // Each code table is loaded into memory in full so the missing values can be
                // computed with LINQ to Objects.
                List<Talrenia.Common.Models.ICode> industryCodes = db.CodeIndustry.ToList();
                List<Talrenia.Common.Models.ICode> fobCodes = db.CodeFOB.ToList();
                List<Talrenia.Common.Models.ICode> buyerCodes = db.CodeBuyer.ToList();
                List<Talrenia.Common.Models.ICode> shippingCodes = db.CodeShippingMethod.ToList();
                List<Talrenia.Common.Models.ICode> groupCodes = db.CodeCustomerGroup.ToList();

                List<String> importedIndustryCodes = records.Where(a => !String.IsNullOrWhiteSpace(a.IndustryCode)).Select(a => a.IndustryCode).Distinct().ToList();
                List<String> importFobCodes = records.Where(a => !String.IsNullOrWhiteSpace(a.FOBCode)).Select(a => a.FOBCode).Distinct().ToList();
                List<String> importBuyerCodes = records.Where(a => !String.IsNullOrWhiteSpace(a.BuyerCode)).Select(a => a.BuyerCode).Distinct().ToList();
                List<String> importShippingCodes = records.Where(a => !String.IsNullOrWhiteSpace(a.ShippingMethodCode)).Select(a => a.ShippingMethodCode).Distinct().ToList();
                List<String> importGroupCodes = records.Where(a => !String.IsNullOrWhiteSpace(a.CustomerGroupCode)).Select(a => a.CustomerGroupCode).Distinct().ToList();

                // A spreadsheet value counts as known if it equals any existing Code or
                // Description. For example, with Code "RET" and Description "Retail", both "RET"
                // and "Retail" match and only "Wholesale" would be added. Matching uses default
                // case-sensitive string equality, so "retail" would be added as a new code.
                var industriesToBeAdded = importedIndustryCodes.Except(industryCodes.Select(a => a.Code).Union(industryCodes.Select(a => a.Description)));
                var fobCodesToBeAdded = importFobCodes.Except(fobCodes.Select(a => a.Code).Union(fobCodes.Select(a => a.Description)));
                var buyerCodesToBeAdded = importBuyerCodes.Except(buyerCodes.Select(a => a.Code).Union(buyerCodes.Select(a => a.Description)));
                var shippingCodesToBeAdded = importShippingCodes.Except(shippingCodes.Select(a => a.Code).Union(shippingCodes.Select(a => a.Description)));
                var groupCodesToBeAdded = importGroupCodes.Except(groupCodes.Select(a => a.Code).Union(groupCodes.Select(a => a.Description)));

                // New codes get sequences that continue after the current maximum, so a maximum of
                // 7 gives 8, 9 and so on, and an empty table starts at 1. The other four tables
                // follow the same pattern.
                int indSeq = industryCodes.Count > 0 ? industryCodes.Max(a => a.Sequence) : 0;
                foreach (var newCode in industriesToBeAdded)
                {
                    // The spreadsheet value becomes both the Code and the Description of the new
                    // entry.
                    var newEntry = db.CodeIndustry.New();
                    newEntry.Code = newCode;
                    newEntry.Description = newCode;
                    newEntry.Active = true;
                    newEntry.Sequence = ++indSeq;

                    db.CodeIndustry.Add(newEntry);
                }

                int fobSeq = fobCodes.Count > 0 ? fobCodes.Max(a => a.Sequence) : 0;
                foreach (var newCode in fobCodesToBeAdded)
                {
                    var newEntry = db.CodeFOB.New();
                    newEntry.Code = newCode;
                    newEntry.Description = newCode;
                    newEntry.Active = true;
                    newEntry.Sequence = ++fobSeq;

                    db.CodeFOB.Add(newEntry);
                }

                int buyerSeq = buyerCodes.Count > 0 ? buyerCodes.Max(a => a.Sequence) : 0;
                foreach (var newCode in buyerCodesToBeAdded)
                {
                    var newEntry = db.CodeBuyer.New();
                    newEntry.Code = newCode;
                    newEntry.Description = newCode;
                    newEntry.Active = true;
                    newEntry.Sequence = ++buyerSeq;

                    db.CodeBuyer.Add(newEntry);
                }

                int shipSeq = shippingCodes.Count > 0 ? shippingCodes.Max(a => a.Sequence) : 0;
                foreach (var newCode in shippingCodesToBeAdded)
                {
                    var newEntry = db.CodeShippingMethod.New();
                    newEntry.Code = newCode;
                    newEntry.Description = newCode;
                    newEntry.Active = true;
                    newEntry.Sequence = ++shipSeq;

                    db.CodeShippingMethod.Add(newEntry);
                }

                int groupSeq = groupCodes.Count > 0 ? groupCodes.Max(a => a.Sequence) : 0;
                foreach (var newCode in groupCodesToBeAdded)
                {
                    var newEntry = db.CodeCustomerGroup.New();
                    newEntry.Code = newCode;
                    newEntry.Description = newCode;
                    newEntry.Active = true;
                    newEntry.Sequence = ++groupSeq;

                    db.CodeCustomerGroup.Add(newEntry);
                }

                // This single SaveChanges commits the new codes for all five tables before any
                // company is inserted, so the per-row code lookups further down can find them. If
                // it throws, the outer catch returns ERROR and no companies are inserted.
                db.SaveChanges();
            }

            // The existing company numbers are loaded once and then extended after each insert. A
            // number that repeats within the file is therefore rejected after its first
            // occurrence.
            List<String> existingCompanies = db.Company.Select(i => i.CompanyNumber).ToList();
            List<String> creditStatusCodes = db.SysCreditStatus.Select(i => i.SysValue).ToList();

            foreach (CompanyRow companyRow in records)
            {
                // Declared outside the try so both catch blocks can reach the entity that failed.
                ICompany<TKey> record = null;
                try
                {
                    if (!existingCompanies.Contains(companyRow.CompanyNumber))
                    {
                        record = db.Company.New();



                        record.CompanyNumber = companyRow.CompanyNumber;
                        record.CompanyName = companyRow.CompanyName;
                        record.IsCustomer = companyRow.IsCustomer;
                        record.IsSupplier = companyRow.IsSupplier;
                        record.IsOther = companyRow.IsOther;
                        record.Address1 = companyRow.Address1;
                        record.Address2 = companyRow.Address2;
                        record.City = companyRow.City;
                        record.State = companyRow.State;
                        record.ZipCode = companyRow.ZipCode;
                        record.Country = companyRow.Country;
                        // A blank or unknown credit status falls back to the first SysValue the
                        // unordered query returned, or to null if that table is empty.
                        record.CreditStatusSys = !String.IsNullOrWhiteSpace(companyRow.CreditStatusSys) && creditStatusCodes.Contains(companyRow.CreditStatusSys) ? companyRow.CreditStatusSys : creditStatusCodes.FirstOrDefault();
                        record.CreditLimit = companyRow.CreditLimit;
                        record.TaxExempt = companyRow.TaxExempt;
                        // Each code field is turned back into the stored Code by querying for a
                        // match on either Code or Description. A row may therefore give the
                        // description text, and this costs one database query per code field per
                        // row.
                        record.IndustryCode = !String.IsNullOrWhiteSpace(companyRow.IndustryCode) ? db.CodeIndustry.Where(c => c.Code == companyRow.IndustryCode || c.Description == companyRow.IndustryCode).Select(c => c.Code).FirstOrDefault() : null;
                        record.PaymentTermID = companyRow.PaymentTermID;
                        record.Phone = companyRow.Phone;
                        record.Website = companyRow.Website;
                        record.FOBCode = !String.IsNullOrWhiteSpace(companyRow.FOBCode) ? db.CodeFOB.Where(c => c.Code == companyRow.FOBCode || c.Description == companyRow.FOBCode).Select(c => c.Code).FirstOrDefault() : null;
                        record.BuyerCode = !String.IsNullOrWhiteSpace(companyRow.BuyerCode) ? db.CodeBuyer.Where(c => c.Code == companyRow.BuyerCode || c.Description == companyRow.BuyerCode).Select(c => c.Code).FirstOrDefault() : null;
                        record.ShippingMethodCode = !String.IsNullOrWhiteSpace(companyRow.ShippingMethodCode) ? db.CodeShippingMethod.Where(c => c.Code == companyRow.ShippingMethodCode || c.Description == companyRow.ShippingMethodCode).Select(c => c.Code).FirstOrDefault() : null;
                        record.SalesRepID = companyRow.SalesRepID;
                        record.CustomerGroupCode = !String.IsNullOrWhiteSpace(companyRow.CustomerGroupCode) ? db.CodeCustomerGroup.Where(c => c.Code == companyRow.CustomerGroupCode || c.Description == companyRow.CustomerGroupCode).Select(c => c.Code).FirstOrDefault() : null;
                        record.Active = companyRow.Active;
                        record.GLDistributionHeaderID = companyRow.GLDistributionHeaderID;
                        record.TaxID = companyRow.TaxID;
                        record.TaxRate = companyRow.TaxRate;

                        db.Company.Add(record);
                        // Saving per company keeps a constraint failure confined to this row.
                        db.SaveChanges();

                        // Recorded only after a successful save, so a failed number can still be
                        // inserted by a later row.
                        existingCompanies.Add(companyRow.CompanyNumber);
                        inserted++;

                        // Detaching after the save stops the change tracker from growing by one
                        // entity for every imported company.
                        db.Entry(record).State = EntityState.Detached;
                    }
                    else
                    {
                        // Duplicates count as rejected and are never updated.
                        response.Add("Error-Line" + (companyRow.RowNumber + 1), "Company with this number already exists");
                        rejected++;
                    }
                }
                catch (DbUpdateException dbex)
                {
                    // Prefers the message two levels down, where the database provider's error
                    // usually sits, and falls back to the DbUpdateException message.
                    String message = dbex.InnerException?.InnerException?.Message ?? dbex.Message;
                    response.Add("Error-Line" + (companyRow.RowNumber + 1), message);
                    rejected++;

                    // The failed entity is taken out of the tracker. Otherwise the next row's
                    // SaveChanges would try to insert it again and fail too.
                    if (record != null)
                        db.Company.Remove(record);

                    db.Entry(record).State = EntityState.Detached;
                }
                catch (Exception ex)
                {
                    String message = ex.Message;
                    response.Add("Error-Line" + (companyRow.RowNumber + 1), message);
                    rejected++;

                    if (record != null)
                        db.Company.Remove(record);

                    db.Entry(record).State = EntityState.Detached;
                }
            }

            // Attempted is LastRowNum, so blank rows are included there but in neither Imported
            // nor Rejected.
            response.Add("Success", "Records Attempted: " + rows
                        + "\nRecords Imported: " + inserted
                        + "\nRecords Rejected: " + rejected);
        }
        catch (Exception ex)
        {
            // Reached for unreadable workbooks and for failures outside the per-row handlers. Any
            // Error-Line entries added so far are kept, but no Success summary is written.
            response.Add("ERROR", "An unforseen error occurred.\nError Message: " + ex.Message);
        }

        return response;
    }

    #endregion

    /// <summary>
    /// An in-memory carrier that satisfies ICompany&lt;TKey&gt; but is never added to the context.
    /// RowNumber is the extra member used for messages, and Run never sets AccountNumber, IDCompany
    /// or the audit fields.
    /// </summary>
    [NotMapped]
    private class CompanyRow : ICompany<TKey>
    {


        public int RowNumber { get; set; }
        public String AccountNumber { get; set; }
        public Boolean Active { get; set; }
        public DateTime? AddDate { get; set; }
        public String Address1 { get; set; }
        public String Address2 { get; set; }
        public String AddUser { get; set; }
        public String BuyerCode { get; set; }
        public DateTime? ChangeDate { get; set; }
        public String ChangeUser { get; set; }
        public String City { get; set; }
        public String CompanyName { get; set; }
        public String CompanyNumber { get; set; }
        public String Country { get; set; }
        public Decimal? CreditLimit { get; set; }
        public String CreditStatusSys { get; set; }
        public String CustomerGroupCode { get; set; }
        public String FOBCode { get; set; }
        public TKey? GLDistributionHeaderID { get; set; }
        public TKey IDCompany { get; set; }
        public String IndustryCode { get; set; }
        public Boolean IsCustomer { get; set; }
        public Boolean IsOther { get; set; }
        public Boolean IsSupplier { get; set; }
        public TKey? PaymentTermID { get; set; }
        public String Phone { get; set; }
        public TKey? SalesRepID { get; set; }
        public String ShippingMethodCode { get; set; }
        public String State { get; set; }
        public Boolean TaxExempt { get; set; }
        public String TaxID { get; set; }
        public Decimal TaxRate { get; set; }
        public String Website { get; set; }
        public String ZipCode { get; set; }
    }

    /// <summary>
    /// A public template type that uses int? for the ID columns rather than TKey. The instance
    /// built in the constructor supplies one sample value for each column.
    /// </summary>
    [NotMapped]
    public class CompanyColumnFormat : IColumnFormatTemplate
    {
        public String CompanyNumber { get; set; }
        public String CompanyName { get; set; }
        public Boolean IsCustomer { get; set; }
        public Boolean IsSupplier { get; set; }
        public Boolean IsOther { get; set; }
        public String Address1 { get; set; }
        public String Address2 { get; set; }
        public String City { get; set; }
        public String State { get; set; }
        public String ZipCode { get; set; }
        public String Country { get; set; }
        public String CreditStatusSys { get; set; }
        public Decimal? CreditLimit { get; set; }
        public Boolean TaxExempt { get; set; }
        public String IndustryCode { get; set; }
        public int? PaymentTermID { get; set; }
        public String Phone { get; set; }
        public String Website { get; set; }
        public String FOBCode { get; set; }
        public String BuyerCode { get; set; }
        public String ShippingMethodCode { get; set; }
        public int? SalesRepID { get; set; }
        public String CustomerGroupCode { get; set; }
        public Boolean Active { get; set; }
        public int? GLDistributionHeaderID { get; set; }
        public String TaxID { get; set; }
        public Decimal TaxRate { get; set; }
    }
}

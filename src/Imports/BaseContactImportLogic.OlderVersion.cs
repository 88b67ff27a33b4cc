/*
 * Imports contacts from the first sheet of an .xlsx upload into the company database and returns a
 * dictionary of messages keyed by format failure, per-line error, success summary or unexpected
 * error. Run checks the header row with the column template given to the base constructor, parses
 * each later row into an in-memory ContactRow, adds unknown title texts to CodeTitle, then inserts
 * contacts one at a time. A row is rejected when a name is blank, its company ID is unknown, or
 * the same last name, first name and company already exist in the database or earlier in the file.
 */
using Microsoft.EntityFrameworkCore;
using NPOI.SS.UserModel;
using System.ComponentModel.DataAnnotations.Schema;
using Talrenia.Common.Excel;
using Talrenia.Common.Models;
using Talrenia.Company.Data;

namespace Talrenia.Company.Imports
{
    public class BaseContactImportLogic<TKey> : ImportBase
        where TKey : struct, IEquatable<TKey>
    {
        /// <summary>
        /// Header template handed to the base class; string properties hold the expected column
        /// captions, while CompanyID and Active carry constructor values rather than captions.
        /// </summary>
        [NotMapped]
        public class ContactColumnFormat : IColumnFormatTemplate
        {
            public TKey? CompanyID { get; set; }
            public string? FirstName { get; set; }
            public string? LastName { get; set; }
            public bool Active { get; set; }
            public string? EmailAddress { get; set; }
            public string? MobilePhone { get; set; }
            public string? OfficePhone { get; set; }
            public string? TitleCode { get; set; }
        }

        private readonly ICompanyDbContext<TKey> db;
        /// <summary>
        /// Fallback company for rows whose first cell yields no key.
        /// </summary>
        private TKey CompanyID { get; set; }

        public BaseContactImportLogic(TKey? CompanyID, ICompanyDbContext<TKey> db) : base(
            new ContactColumnFormat()
            {
                CompanyID = CompanyID,
                FirstName = "First Name",
                LastName = "Last Name",
                Active = true,
                EmailAddress = "Email",
                MobilePhone = "Mobile Phone #",
                OfficePhone = "Office Phone #",
                TitleCode = "Title",
            })
        {
            // A null argument becomes default(TKey), e.g. 0 when TKey is int, so blank company
            // cells then resolve to that value.
            this.CompanyID = CompanyID.GetValueOrDefault();
            this.db = db;
        }

        /// <summary>
        /// Holds one parsed data row before validation and insertion; only the columns read from
        /// the sheet plus RowNumber are filled.
        /// </summary>
        [NotMapped]
        private class ContactRow : IContact<TKey>, IAudit
        {
            /// <summary>
            /// Zero-based sheet index; messages report RowNumber + 1 to match the spreadsheet's
            /// one-based rows.
            /// </summary>
            public int RowNumber { get; set; }
            public bool Active { get; set; }
            public TKey? CompanyID { get; set; }
            public string? EmailAddress { get; set; }
            public string? EmergencyContactName { get; set; }
            public string? EmergencyContactPhone { get; set; }
            public string? EmergencyContactRelation { get; set; }
            public string? FirstName { get; set; }
            public TKey IDContact { get; set; }
            public string? LastName { get; set; }
            public string? MobilePhone { get; set; }
            public string? OfficePhone { get; set; }
            public bool Primary { get; set; }
            public string? TitleCode { get; set; }
            public string? UserID { get; set; }
            public string? AddUser { get; set; }
            public DateTime? AddDate { get; set; }
            public string? ChangeUser { get; set; }
            public DateTime? ChangeDate { get; set; }
        }

        public override Dictionary<string, string> Run(Stream file)
        {
            Dictionary<string, string> results = new Dictionary<string, string>();
            try
            {
                // Disposing the reader also disposes the caller's stream, so the stream is closed
                // when Run returns.
                using (StreamReader sr = new StreamReader(file))
                {
                    var wb = new NPOI.XSSF.UserModel.XSSFWorkbook(sr.BaseStream, false);
                    NPOI.SS.UserModel.ISheet sheet = wb.GetSheetAt(0);
                    // LastRowNum is the zero-based index of the last row, so with the header at 0
                    // it equals the number of data rows, and the loop below runs from 1 to count
                    // inclusive.
                    int count = sheet.LastRowNum;
                    var RowNumber = 1;
                    int success = 0;
                    int error = 0;

                    var headerRow = sheet.GetRow(0);
                    // On a header mismatch nothing is read or saved and only the Format message is
                    // returned.
                    if (!CheckFormat(headerRow))
                    {
                        results.Add("Format", "The uploaded file does not match the required format, download the example format above");
                        return results;
                    }

                    var batch = "ContactImport[" + DateTime.Now.ToString("yyyyMMdd_HH:mm:ss") + "]";
                    var rows = new List<ContactRow>();
                    while (RowNumber <= count)
                    {
                        try
                        {
                            // Rows with no cells come back null and are skipped without being
                            // counted as errors.
                            IRow? row = sheet.GetRow(RowNumber);
                            if (row != null)
                            {
                                var r = new ContactRow()
                                {
                                    CompanyID = ParseKey<TKey>(row, 0) ?? CompanyID,
                                    FirstName = ParseString(row, 1),
                                    LastName = ParseString(row, 2),
                                    Active = ParseBool(row, 3),
                                    EmailAddress = ParseString(row, 4),
                                    MobilePhone = ParseString(row, 5),
                                    OfficePhone = ParseString(row, 6),
                                    TitleCode = ParseString(row, 7),
                                    RowNumber = RowNumber
                                };
                                if (!String.IsNullOrWhiteSpace(r.FirstName) && !String.IsNullOrWhiteSpace(r.LastName))
                                {
                                    rows.Add(r);
                                }
                                else
                                {
                                    string ErrMsg = "";
                                    if (String.IsNullOrWhiteSpace(r.FirstName))
                                        ErrMsg += "First Name is Required. ";
                                    if (String.IsNullOrWhiteSpace(r.LastName))
                                        ErrMsg += "Last Name is Required. ";
                                    // For example, RowNumber 3 yields the key "Error-Line4".
                                    results.Add("Error-Line" + (RowNumber + 1).ToString(), ErrMsg);
                                    error++;
                                }
                                RowNumber++;
                            }
                            else
                            {
                                RowNumber++;
                            }
                        }
                        catch (Exception ex)
                        {
                            var ErrMsg = ex.Message;
                            // The pre-increment both moves the loop past the failing row and gives
                            // its one-based line number.
                            results.Add("Error-Line" + (++RowNumber).ToString(), ErrMsg);
                            error++;
                        }
                    }

                    // Title cells may hold either a code or its description; any text matching
                    // neither becomes a new CodeTitle whose code and description are that text.
                    if (rows.Count > 0)
                    {
                        var codes = db.CodeTitle.ToList();
                        var TitleCodes = rows.Where(a => !String.IsNullOrWhiteSpace(a.TitleCode)).Select(a => a.TitleCode).Distinct().ToList();
                        // Stored values are trimmed before comparing, and the comparison is
                        // case-sensitive string equality.
                        var differences = TitleCodes.Except(codes.Select(a => a.Code.Trim()).Union(codes.Select(a => a.Description.Trim()))).ToList();
                        // New titles continue after the highest existing sequence; with a maximum
                        // of 5 and two new titles they get 6 and 7.
                        var seq = codes.Count > 0 ? codes.Max(a => a.Sequence) : 0;
                        foreach (var diff in differences)
                        {
                            var n = db.CodeTitle.New();
                            n.Code = diff;
                            n.Description = diff;
                            n.Active = true;
                            n.Sequence = ++seq;
                            db.CodeTitle.Add(n);
                        }
                        // Saved before any contact is inserted so the title lookup below can find
                        // the new codes.
                        db.SaveChanges();
                    }

                    // Duplicate detection key in the form LastName,FirstName-CompanyID, e.g.
                    // "Smith,Ann-7".
                    var existingContacts = db.Contact.Select(c => c.LastName + "," + c.FirstName + "-" + c.CompanyID).ToList();
                    // Cast to TKey? so Contains can compare directly against the nullable
                    // row.CompanyID.
                    var existingCompanies = db.Company.Select(c => (TKey?)c.IDCompany).ToList();

                    foreach (var row in rows)
                    {
                        IContact<TKey>? add = null;
                        try
                        {
                            if (existingCompanies.Contains(row.CompanyID) && !existingContacts.Contains(row.LastName + "," + row.FirstName + "-" + row.CompanyID))
                            {
                                add = db.Contact.New();
                                add.CompanyID = row.CompanyID;
                                add.FirstName = row.FirstName;
                                add.LastName = row.LastName;
                                add.Active = row.Active;
                                add.EmailAddress = row.EmailAddress;
                                add.MobilePhone = row.MobilePhone;
                                add.OfficePhone = row.OfficePhone;
                                // Matches the row text against either the stored Code or
                                // Description exactly and stores the Code.
                                add.TitleCode = !String.IsNullOrWhiteSpace(row.TitleCode) ? db.CodeTitle.Where(a => a.Code == row.TitleCode || a.Description == row.TitleCode).FirstOrDefault()!.Code : null;
                                db.Contact.Add(add);
                                // Saving per contact confines a database failure to its own row.
                                db.SaveChanges();
                                // Recording the key lets later rows in the same file with the same
                                // name and company be rejected as duplicates.
                                existingContacts.Add(row.LastName + "," + row.FirstName + "-" + row.CompanyID);
                                success++;
                                // Detaching keeps saved contacts from accumulating in the change
                                // tracker across a large file.
                                db.Entry(add).State = EntityState.Detached;
                            }
                            else
                            {
                                string ErrMsg = "";
                                if (!existingCompanies.Contains(row.CompanyID))
                                    ErrMsg += "Company ID is not valid. ";
                                if (existingContacts.Contains(row.LastName + "," + row.FirstName + "-" + row.CompanyID))
                                    ErrMsg += "Contact already exists.";
                                results.Add("Error-Line" + (row.RowNumber + 1).ToString(), ErrMsg);
                                error++;
                            }
                        }
                        catch (DbUpdateException ex)
                        {
                            // Unwraps up to two inner exceptions, since the outer
                            // DbUpdateException message is generic and the nested one usually
                            // carries the database's reason.
                            var ErrMsg = (ex.InnerException?.InnerException ?? ex.InnerException ?? ex).Message;
                            results.Add("Error-Line" + (row.RowNumber + 1).ToString(), ErrMsg);
                            error++;
                            // Removing the failed entity keeps the next row's SaveChanges from
                            // trying to insert it again.
                            if (add != null)
                                db.Contact.Remove(add);
                            db.Entry(add!).State = EntityState.Detached;
                        }
                        catch (Exception ex)
                        {
                            var ErrMsg = ex.Message;
                            results.Add("Error-Line" + (row.RowNumber + 1).ToString(), ErrMsg);
                            error++;
                            if (add != null)
                                db.Contact.Remove(add);
                            db.Entry(add!).State = EntityState.Detached;
                        }
                    }

                    // count includes blank rows, so Records Attempted can exceed imported plus
                    // rejected.
                    results.Add("Success", "Records Attempted: " + count.ToString() + "\nRecords Imported: " + success.ToString() + "\nRecords Rejected: " + error.ToString());
                }
            }
            catch (Exception ex)
            {
                // Messages gathered before the failure stay in the results alongside this entry.
                results.Add("ERROR", "An unforseen error occurred.\nError Message: " + ex.Message);
            }
            return results;
        }
    }
}

/*
 * Imports contact rows from the first sheet of an .xlsx stream and returns a dictionary of
 * messages keyed by "Format", "Error-LineN", "Success" or "ERROR". The first pass checks the
 * header row against the column template handed to the base class, then reads each data row into
 * an in-memory ContactRow and keeps it only if it has both names. The second pass creates any
 * unknown job titles and saves them first. It then inserts each kept row one at a time, so one
 * failure rejects only that line.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.IO;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Talrenia.Common.Excel;
using Talrenia.Common.Models;
using Talrenia.Company.Data;

namespace Talrenia.Company.Imports
{
    /// <summary>
    /// Generic over the key type, so the same import runs for whatever struct key the context uses
    /// for companies and contacts.
    /// </summary>
    public class BaseContactImportLogic<TKey> : ImportBase
       where TKey : struct, IEquatable<TKey>
    {
        private readonly ICompanyDbContext<TKey> db;
        /// <summary>
        /// Fallback company for rows whose first cell yields no key; it is default(TKey) when the
        /// constructor receives null.
        /// </summary>
        private TKey CompanyID { get; set; }

        /// <summary>
        /// The template strings are the header texts the sheet must carry; CompanyID and Active act
        /// as defaults, not header names.
        /// </summary>
        public BaseContactImportLogic(TKey? CompanyID, ICompanyDbContext<TKey> db)
           : base(new ContactColumnFormat() {
               CompanyID = CompanyID,
               FirstName = "First Name",
               LastName = "Last Name",
               Active = true,
               EmailAddress = "Email",
               MobilePhone = "Mobile Phone #",
               OfficePhone = "Office Phone #",
               TitleCode = "Title"
           })
        {
            this.CompanyID = CompanyID ?? default;
            this.db = db;
        }

        public override Dictionary<string, string> Run(Stream file)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            try
            {
                // The reader exists only to reach BaseStream; disposing it also disposes the
                // caller's stream.
                using (var sr = new StreamReader(file))
                {
                    // Only the first worksheet is read; any other sheets are ignored.
                    var sheet = (new XSSFWorkbook(sr.BaseStream)).GetSheetAt(0);
                    // LastRowNum is the zero-based index of the last row, so with the header at
                    // index 0 it equals the number of row positions below it.
                    int totalRows = sheet.LastRowNum;
                    // Starts at 1 to skip the header row at index 0.
                    int currentRow = 1;
                    int inserted = 0;
                    int errors = 0;

                    IRow headerRow = sheet.GetRow(0);
                    if (!CheckFormat(headerRow))
                    {
                        result.Add("Format", "The uploaded file does not match the required format, download the example format above");
                        return result;
                    }

                    List<ContactRow> newRows = new List<ContactRow>();
                    while (currentRow <= totalRows)
                    {
                        try
                        {
                            IRow row = sheet.GetRow(currentRow);
                            // Rows never written in the sheet come back null and are skipped
                            // without counting as errors.
                            if (row != null)
                            {
                                ContactRow newRow = new ContactRow();

                                // A row without a parseable key inherits the constructor's
                                // company.
                                newRow.CompanyID = ParseKey<TKey>(row, 0) ?? CompanyID;
                                newRow.FirstName = ParseString(row, 1);
                                newRow.LastName = ParseString(row, 2);
                                newRow.Active = ParseBool(row, 3);
                                newRow.EmailAddress = ParseString(row, 4);
                                newRow.MobilePhone = ParseString(row, 5);
                                newRow.OfficePhone = ParseString(row, 6);
                                newRow.TitleCode = ParseString(row, 7);
                                newRow.RowNumber = currentRow;

                                if (!string.IsNullOrWhiteSpace(newRow.FirstName) && !string.IsNullOrWhiteSpace(newRow.LastName))
                                {
                                    newRows.Add(newRow);
                                }
                                else
                                {
                                    var error = "";

                                    if (string.IsNullOrWhiteSpace(newRow.FirstName))
                                    {
                                        error += "First Name is Required. ";
                                    }
                                    if (string.IsNullOrWhiteSpace(newRow.LastName))
                                    {
                                        error += "Last Name is Required. ";
                                    }

                                    // Row indices are zero-based but spreadsheet lines are
                                    // one-based, so index 1 (the first data row) is reported as
                                    // Error-Line2.
                                    result.Add("Error-Line" + (currentRow + 1), error);
                                    errors++;
                                }
                            }

                            currentRow++;
                        }
                        catch (Exception ex)
                        {
                            // The pre-increment both advances the loop, so a failing row cannot
                            // repeat forever, and yields the one-based line number; index 4 is
                            // reported as Error-Line5.
                            result.Add("Error-Line" + (++currentRow), ex.Message);
                            errors++;
                        }
                    }

                    if (newRows.Count > 0)
                    {
                        // Titles are loaded once so names can be matched against both existing
                        // codes and descriptions in memory.
                        var titles = db.CodeTitle.ToList();

                        // Except uses ordinal string equality against the trimmed codes and
                        // descriptions, so a sheet value matching either is not recreated, and
                        // Distinct gives one new title per distinct text.
                        var titlesToImport = newRows.Where(a => !string.IsNullOrWhiteSpace(a.TitleCode))
                                                    .Select(a => a.TitleCode)
                                                    .Distinct()
                                                    .ToList()
                                                    .Except(titles.Select(a => a.Code.Trim()).Union(titles.Select(a => a.Description.Trim())));

                        // New titles continue after the highest existing sequence; with a maximum
                        // of 7, two new titles get 8 and 9.
                        int sequence = titles.Count > 0 ? titles.Max(a => a.Sequence) : 0;
                        foreach (var t in titlesToImport)
                        {
                            var newTitle = db.CodeTitle.New();
                            newTitle.Code = t;
                            newTitle.Description = t;
                            newTitle.Active = true;
                            newTitle.Sequence = ++sequence;
                            db.CodeTitle.Add(newTitle);
                        }
                        // Titles are saved before any contact so the title lookup below, which
                        // queries the database, can find them.
                        db.SaveChanges();

                        // Duplicate keys take the form "Last,First-CompanyID", for example
                        // "Smith,Jane-42"; the comparison is exact, so case or spacing differences
                        // count as different contacts.
                        var currentContacts = db.Contact.Select(c => c.LastName + "," + c.FirstName + "-" + c.CompanyID).ToList();
                        // Cast to the nullable key so Contains compares directly against each
                        // row's nullable CompanyID.
                        var companyIds = db.Company.Select(c => (TKey?)c.IDCompany).ToList();
                        foreach (var contactRow in newRows)
                        {
                            IContact<TKey> dbnew = null;
                            try
                            {
                                if (companyIds.Contains(contactRow.CompanyID) && !currentContacts.Contains(contactRow.LastName + "," + contactRow.FirstName + "-" + contactRow.CompanyID))
                                {
                                    dbnew = db.Contact.New();
                                    dbnew.CompanyID = contactRow.CompanyID;
                                    dbnew.FirstName = contactRow.FirstName;
                                    dbnew.LastName = contactRow.LastName;
                                    dbnew.Active = contactRow.Active;
                                    dbnew.EmailAddress = contactRow.EmailAddress;
                                    dbnew.MobilePhone = contactRow.MobilePhone;
                                    dbnew.OfficePhone = contactRow.OfficePhone;
                                    // Resolves the sheet text to the stored Code whether the sheet
                                    // gave the title's code or its description.
                                    dbnew.TitleCode = !string.IsNullOrWhiteSpace(contactRow.TitleCode) ? db.CodeTitle.Where(a => a.Code == contactRow.TitleCode || a.Description == contactRow.TitleCode).FirstOrDefault().Code : null;

                                    db.Contact.Add(dbnew);
                                    // Saving per contact lets a database rejection be pinned to
                                    // this line without losing rows already inserted.
                                    db.SaveChanges();

                                    // Recording the new key makes a later row in the same file
                                    // with the same name and company fail as a duplicate.
                                    currentContacts.Add(contactRow.LastName + "," + contactRow.FirstName + "-" + contactRow.CompanyID);

                                    inserted++;
                                    //Reset the DB context model, in order to not reload the whole database.
                                    db.Entry(dbnew).State = EntityState.Detached;
                                }
                                else
                                {
                                    var error = "";

                                    if (!companyIds.Contains(contactRow.CompanyID))
                                    {
                                        error += "Company ID is not valid. ";
                                    }
                                    if (currentContacts.Contains(contactRow.LastName + "," + contactRow.FirstName + "-" + contactRow.CompanyID))
                                    {
                                        error += "Contact already exists.";
                                    }

                                    // A row can fail both checks, so both messages may be joined
                                    // in one entry.
                                    result.Add("Error-Line" + (contactRow.RowNumber + 1), error);
                                    errors++;
                                }
                            }
                            catch (DbUpdateException ex)
                            {
                                // Uses the innermost of up to two wrapped exceptions, where the
                                // database's own message usually sits, and falls back outward when
                                // none is nested.
                                var error = (ex.InnerException?.InnerException ?? ex.InnerException ?? ex).Message;

                                result.Add("Error-Line" + (contactRow.RowNumber + 1), error);
                                errors++;

                                if (dbnew != null)
                                {
                                    // Removing the failed entity keeps it from being sent again by
                                    // the next contact's SaveChanges.
                                    db.Contact.Remove(dbnew);
                                }

                                db.Entry(dbnew).State = EntityState.Detached;
                            }
                            catch (Exception ex)
                            {
                                var error = ex.Message;

                                result.Add("Error-Line" + (contactRow.RowNumber + 1), error);
                                errors++;

                                if (dbnew != null)
                                {
                                    db.Contact.Remove(dbnew);
                                }

                                db.Entry(dbnew).State = EntityState.Detached;
                            }
                        }

                        // Attempted counts every row position below the header, including blank
                        // ones, so Imported plus Rejected can be lower.
                        result.Add("Success", "Records Attempted: " + totalRows + "\nRecords Imported: " + inserted + "\nRecords Rejected: " + errors);
                        // With no valid rows this block is skipped, and the result holds only line
                        // errors without a Success entry.
                        return result;
                    }
                }
            }
            catch (Exception ex)
            {
                // Covers an unreadable workbook and any failure outside the per-row handlers,
                // reporting it under a single key.
                result.Add("ERROR", "An unforseen error occurred.\nError Message: " + ex.Message);
            }

            return result;
        }

        /// <summary>
        /// In-memory holder for one parsed line; it implements IContact only to carry the same
        /// fields, plus the sheet RowNumber used in error keys.
        /// </summary>
        [NotMapped]
        private class ContactRow : IContact<TKey>
        {
            public int RowNumber { get; set; }
            public bool Active { get; set; }
            public TKey? CompanyID { get; set; }
            public string EmailAddress { get; set; }
            public string EmergencyContactName { get; set; }
            public string EmergencyContactPhone { get; set; }
            public string EmergencyContactRelation { get; set; }
            public string FirstName { get; set; }
            public TKey IDContact { get; set; }
            public string LastName { get; set; }
            public string MobilePhone { get; set; }
            public string OfficePhone { get; set; }
            public bool Primary { get; set; }
            public string TitleCode { get; set; }
            public string UserID { get; set; }
            public string AddUser { get; set; }
            public DateTime? AddDate { get; set; }
            public string ChangeUser { get; set; }
            public DateTime? ChangeDate { get; set; }
        }

        /// <summary>
        /// Header template passed to the base class; each string property names the column expected
        /// at that position.
        /// </summary>
        [NotMapped]
        public class ContactColumnFormat : IColumnFormatTemplate
        {
            public TKey? CompanyID { get; set; }
            public string FirstName { get; set; }
            public string LastName { get; set; }
            public bool Active { get; set; }
            public string EmailAddress { get; set; }
            public string MobilePhone { get; set; }
            public string OfficePhone { get; set; }
            public string TitleCode { get; set; }
        }
    }
}

/*
 * Reports the outcome of saving groups as a success flag plus error messages; Errors starts as an
 * empty list rather than null.
 */
namespace Talrenia.Company.Helpers
{
    public class SaveRolesResult
    {
        public bool Succeeded { get; set; }
        public IEnumerable<string> Errors { get; set; } = new List<string>();
    }
}

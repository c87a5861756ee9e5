/*
 * Holds one page of a code set listing: the set's title and in-use text, the page's codes as
 * number and description pairs, and the paging counts.
 */
using System.Collections.Generic;
using QUALANIX.Business;


namespace QUALANIX.Models
{
    public class CodeSetModel
    {
        public string codeSetTitle { get; set; }
        public string codeSetInUse { get; set; }
        public List<codeInfo> codeinfoList { get; set; }
        public int totalPages { get; set; }
        public int currentPage { get; set; }
        public int totalCodes { get; set; }
    }
    public class codeInfo
    {
        public string codeNo { get; set; }
        public string codeDescription { get; set; }
    }
}

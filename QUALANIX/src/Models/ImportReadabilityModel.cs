/*
 * Import progress result that adds a percentage and optional row and kilobyte counts to
 * BaseModel's result code and message.
 */
namespace QUALANIX.Models
{
    public class ImportReadabilityModel : BaseModel
    {
        public double PercentProcessed { get; set; }
        public long? RowsProcessed { get; set; }
        public long? RowsTotal { get; set; }
        public double? KiloBytesProcessed { get; set; }
        public double? KiloBytesTotal { get; set; }
    }
}

/*
 * Import statistics result that adds four text fields to BaseModel's result code and message.
 */
namespace QUALANIX.Models
{
    public class ImportReadabilityStatsModel : BaseModel
    {
        public string FirstRow { get; set; }
        public string MinMax { get; set; }
        public string MostFrequent { get; set; }
        public string VarCountMessage { get; set; }
    }
}

/*
 * Holds four integers: HR and HRV plus their LongTerm counterparts.
 */
namespace MinoVex.Models
{
    public class HRVActivityModel
    {
        public int HR { get; set; }
        public int HRV { get; set; }
        public int LongTermHR { get; set; }
        public int LongTermHRV { get; set; }
    }
}

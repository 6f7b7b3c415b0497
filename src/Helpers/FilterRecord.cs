/*
 * Plain data holders with no behavior: FilterRecord pairs two string IDs, and FilterHolder bundles
 * a queryable set of them with a string dictionary.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic;
using System.Web;

namespace MinoVex.Helpers
{
    internal class FilterHolder
    {
        /// <summary>
        /// Auto-properties are unvalidated and stay null until assigned.
        /// </summary>
        public IQueryable<FilterRecord> FilterTable { get; set; }
        public IDictionary<string, string> IDNames { get; set; }

    }

    public class FilterRecord
    {
        public string TableID { get; set; }
        public string FilterID { get; set; }
    }
}

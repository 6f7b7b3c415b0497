/*
 * What the DataTables script posts for a server-side table (DTParameters, with the filter
 * drop-downs' values in Filters) and what a row-JSON action answers (DTResult).
 */
using System.Collections.Generic;

namespace MinoVex.Models
{
    public class DTParameters
    {
        public int Draw { get; set; }
        public int Start { get; set; }
        public int Length { get; set; }
        public DTColumn[] Columns { get; set; }
        public DTOrder[] Order { get; set; }
        public DTSearch Search { get; set; }
        public DTFilter[] Filters { get; set; }
        public string TableFilterID { get; set; }
    }

    public class DTColumn
    {
        public string Data { get; set; }
        public bool Searchable { get; set; }
    }

    public class DTOrder
    {
        public int Column { get; set; }
        public string Dir { get; set; }
    }

    public class DTSearch
    {
        public string Value { get; set; }
    }

    public class DTFilter
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class DTResult<T>
    {
        public int draw { get; set; }
        public int recordsTotal { get; set; }
        public int recordsFiltered { get; set; }
        public List<T> data { get; set; }
    }

    public enum DisplayUnit
    {
        METRIC,
        IMPERIAL
    }
}

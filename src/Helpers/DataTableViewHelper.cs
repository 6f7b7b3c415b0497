/*
 * Serves server-side paging for a table grid: it renders filter dropdowns and applies posted
 * filters, a text search, sorting and paging to a query. AddFilter stores each dropdown's HTML and
 * its lookup table in instance state; GetFilterHTML hands the HTML to the view, and FetchRows
 * reads the tables. Filters therefore must be added on the same instance before rows are fetched.
 * FetchRows narrows the query in a fixed order and counts it before and after narrowing. It then
 * pages the query and optionally maps each row.
 */
using MinoVex.Models;
using Shared.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic;
using System.Linq.Expressions;
using System.Reflection;
using System.Web;

namespace MinoVex.Helpers
{
    public class DataTableViewHelper
    {
        /// <summary>
        /// Keyed by filter name, which must equal the part of the posted "&lt;name&gt;_filter"
        /// field before that suffix for FetchRows to apply it.
        /// </summary>
        Dictionary<string, FilterHolder> Filters = new Dictionary<string, FilterHolder>();

        private string DropdownSection = "";

        public string GetFilterHTML()
        {
            return DropdownSection;
        }

        public void AddFilter(string filterName, IQueryable<FilterRecord> filterTable, IDictionary<string, string> IDNames)
        {
            // With no options nothing is rendered or registered, so a posted value for this name
            // is later ignored.
            if(IDNames.Count == 0)
                return;

            string filterHTML = $@"
            <div class='form-group col-xs-12 col-sm-6 col-md-3'>
                <label class='control-label' for='{filterName}_filter'>Filter by {filterName}:</label>
                <select class='form-control' name='{filterName}_filter'>
                    <option value='' selected>All</option>";
            foreach (var kvp in IDNames)
            {
                filterHTML += $@"
                        <option value='{HttpUtility.HtmlAttributeEncode(kvp.Key)}'>{HttpUtility.HtmlEncode(kvp.Value)}</option>";
            }
            filterHTML += @"
                    </select>
                </div>";

            DropdownSection += filterHTML;

            // Dictionary.Add throws if the same name is added twice without ClearFilters in
            // between.
            Filters.Add(filterName, new FilterHolder()
            {
                FilterTable = filterTable,
                IDNames = IDNames,
            });
        }

        public void ClearFilters()
        {
            DropdownSection = "";
            Filters.Clear();
        }

        public DTResult<T> FetchRows<T>(DTParameters dtParams, IQueryable<T> query, Func<T, T> map = null) where T : TableBase
        { 
            DTResult<T> result = new DTResult<T>();

            // Counted before any filter or search; recordsFiltered below is counted after them but
            // before paging.
            result.recordsTotal = query.Count();

            result.draw = dtParams.Draw;

            if (dtParams.Filters != null)
            {
                foreach (var filter in dtParams.Filters)
                {
                    if (filter.Value != null && filter.Value != "")
                    {
                        // Strips the "_filter" suffix; a field name without it makes LastIndexOf
                        // return -1 and Substring throw.
                        string filterName = filter.Name.Substring(0, filter.Name.LastIndexOf("_filter"));
                        if (Filters.ContainsKey(filterName))
                        {
                            FilterHolder filterHolder = Filters[filterName];
                            // The value "null" keeps rows with no entry in the filter table; any
                            // other value keeps rows joined to an entry whose FilterID equals it.
                            if (filter.Value == "null")
                            {
                                query = query.Where(t => !filterHolder.FilterTable.Select(f => f.TableID).Contains(t.Id));
                            }
                            else
                            {
                                query = query.Join(filterHolder.FilterTable.Where(ft => ft.FilterID == filter.Value),
                                    t => t.Id,
                                    ft => ft.TableID,
                                    (t, ft) => t);
                            }
                        }
                    }
                }
            }

            if (dtParams.Search.Value != null && dtParams.Search.Value != "")
            {
                // Each space-separated term must appear in the same column: terms "jo sm" over
                // columns Name and Email build (Name.ToLower().Contains(@0.ToLower()) AND
                // Name.ToLower().Contains(@1.ToLower())) OR (the same for Email), with the terms
                // passed as parameters.
                var split = dtParams.Search.Value.Split(' ');
                var dynamicQuery = "";

                foreach (var col in dtParams.Columns)
                {
                    // Only columns whose Data resolves to a string property path of T enter the
                    // expression.
                    if (col.Searchable && IsPropertyPath(typeof(T), col.Data, typeof(string)))
                    {
                        string data = col.Data;
                        if (dynamicQuery == "")
                            dynamicQuery += "(";
                        else
                            dynamicQuery += " OR (";
                        for (var i = 0; i < split.Length; i++)
                        {
                            if (i > 0)
                                dynamicQuery += " AND ";
                            dynamicQuery += data + ".ToLower().Contains(@" + i + ".ToLower())";
                        }
                        dynamicQuery += ")";
                    }
                }

                if (dynamicQuery != "")
                    query = query.Where(dynamicQuery, split);
            }

            result.recordsFiltered = query.Count();

            string orderColumn = null;
            string orderDirection = "ASC";
            // Only the first order entry is used; an out-of-range column index or an unresolved
            // path falls back to DateCreated DESC.
            if (dtParams.Order != null && dtParams.Order.Length > 0)
            {
                var order = dtParams.Order[0];
                if (order.Column >= 0 && order.Column < dtParams.Columns.Count())
                    orderColumn = dtParams.Columns[order.Column].Data;
                if (string.Equals(order.Dir.ToString(), "desc", StringComparison.OrdinalIgnoreCase))
                    orderDirection = "DESC";
            }

            if (orderColumn != null && IsPropertyPath(typeof(T), orderColumn))
                query = query.OrderBy(orderColumn + " " + orderDirection);
            else
                query = query.OrderBy("DateCreated DESC");
            query = query.Skip(dtParams.Start).Take(dtParams.Length);

            // Mapping runs over the fetched page; rows mapped to null are dropped, so data can be
            // shorter than the page while both counts stay unchanged.
            if (map != null)
            {
                List<T> mappedRows = new List<T>();
                foreach (var x in query)
                {
                    var model = map(x);
                    if (model != null)
                        mappedRows.Add(model);
                }

                result.data = mappedRows;
            }
            else
            {
                result.data = query.ToList();
            }

            return result;
        }

        /// <summary>
        /// Resolves each dot-separated segment as a public instance property, ignoring case; when
        /// leafType is given, the final property type must equal it exactly.
        /// </summary>
        private static bool IsPropertyPath(Type type, string path, Type leafType = null)
        {
            if (string.IsNullOrEmpty(path))
                return false;
            foreach (var name in path.Split('.'))
            {
                var property = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (property == null)
                    return false;
                type = property.PropertyType;
            }
            return leafType == null || type == leafType;
        }
    }
}

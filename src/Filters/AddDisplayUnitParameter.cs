/*
 * Passes the visitor's unit choice, read from the DisplayUnit cookie, to an action parameter named
 * "displayUnit" by default.
 */
using MinoVex.Helpers;
using MinoVex.Models;
using System.Web.Mvc;

namespace MinoVex.Filters
{
    public class AddDisplayUnitParameter : System.Web.Mvc.FilterAttribute, IActionFilter
    {
        string ParameterName;
        public AddDisplayUnitParameter(string ParameterName = "displayUnit")
        {
            this.ParameterName = ParameterName;
        }
        public void OnActionExecuting(ActionExecutingContext filterContext)
        {
            DisplayUnit val;
            var cookie = filterContext.HttpContext.Request.Cookies.Get("DisplayUnit");
            var unit = cookie != null ? cookie.Value : "METRIC";
            // The match is exact and case-sensitive: only "IMPERIAL" gives imperial, so
            // "imperial", an empty value or a missing cookie all yield METRIC.
            switch (unit)
            {
                case "IMPERIAL":
                    val = DisplayUnit.IMPERIAL;
                    break;
                case "METRIC":
                default:
                    val = DisplayUnit.METRIC;
                    break;
            }
            // Overwrites any value model binding supplied, so the cookie always wins.
            filterContext.ActionParameters[ParameterName] = val;
        }

        public void OnActionExecuted(ActionExecutedContext filterContext)
        {
        }
    }
}

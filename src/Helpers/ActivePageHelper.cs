/*
 * Returns a CSS class when the current route's action, controller, product and id each appear in
 * the caller's comma-separated lists, and an empty string otherwise; lists and route values are
 * lower-cased and trimmed before comparison.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace MinoVex.Helpers
{
    public static class ActivePageHelper
    {
        public static string IsSelected(this HtmlHelper html, string controllers = "", 
            string actions = "", 
            string products = "", 
            string ids = "", 
            string cssClass = "active", 
            bool shouldShow = true)
        {
            // A child action has its own route data, so the parent's view context is used and a
            // menu rendered by a child action follows the page being shown.
            var viewContext = html.ViewContext;
            if (viewContext.Controller.ControllerContext.IsChildAction)
            {
                viewContext = html.ViewContext.ParentActionViewContext;
            }

            var routeValues = viewContext.RouteData.Values;
            // The route must supply action and controller values; product and id fall back to an
            // empty string when absent.
            string currentAction = routeValues["action"].ToString().ToLower();
            string currentController = routeValues["controller"].ToString().ToLower();
            string currentProduct = routeValues["product"] != null ? routeValues["product"].ToString().ToLower() : "";
            string currentId = (routeValues["id"] != null ? routeValues["id"].ToString().ToLower() : "");

            // An empty list becomes the current value, so that criterion always matches:
            // IsSelected(controllers: "Home, Account") on route Account/Index returns "active"
            // whatever the action, product and id.
            if (String.IsNullOrEmpty(actions))
                actions = currentAction;

            if (String.IsNullOrEmpty(controllers))
                controllers = currentController;

            if (String.IsNullOrEmpty(products))
                products = currentProduct;

            if (String.IsNullOrEmpty(ids))
                ids = currentId;

            string[] acceptedActions = actions.ToLower().Trim().Split(',').Select(p => p.Trim()).Distinct().ToArray();
            string[] acceptedControllers = controllers.ToLower().Trim().Split(',').Select(p => p.Trim()).Distinct().ToArray();
            string[] acceptedProducts = products.ToLower().Trim().Split(',').Select(p => p.Trim()).Distinct().ToArray();
            string[] acceptedIds = ids.ToLower().Trim().Split(',').Select(p => p.Trim()).Distinct().ToArray();

            // With shouldShow false the result is the empty string even when every list matches.
            return acceptedActions.Contains(currentAction) &&
                acceptedControllers.Contains(currentController) &&
                acceptedProducts.Contains(currentProduct) &&
                acceptedIds.Contains(currentId) &&
                shouldShow ?
                cssClass : String.Empty;
        }
    }
}

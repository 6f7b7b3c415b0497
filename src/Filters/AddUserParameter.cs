/*
 * Fills an action parameter, named "user" unless the attribute says otherwise, with the signed-in
 * user's entity. The entity is found by the name-identifier claim, in the controller's DBContext
 * when available or else in a new context. It is null when no user has that Id, and for anonymous
 * requests the parameter keeps whatever model binding put there.
 */
using MinoVex.Helpers;
using MinoVex.Models;
using System.Linq;
using System.Web.Mvc;

namespace MinoVex.Filters
{
    public class AddUserParameter : System.Web.Mvc.FilterAttribute, IActionFilter
    {
        string ParameterName;
        public AddUserParameter(string ParameterName = "user")
        {
            this.ParameterName = ParameterName;
        }
        public void OnActionExecuting(ActionExecutingContext filterContext)
        {
            if (filterContext.HttpContext.User.Identity.IsAuthenticated)
            {
                var uid = ((System.Security.Claims.ClaimsIdentity)filterContext.HttpContext.User.Identity).FindFirst(@"http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier").Value;
                if (filterContext.Controller is ContextController)
                    filterContext.ActionParameters[ParameterName] = (filterContext.Controller as ContextController).DBContext.Users.Where(t => t.Id == uid).FirstOrDefault();
                else
                    filterContext.ActionParameters[ParameterName] = ContextHandler.GetNewContext().Users.Where(t => t.Id == uid).FirstOrDefault();
            }
        }

        public void OnActionExecuted(ActionExecutedContext filterContext)
        {
        }
    }
}

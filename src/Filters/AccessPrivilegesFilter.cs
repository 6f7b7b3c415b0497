/*
 * Authorizes MVC requests by access level. Actions or controllers marked AllowAnonymous pass
 * untouched, and unauthenticated requests go to the standard unauthorized handling. A signed-in
 * user is loaded from the database by the name-identifier claim. If no such user exists, they are
 * signed out and redirected to login; if their access level fails MatchesPermission against the
 * constructor's list, they get a 403.
 */
using MinoVex.Helpers;
using MinoVex.Models;
using Shared.Models;
using Microsoft.AspNet.Identity;
using Microsoft.Owin.Security;
using Shared.Model;
using System.Data.Entity.Infrastructure.Interception;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Net.Http;

namespace MinoVex.Filters
{
    public class AccessPrivilegesFilter : AuthorizeAttribute, IAuthorizationFilter
    {
        /// <summary>
        /// Set once from the attribute arguments; MatchesPermission decides how the user's level
        /// must relate to these.
        /// </summary>
        UserPermissions[] RequiredPermission;

        public AccessPrivilegesFilter(params UserPermissions[] RequiredPermission)
        {
            this.RequiredPermission = RequiredPermission;
        }

        public override void OnAuthorization(AuthorizationContext filterContext)
        {
            if (!filterContext.ActionDescriptor.IsDefined(typeof(AllowAnonymousAttribute), true)
                && !filterContext.ActionDescriptor.ControllerDescriptor.IsDefined(typeof(AllowAnonymousAttribute), true))
            {
                if (!filterContext.HttpContext.User.Identity.IsAuthenticated)
                {
                    HandleUnauthorizedRequest(filterContext);
                }
                else
                {
                    var uid = ((System.Security.Claims.ClaimsIdentity)filterContext.HttpContext.User.Identity).FindFirst(@"http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier").Value;
                    User user;
                    // Reuses the controller's DBContext when there is one, so the later
                    // PermissionLevelData lookup and the action share the same context.
                    if (filterContext.Controller is ContextController)
                        user = (filterContext.Controller as ContextController).DBContext.Users.Where(t => t.Id == uid).FirstOrDefault();
                    else
                        user = ContextHandler.GetNewContext().Users.Where(t => t.Id == uid).FirstOrDefault();
                    if(user == null)
                    {
                        filterContext.HttpContext.Response.Headers.Add("AJAX_REDIRECT", "/Account/TimeoutLogout?returnUrl=[CurrentPage]&type=PermissionLogout");
                        // Example: path /Home with query a=1 becomes "/Home?a=1", encoded as
                        // %2fHome%3fa%3d1; an empty query still leaves the trailing ?.
                        var url = filterContext.HttpContext.Request.Path + "?" + filterContext.HttpContext.Request.QueryString;
                        url = System.Web.HttpUtility.UrlEncode(url);
                        filterContext.Result = new RedirectResult("/Account/Login?returnUrl=" + url + "&type=PermissionLogout");
                        // Clears the application cookie so the next request arrives
                        // unauthenticated instead of failing this lookup again.
                        filterContext.HttpContext.Request.GetOwinContext().Authentication.SignOut(DefaultAuthenticationTypes.ApplicationCookie);
                        return;
                    }
                    if (!((UserPermissions)user.AccessLevel).MatchesPermission(RequiredPermission))
                    {
                        throw new HttpException(403, "Insufficient Permissions");
                    }
                }
            }
        }
    }
}

/*
 * Gives portal controllers one lazily created database context per controller instance and
 * disposes it after the result has run, or with the controller when none runs. It also stores
 * the signed-in user's access level in ViewData for views. Controllers deriving from
 * ContextController inherit two filters. The access check runs first, as an authorization filter,
 * and admits only Assistant, Viewer or Admin users.
 * PermissionLevelData then runs as an action filter and reuses the same DBContext, so one context
 * serves both lookups and the action.
 */
using System.Web;
using System.Web.Mvc;
using Shared.Model;
using Newtonsoft.Json.Serialization;
using System.Data.Entity.Infrastructure;
using MinoVex.Models;
using Shared.Models;
using System.Linq;

namespace MinoVex.Helpers
{
    [ContextController.PermissionLevelData]
    [Filters.AccessPrivilegesFilter(UserPermissions.Assistant, UserPermissions.Viewer, UserPermissions.Admin)]
    public class ContextController : Controller
    {
        private MinoVexEntities dbContext;
        /// <summary>
        /// The context is created on first read, so actions that never touch the database open
        /// none.
        /// </summary>
        public MinoVexEntities DBContext
        {
            get
            {
                if (dbContext == null)
                {
                    dbContext = ContextHandler.GetNewContext();
                }
                return dbContext;
            }
        }

        protected override void OnActionExecuting(ActionExecutingContext context)
        {
            base.OnActionExecuting(context);
        }

        /// <summary>
        /// Runs after the view or other result has executed, so lazily loaded entities stay usable
        /// while rendering.
        /// </summary>
        protected override void OnResultExecuted(ResultExecutedContext context)
        {
            if (dbContext != null)
                dbContext.Dispose();
        }

        /// <summary>
        /// Also runs when an action throws and no result executes.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && dbContext != null)
                dbContext.Dispose();
            base.Dispose(disposing);
        }

        [System.AttributeUsage(System.AttributeTargets.Class | System.AttributeTargets.Method)]
        public class PermissionLevelData : System.Web.Mvc.FilterAttribute, IActionFilter
        {
            public void OnActionExecuting(ActionExecutingContext filterContext)
            {
                if (!filterContext.ActionDescriptor.IsDefined(typeof(AllowAnonymousAttribute), true))
                {
                    if (filterContext.HttpContext.User.Identity.IsAuthenticated)
                    {
                        // The claim type is the standard name-identifier URI, whose value is the
                        // user Id matched below.
                        var uid = ((System.Security.Claims.ClaimsIdentity)filterContext.HttpContext.User.Identity).FindFirst(@"http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier").Value;
                        MinoVexEntities context;
                        if (filterContext.Controller is ContextController)
                            context = (filterContext.Controller as ContextController).DBContext;
                        else
                            context = ContextHandler.GetNewContext();
                        Shared.Model.User user = context.Users.SingleOrDefault(t => t.Id == uid);
                        filterContext.Controller.ViewData["Permissions"] = user.AccessLevel;
                    }
                }
            }

            public void OnActionExecuted(ActionExecutedContext filterContext)
            {

            }
        }
    }
}

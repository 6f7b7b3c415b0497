/*
 * Protects Web API actions with a fixed API key list. A request passes only when its Authorization
 * header uses the apiKey scheme with a listed key; otherwise it gets a 401 error response.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;

namespace MinoVex.Filters
{
    public class InProcKeyAuthorize : AuthorizeAttribute
    {
        /// <summary>
        /// Static, so every instance of the attribute checks the same list.
        /// </summary>
        static IList<string> _validApiUsers = new List<string> { "<api-key>" };

        public InProcKeyAuthorize()
        {
        }

        /// <summary>
        /// Replaces the base check entirely, so user and role settings on the attribute are never
        /// consulted.
        /// </summary>
        public override void OnAuthorization(HttpActionContext actionContext)
        {
            if (AuthorizeRequest(actionContext))
            {
                return;
            }
            HandleUnauthorizedRequest(actionContext);
        }

        /// <summary>
        /// The scheme and the key are both compared case-sensitively, so a scheme of "ApiKey" is
        /// rejected.
        /// </summary>
        protected bool AuthorizeRequest(HttpActionContext httpContext)
        {
            // With the following header, the client app is "including its API key" when it accesses 
            // this Api through its http API:
            // Authorization: apiKey <api-key>

            return (httpContext.Request.Headers.Authorization != null && 
                    httpContext.Request.Headers.Authorization.Scheme == "apiKey" &&
                    _validApiUsers.Contains(httpContext.Request.Headers.Authorization.Parameter));
        }

        protected override void HandleUnauthorizedRequest(HttpActionContext actionContext)
        {
            // We end up here if the requesting user does not have an API Key.
            actionContext.Response = actionContext.Request.CreateErrorResponse(HttpStatusCode.Unauthorized, "Unauthorized");
        }
    }
}

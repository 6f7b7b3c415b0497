/*
 * Rejects Web API requests not made over HTTPS with a 403 whose reason phrase says HTTPS is
 * required; setting Response stops the pipeline before the action runs.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;

namespace MinoVex.Filters
{
    public class RequireHttpsAttribute : AuthorizationFilterAttribute
    {
        public override void OnAuthorization(HttpActionContext actionContext)
        {
            if (actionContext.Request.RequestUri.Scheme != Uri.UriSchemeHttps)
            {
                actionContext.Response = new HttpResponseMessage(HttpStatusCode.Forbidden)
                {
                    ReasonPhrase = "HTTPS Required"
                };
            }
            else
            {
                // Secure requests fall through to the base filter's default handling.
                base.OnAuthorization(actionContext);
            }
        }
    }
}

/*
 * Portal sign-in. Login checks the e-mail and password the way the app's API login does, refuses
 * disabled accounts, and signs in with the cookie whose name-identifier claim is the user's Id,
 * which the portal filters read back. TimeoutLogout is where AccessPrivilegesFilter sends pages
 * whose user no longer exists.
 */
using Microsoft.AspNet.Identity;
using MinoVex.Helpers;
using System.Linq;
using System.Security.Claims;
using System.Web;
using System.Web.Mvc;

namespace MinoVex.Controllers
{
    public class AccountController : Controller
    {
        [HttpGet]
        public ActionResult Login(string returnUrl, string type)
        {
            ViewBag.ReturnUrl = returnUrl;
            return View();
        }

        [HttpPost]
        public ActionResult Login(string email, string password, string returnUrl)
        {
            using (var db = ContextHandler.GetNewContext())
            {
                var user = db.Users.Where(w => w.Email == email && w.Password == password).FirstOrDefault();
                if (user == null || !user.isEnabled)
                {
                    ViewBag.ReturnUrl = returnUrl;
                    ViewBag.Error = user == null ? "Wrong e-mail or password." : "This account has been disabled.";
                    return View();
                }

                var identity = new ClaimsIdentity(DefaultAuthenticationTypes.ApplicationCookie);
                identity.AddClaim(new Claim(ClaimTypes.NameIdentifier, user.Id));
                identity.AddClaim(new Claim(ClaimTypes.Name, user.Email));
                HttpContext.GetOwinContext().Authentication.SignIn(identity);
            }

            if (Url.IsLocalUrl(returnUrl))
                return Redirect(returnUrl);
            return RedirectToAction("Index", "Home");
        }

        [HttpPost]
        public ActionResult Logout()
        {
            HttpContext.GetOwinContext().Authentication.SignOut(DefaultAuthenticationTypes.ApplicationCookie);
            return RedirectToAction("Login");
        }

        public ActionResult TimeoutLogout(string returnUrl, string type)
        {
            HttpContext.GetOwinContext().Authentication.SignOut(DefaultAuthenticationTypes.ApplicationCookie);
            return RedirectToAction("Login", new { returnUrl, type });
        }
    }
}

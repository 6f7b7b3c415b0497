/*
 * Portal sign-in. Login checks the e-mail and password the way the app's API login does, refuses
 * disabled accounts, and signs in with the cookie whose name-identifier claim is the user's Id,
 * which the portal filters read back. TimeoutLogout is where AccessPrivilegesFilter sends pages
 * whose user no longer exists.
 */
using Microsoft.AspNet.Identity;
using MinoVex.Helpers;
using MinoVex.Models;
using System;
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

        // The links in the invite mails (Account/Accept?Code=, Account/Decline?Code=). Code is a
        // PendingUserInvited.Id, or a PendingCoachInvited.Id when the mail came from Reinvite;
        // an invite already declined or cancelled, or one to an address with no account, is no
        // longer open for acceptance.
        [HttpGet]
        public ActionResult Accept(string Code)
        {
            using (var db = ContextHandler.GetNewContext())
            {
                var userInvite = db.PendingUserInviteds.FirstOrDefault(w => w.Id == Code && w.UserId != null && w.Status != (int)Shared.Model.FriendRequestStatus.InviteDeclined);
                var coachInvite = db.PendingCoachInviteds.FirstOrDefault(w => w.Id == Code && w.Status != (int)Shared.Model.FriendRequestStatus.InviteDeclined);
                ViewBag.Message = "This invitation does not exist or is no longer open.";
                if (userInvite != null || coachInvite != null)
                {
                    db.CoachAssigns.Add(new Shared.Model.CoachAssign
                    {
                        Id = Guid.NewGuid().ToString(),
                        CoachId = userInvite != null ? userInvite.CoachId : coachInvite.CoachId,
                        UserId = userInvite != null ? userInvite.UserId : coachInvite.UserId,
                        DateCreated = DateTime.UtcNow,
                        DateModified = DateTime.UtcNow
                    });
                    if (userInvite != null)
                        db.PendingUserInviteds.Remove(userInvite);
                    else
                        db.PendingCoachInviteds.Remove(coachInvite);
                    db.SaveChanges();
                    ViewBag.Message = "You have accepted the invitation.";
                }
                return View("Invitation");
            }
        }

        [HttpGet]
        public ActionResult Decline(string Code)
        {
            using (var db = ContextHandler.GetNewContext())
            {
                var userInvite = db.PendingUserInviteds.FirstOrDefault(w => w.Id == Code && w.Status != (int)Shared.Model.FriendRequestStatus.InviteDeclined);
                var coachInvite = db.PendingCoachInviteds.FirstOrDefault(w => w.Id == Code && w.Status != (int)Shared.Model.FriendRequestStatus.InviteDeclined);
                ViewBag.Message = "This invitation does not exist or is no longer open.";
                if (userInvite != null)
                {
                    userInvite.Status = (int)Shared.Model.FriendRequestStatus.InviteDeclined;
                    userInvite.DateModified = DateTime.UtcNow;
                }
                if (coachInvite != null)
                {
                    coachInvite.Status = (int)Shared.Model.FriendRequestStatus.InviteDeclined;
                    coachInvite.DateModified = DateTime.UtcNow;
                }
                if (userInvite != null || coachInvite != null)
                {
                    db.SaveChanges();
                    ViewBag.Message = "You have declined the invitation.";
                }
                return View("Invitation");
            }
        }

        // The page the app's reset mail links to (Account/ResetPassword?Code=PasswordReset.Id).
        [HttpGet]
        public ActionResult ResetPassword(string Code)
        {
            using (var db = ContextHandler.GetNewContext())
            {
                var now = DateTime.UtcNow;
                var reset = db.PasswordResets.FirstOrDefault(w => w.Id == Code && w.ExpiryDate > now);
                ViewBag.Code = Code;
                return View(new ResetPassword { User = reset == null ? null : db.Users.FirstOrDefault(w => w.Id == reset.UserId) });
            }
        }

        [HttpPost]
        public ActionResult ResetPassword(string Code, string password)
        {
            using (var db = ContextHandler.GetNewContext())
            {
                var now = DateTime.UtcNow;
                var reset = db.PasswordResets.FirstOrDefault(w => w.Id == Code && w.ExpiryDate > now);
                var user = reset == null ? null : db.Users.FirstOrDefault(w => w.Id == reset.UserId);
                if (user != null)
                {
                    user.Password = password;
                    db.PasswordResets.Remove(reset);
                    db.SaveChanges();
                }
                ViewBag.Code = Code;
                return View(new ResetPassword { Succeeded = user != null, User = user });
            }
        }
    }
}

/*
 * Serves the signed-in dashboard pages, plus a key-checked endpoint that emails coaches when
 * routine items, reminders and whole routines end. Index builds month-based activity statistics
 * and map points into ViewData. ActivityRowJSON feeds a data table with this month's activities
 * through the shared tableModel helper. RoutineExpiredCheck looks back one day from the current
 * UTC time and picks the items and routines that ended in that window. It passes each one to a
 * Send method, which splits the routine's assigned users into finished and not finished, renders
 * HTML through EmailHelper and mails the coach over SMTP.
 */
using MinoVex.Filters;
using MinoVex.Models;
using Shared.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Configuration;
using System.Web.Mvc;
using Shared.Models;
using MinoVex.Helpers;
using System.Net.Mail;
using System.Net;

namespace MinoVex.Controllers
{
    /// <summary>
    /// Every action needs a signed-in user unless it is marked AllowAnonymous, as
    /// RoutineExpiredCheck is.
    /// </summary>
    [Authorize]
    public class HomeController : ContextController
    {
        /// <summary>
        /// Each controller instance gets its own helper, and only ActivityRowJSON uses it.
        /// </summary>
        DataTableViewHelper tableModel = new DataTableViewHelper();

        [AddUserParameter("user")]
        public ActionResult Index(User user)
        {
            //If current user is coach the move them to the coach index page
            if (((UserPermissions)user.AccessLevel).MatchesPermission(UserPermissions.Coach))
            {
                // Coaches leave before any dashboard query runs.
                return RedirectToAction("CoachIndex", "User");
            }

            // Display the current user's full name on the page:
            ViewData["UserName"] = string.Format("{0} {1}", user.FirstName, user.LastName);

            //Get users created this month
            DateTime now = DateTime.UtcNow;
            // This is midnight on the 1st of the current UTC month; a request on the 17th at 14:00
            // UTC gives the 1st at 00:00.
            DateTime startOfMonth = new DateTime(now.Year, now.Month, 1);
            // The comparison is strict, so a user created exactly at midnight on the 1st is left
            // out, while the activity filter below uses >=.
            ViewData["UsersThisMonth"] = DBContext.Users.Where(w => w.DateCreated > startOfMonth).ToList();

            // All non-deleted activities are loaded into memory sorted by StartTime, and both the
            // monthly list and the per-day graph are derived from this one list.
            List<Activity> allUserActivities = DBContext.Activities.Where(w => w.IsDeleted == false).OrderBy(o => o.StartTime).ToList();
            // The filter uses DateCreated, but the order is by StartTime, so First and Last below
            // give the earliest and latest start among them.
            List<Activity> activitiesUpdatedThisMonth = allUserActivities.Where(w => w.DateCreated >= startOfMonth).OrderBy(o => o.StartTime).ToList();

            ViewData["ActivitiesThisMonth"] = activitiesUpdatedThisMonth;

            // Counts per activity type in ascending order, so the most frequent type comes last; 3
            // runs and 1 swim give swim 1, then run 3.
            var topActivitiesUpdated = activitiesUpdatedThisMonth.GroupBy(n => n.Type).Select(c => new DashboardGraphModel()
            {
                Key = ActivityType.GetActivtyNameByType(c.Key),
                Value = c.Count()
            }).OrderBy(o => o.Value).ToList();

            ViewData["TopActivitiesThisMonth"] = topActivitiesUpdated;

            // Relies on every non-deleted activity having a StartTime. GroupBy keeps
            // first-occurrence order, and the source is sorted, so days come out in ascending date
            // order.
            var activitiesEachDay = allUserActivities.GroupBy(n => n.StartTime.Value.Date).Select(c => new DashboardGraphModel()
            {
                Key = c.Key.ToString("dd MMM yy"),
                Value = c.Count()
            }).ToList();

            ViewData["ActivitiesEachDay"] = activitiesEachDay;

            // Empty strings give the view values even when no activity was created this month.
            ViewData["StartOfMonth"] = "";
            ViewData["EndOfMonth"] = "";
            //Get start and end dates for the month
            if (activitiesUpdatedThisMonth != null && activitiesUpdatedThisMonth.Count() > 0)
            {
                // The earliest and latest StartTime among this month's activities, as the date
                // range shown with them.
                ViewData["StartOfMonth"] = activitiesUpdatedThisMonth.First().StartTime.Value.ToString("dd MMM yy");
                ViewData["EndOfMonth"] = activitiesUpdatedThisMonth.Last().StartTime.Value.ToString("dd MMM yy");
            }

            //Google Map Data
            var activities = DBContext.ActivityLocations.ToList().Select(s => new DashboardMapGraphModel
            {
                Lat = s.Lat,
                Long = s.Long,
                ActivityType = ActivityType.GetActivtyNameByType(s.Type),
                UserId = s.UserId,
                FirstName = s.FirstName,
                LastName = s.LastName,
                Seconds = s.Seconds,
                Title = s.Title
            }).ToList();

            // ToList runs before the projection, so the type-name lookup runs in memory rather
            // than inside the database query.
            ViewData["MapData"] = activities;

            //Date for the start of the month for the map time search
            ViewData["StartOfMonthDate"] = startOfMonth.ToString("yyy-MM-dd");
            return View();
        }

        [AddUserParameter("user")]
        public ActionResult MyProfile(User user)
        {
            // Display the current user's full name on the page:
            ViewData["UserName"] = string.Format("{0} {1}", user.FirstName, user.LastName);


            if (user == null)
            {
                // User has requested a user that doesn't exit:
                return HttpNotFound("A user does not exist with the given id.");
            }

            return View(user);
        }

        [HttpPost]
        public ActionResult ActivityRowJSON(DTParameters dtParams, FormCollection formData)
        {
            //Get activities started this month
            DateTime now = DateTime.UtcNow;
            // Same month start as Index, but this action filters on StartTime rather than
            // DateCreated.
            DateTime startOfMonth = new DateTime(now.Year, now.Month, 1);
            // Plain entities, as lazy-loading proxies make the Json serializer loop through the navigations
            DBContext.Configuration.ProxyCreationEnabled = false;
            // The query is not run here; FetchRows receives it unexecuted together with the table
            // parameters.
            var DBQuery = DBContext.Activities.Where(t => t.StartTime >= startOfMonth);
            return Json(tableModel.FetchRows(dtParams, DBQuery, null));
        }

        [AddUserParameter("user")]
        public ActionResult Activities(User user)
        {
            //If current user is coach then forward them to the correct page
            if (((UserPermissions)user.AccessLevel).MatchesPermission(UserPermissions.Coach))
            {
                // Coaches are sent to the User controller's Index page instead.
                return RedirectToAction("Index", "User");
            }
            // Display the current user's full name on the page:
            ViewData["UserName"] = string.Format("{0} {1}", user.FirstName, user.LastName);
            return View();
        }

        [AllowAnonymous]
        public ActionResult RoutineExpiredCheck(string auth)
        {
            // Only a value equal to the EmailAuthKey app setting gets past this check; anything
            // else gets a 400 response.
            if (auth == WebConfigurationManager.AppSettings["EmailAuthKey"])
            {


                //Get data for email
                DateTime now = DateTime.UtcNow;
                // The window is the 24 hours ending now. Both comparisons are strict, so an
                // EndDate exactly at either boundary is skipped; with one call every 24 hours,
                // every other end time falls in exactly one window.
                DateTime then = now.AddDays(-1);
                // Rest items get no mail, and Reminder items are handled by their own loop below.
                var routineItems = DBContext.RoutineItems.Where(w => w.EndDate < now && w.EndDate > then && w.ActivityType != ActivityType.Rest && w.ActivityType != ActivityType.Reminder).ToList();
                var routineIds = routineItems.Select(s => s.RoutineId).Distinct().ToList();
                // A routine qualifies when every one of its items, of any type, ended before now
                // and at least one of its items in the list above ended in the window. For
                // example, three items, two ended last week and one ended 5 hours ago, qualify; if
                // one ends tomorrow, the routine does not.
                var routines = DBContext.Routines.Where(w => w.RoutineItems.Where(a => a.EndDate < now).Count() == w.RoutineItems.Count() && routineIds.Contains(w.Id)).ToList();

                //Send emails
                foreach (var item in routineItems)
                {
                    // One mail per item, so a coach can get several item mails plus a routine mail
                    // in one run. An exception from sending stops the remaining mails.
                    SendRoutineItemExpiredEmail(item);
                }

                foreach (var item in routines)
                {
                    SendRoutineExpiredEmail(item);
                }

                // Reminders use the same window but are matched by time in their own mail method.
                foreach (var item in DBContext.RoutineItems.Where(w => w.EndDate < now && w.EndDate > then && w.ActivityType == ActivityType.Reminder).ToList())
                {
                    SendReminderExpiredEmail(item);
                }

                //Return success
                return Json(new { s = true, m = "" });


            }
            else
            {
                // The failure is still returned as JSON, with s set to false.
                Response.StatusCode = 400;
                return Json(new { s = false, m = "Invalid Authentication Key" });
            }

        }


        /// <summary>
        /// NonAction keeps MVC from routing requests to this public method.
        /// </summary>
        [NonAction]
        public void SendRoutineItemExpiredEmail(RoutineItem routineItem)
        {
            //Get coach of routine and from name
            User coach = DBContext.Users.FirstOrDefault(w => w.Id == routineItem.Routine.CoachId);

            //Get users of routine
            var userIds = routineItem.Routine.RoutineAssigns.Select(s => s.UserId).ToList();
            var users = DBContext.Users.Where(w => userIds.Contains(w.Id)).ToList();

            //Organise users
            var finishedUsers = users.Where(w => w.Activities.Any(a => a.RoutineItemId == routineItem.Id)).ToList();
            // Users are split by whether any of their activities carries this item's Id; together
            // the two lists hold each assigned user once.
            var notFinishedUsers = users.Where(w => !w.Activities.Any(a => a.RoutineItemId == routineItem.Id)).ToList();

            // The link is plain concatenation, so BaseLinkUrl must end with a slash.
            string link = WebConfigurationManager.AppSettings["BaseLinkUrl"] + "Routine/Activities/" + routineItem.Routine.Id;

            //configure email
            MailMessage mail = new MailMessage();
            mail.To.Add(new MailAddress(coach.Email, ""));
            mail.From = new MailAddress("support@fitnessportal.example", "MinoVex");
            mail.Subject = "Activity " + routineItem.Instruction + " has finished";

            ////create email template
            String view = EmailHelper.CreateRoutineItemEndedEmail(finishedUsers, notFinishedUsers, coach, routineItem, link);
            // The HTML goes only into an alternate view; Body is left unset.
            mail.AlternateViews.Add(AlternateView.CreateAlternateViewFromString(view, null, "text/html"));

            //send email
            SmtpClient smtpClient = new SmtpClient(System.Configuration.ConfigurationManager.AppSettings["SmtpHost"], Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["SmtpPort"]));
            NetworkCredential credentials = new NetworkCredential("SMTP_USERNAME", "SMTP_PASSWORD");
            smtpClient.Credentials = credentials;
            // Both objects are disposed after the synchronous Send, and any SMTP exception passes
            // up to RoutineExpiredCheck.
            using (mail) using (smtpClient) smtpClient.Send(mail);
        }

        [NonAction]
        public void SendReminderExpiredEmail(RoutineItem routineItem)
        {
            //Get coach of routine and from name
            User coach = DBContext.Users.FirstOrDefault(w => w.Id == routineItem.Routine.CoachId);

            //Get users of routine
            var userIds = routineItem.Routine.RoutineAssigns.Select(s => s.UserId).ToList();
            var users = DBContext.Users.Where(w => userIds.Contains(w.Id)).ToList();

            //Organise users
            var finishedUsers = users.Where(w => w.Activities.Any(a => a.StartTime > routineItem.StartDate && a.EndTime < routineItem.EndDate)).ToList();
            // Reminders have no RoutineItemId link, so a user counts as finished if any activity
            // starts strictly after StartDate and ends strictly before EndDate; an activity that
            // starts exactly at StartDate does not count.
            var notFinishedUsers = users.Where(w => !w.Activities.Any(a => a.StartTime > routineItem.StartDate && a.EndTime < routineItem.EndDate)).ToList();

            string link = WebConfigurationManager.AppSettings["BaseLinkUrl"] + "Routine/Activities/" + routineItem.Routine.Id;

            //configure email
            MailMessage mail = new MailMessage();
            mail.To.Add(new MailAddress(coach.Email, ""));
            mail.From = new MailAddress("support@fitnessportal.example", "MinoVex");
            mail.Subject = "An exercise reminder has finished";

            ////create email template
            String view = EmailHelper.CreateReminderEndedEmail(finishedUsers, notFinishedUsers, coach, routineItem, link);
            mail.AlternateViews.Add(AlternateView.CreateAlternateViewFromString(view, null, "text/html"));

            //send email
            SmtpClient smtpClient = new SmtpClient(System.Configuration.ConfigurationManager.AppSettings["SmtpHost"], Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["SmtpPort"]));
            NetworkCredential credentials = new NetworkCredential("SMTP_USERNAME", "SMTP_PASSWORD");
            smtpClient.Credentials = credentials;
            using (mail) using (smtpClient) smtpClient.Send(mail);
        }


        [NonAction]
        public void SendRoutineExpiredEmail(Routine routine)
        {
            //Get coach of routine and from name
            User coach = DBContext.Users.FirstOrDefault(w => w.Id == routine.CoachId);

            //Check if users have completed the routine
            var routineItemIds = routine.RoutineItems.Where(w => w.ActivityType != ActivityType.Rest).Select(s => s.Id).ToList();

            //Get users of routine
            var userIds = routine.RoutineAssigns.Select(s => s.UserId).ToList();
            var users = DBContext.Users.Where(w => userIds.Contains(w.Id)).ToList();

            //Organise users
            var finishedUsers = users.Where(w => w.Activities.Where(a => routineItemIds.Contains(a.RoutineItemId)).Select(s => s.RoutineItemId).Distinct().Count() == routineItemIds.Count()).ToList();
            // A user has finished when the distinct non-Rest item ids among their activities match
            // the routine's non-Rest item count. With items A, B and Rest, a user needs both A and
            // B, and doing A twice counts once. A routine with only Rest items gives 0 equals 0,
            // so every assigned user counts as finished.
            var finishedUsersIds = finishedUsers.Select(s => s.Id).ToList();
            // Not finished is the complement by Id, so each assigned user is in exactly one list.
            var notFinishedUsers = users.Where(w => !finishedUsersIds.Contains(w.Id)).ToList();

            string link = WebConfigurationManager.AppSettings["BaseLinkUrl"] + "Routine/Activities/" + routine.Id;

            //configure email
            MailMessage mail = new MailMessage();
            mail.To.Add(new MailAddress(coach.Email, ""));
            mail.From = new MailAddress("support@fitnessportal.example", "MinoVex");
            // The subject names the routine, while the link points to its activities page.
            mail.Subject = "Routine " + routine.Name + " has ended";

            ////create email template
            String view = EmailHelper.CreateRoutineEndedEmail(finishedUsers, notFinishedUsers, coach, routine, link);
            mail.AlternateViews.Add(AlternateView.CreateAlternateViewFromString(view, null, "text/html"));

            //send email
            SmtpClient smtpClient = new SmtpClient(System.Configuration.ConfigurationManager.AppSettings["SmtpHost"], Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["SmtpPort"]));
            NetworkCredential credentials = new NetworkCredential("SMTP_USERNAME", "SMTP_PASSWORD");
            smtpClient.Credentials = credentials;
            using (mail) using (smtpClient) smtpClient.Send(mail);

        }

    }
}

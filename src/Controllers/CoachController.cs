/*
 * Serves the admin-side coach pages and the JSON calls behind them: listing coach accounts,
 * showing one coach with the users assigned to them, editing a coach's profile, unassigning users,
 * enabling or disabling a coach, and emailing a coach. The list endpoints build deferred queries
 * and pass them, with the table request parameters, to a per-controller DataTableViewHelper. Each
 * list endpoint first resets that helper's filters. The Gender and Activity Type filter options
 * come from two static lookup dictionaries built once per process.
 */
using MinoVex.Helpers;
using Shared.Model;
using Shared.Models;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data.Entity;
using System.Linq;
using System.Web.Mvc;
using Truncon.Collections;
using System.Web.WebPages;
using MinoVex.Filters;
using System.Linq.Expressions;
using System.Dynamic;
using System.Net.Mail;
using System.Net;
using MinoVex.Models;

namespace MinoVex.Controllers
{
    public class CoachController : ContextController
    {
        /// <summary>
        /// Context owned by this controller instance and released in Dispose; Disable, Enable and
        /// SendEmail read and save through the inherited DBContext instead.
        /// </summary>
        private MinoVexEntities dbContext = new MinoVexEntities();
        /// <summary>
        /// Keys are the activity Type number as text, so they match the Type.ToString() values used
        /// by SetupActivityTableFilters; the ordered dictionary keeps the options in insertion
        /// order.
        /// </summary>
        private static OrderedDictionary<string, string> activityTypes;
        private static OrderedDictionary<string, string> genders;
        /// <summary>
        /// Holds the filter set for the current request, so one of the Setup*TableFilters methods
        /// must run before GetFilterHTML or FetchRows.
        /// </summary>
        private DataTableViewHelper tableModel = new DataTableViewHelper();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                dbContext.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Runs once per process, so every controller instance shares these option lists.
        /// </summary>
        static CoachController()
        {
            activityTypes = new OrderedDictionary<string, string>();
            genders = new OrderedDictionary<string, string>();

            activityTypes.Add("0", "Run");
            activityTypes.Add("1", "Cycling");
            activityTypes.Add("2", "Walk");
            activityTypes.Add("3", "Cross Fit");
            activityTypes.Add("4", "Gym");
            activityTypes.Add("5", "Running Heart Fitness Test");
            activityTypes.Add("6", "Heart and Mind (HRV)");

            genders.Add("Male", "Male");
            genders.Add("Female", "Female");
        }

        [AddUserParameter("user")]
        public ActionResult Index(User user)
        {
            // A caller whose access level matches Coach is sent to the user index instead of this
            // page.
            if (((UserPermissions)user.AccessLevel).MatchesPermission(UserPermissions.Coach))
                return RedirectToAction("Index", "User");

            ViewData["UserName"] = String.Format("{0} {1}", user.FirstName, user.LastName);
            SetupUserTableFilters();
            ViewBag.FilterHTML = tableModel.GetFilterHTML();

            return View();

        }

        [AddUserParameter("user")]
        public ActionResult Details(string id, DateTime? startDate, DateTime? endDate, User user)
        {
            if (((UserPermissions)user.AccessLevel).MatchesPermission(UserPermissions.Coach))
                return RedirectToAction("Index", "User");

            ViewData["UserName"] = String.Format("{0} {1}", user.FirstName, user.LastName);

            User coach = dbContext.Users.FirstOrDefault(t => t.Id == id);
            ViewBag.StartDate = startDate;
            ViewBag.EndDate = endDate;
            // The filters are set up and rendered before the id is checked, so they are built even
            // when the request ends in a 404.
            SetupActivityTableFilters();
            ViewBag.FilterHTML = tableModel.GetFilterHTML();

            if (coach == null)
            {
                return HttpNotFound("A user does not exist with the given id.");
            }

            return View(coach);
        }

        [HttpPost]
        public ActionResult RowJSON(MinoVex.Models.DTParameters dtParams, FormCollection formData)
        {
            SetupUserTableFilters();

            // Group-joins each coach account with its CoachAssigns rows, so AttachedUsers is the
            // number of assignment rows, and a coach with none gets 0 instead of being dropped.
            // The query stays unexecuted until FetchRows runs it.
            var results = (from user in dbContext.Users.Where(w => w.AccessLevel == (int)UserPermissions.Coach)
                           join coachAssigns in dbContext.CoachAssigns on user.Id equals coachAssigns.CoachId
                               into coaches
                           select new AdminViewCoach
                           {
                               Id = user.Id,
                               FirstName = user.FirstName,
                               LastName = user.LastName,
                               Email = user.Email,
                               AttachedUsers = coaches.Count(),
                               IsEnabled = user.isEnabled
                           });

            return Json(tableModel.FetchRows(dtParams, results));
        }

        [HttpPost]
        public ActionResult CoachAssignRowJSON(MinoVex.Models.DTParameters dtParams, FormCollection formData)
        {
            // The coach id comes from the table's posted context data, not from a route value.
            var coachId = formData["ContextData[UserId]"];
            SetupActivityTableFilters();

            // Materialised to a list first so the Contains below becomes an IN test against these
            // user ids.
            List<string> allcoachAssigns = dbContext.CoachAssigns.Where(w=>w.CoachId==coachId).Select(s=>s.UserId).ToList();

            // Only activities not marked deleted feed LastActivityDate. RoutinesAssigned counts
            // only routines whose CoachId is this coach, so a user assigned two of this coach's
            // routines and one of another coach's shows 2.
            var results = (from user in dbContext.Users.Where(w => allcoachAssigns.Contains(w.Id))
                           join activites in dbContext.Activities.Where(w => !w.IsDeleted) on user.Id equals activites.UserId
                           into activities
                           select new AdminViewUser
                           {
                               Id = user.Id,
                               FirstName = user.FirstName,
                               LastName = user.LastName,
                               Email = user.Email,                               
                               RoutinesAssigned = user.RoutineAssigns.Count(t=>t.Routine.CoachId==coachId),
                               Gender = user.Gender,
                               DOB = user.DOB,
                               LastActivityDate = activities.Max(t=>t.StartTime),
                               CoachId = coachId,
                           });

            return Json(tableModel.FetchRows(dtParams, results));
        }

        private void SetupUserTableFilters()
        {
            // Cleared first because the helper is per instance and Index/RowJSON and
            // Details/CoachAssignRowJSON each need their own single filter.
            tableModel.ClearFilters();
            // Each filter record maps a row id to the value matched against the option keys, here
            // the user's Gender.
            tableModel.AddFilter("Gender",
                dbContext.Users.Select(t => new FilterRecord()
                {
                    TableID = t.Id,
                    FilterID = t.Gender
                }).AsQueryable(), genders);
        }
        private void SetupActivityTableFilters()
        {
            tableModel.ClearFilters();
            tableModel.AddFilter("Activity Type",
                dbContext.Activities.Select(t => new FilterRecord()
                {
                    TableID = t.Id,
                    FilterID = t.Type.ToString()
                }).AsQueryable(), activityTypes);
        }

        public ActionResult UpdateCoachDetails(CoachUpdateModel coachDetails)
        {
            List<string> updateErrors = new List<string>();
            // Errors are collected instead of returned at the first failure, so the client gets
            // every missing field at once.
            if(coachDetails != null && !string.IsNullOrWhiteSpace(coachDetails.Id))
            { 
                User coach = dbContext.Users.FirstOrDefault(t => t.Id == coachDetails.Id);
                if (coach != null)
                {
                    // Title and Description are set even when empty and are never a cause of
                    // failure.
                    coach.Title = coachDetails.Title;
                    coach.Description = coachDetails.Description;
                  
                    if (!String.IsNullOrWhiteSpace(coachDetails.FirstName))
                        coach.FirstName = coachDetails.FirstName;
                    else
                        updateErrors.Add("No first name was provided.");

                    if (!String.IsNullOrWhiteSpace(coachDetails.LastName))
                        coach.LastName = coachDetails.LastName;
                    else
                        updateErrors.Add("No last name was provided.");


                    if (Validation.IsValidEmail(coachDetails.Email))
                        coach.Email = coachDetails.Email;
                    else
                        updateErrors.Add("No email was provided.");

                    // SaveChanges runs only when no error was recorded, so a blank last name
                    // discards the valid first name and email changes in this call.
                    if(updateErrors.Count == 0)
                    {
                        dbContext.SaveChanges();
                        return Json(new { success = true });
                    }
                }
                else
                    updateErrors.Add("No coach with the given ID was found. (Was the coach deleted?)");
            }
            else
                updateErrors.Add("No coach ID was received. Try refreshing the page.");

            return Json(new { success = false, errors = updateErrors});
        }

        /// <summary>
        /// Returns the number of users that failed to be unassigned from the coach
        ///  and a dictionary of username, whether that user was unassigned
        /// </summary>
        public ActionResult UnassignUsers(string[] ids, string coachId)
        {
            // Keyed by the user's full name when an assignment is found, otherwise by the raw id.
            // Two users with the same full name share one entry.
            Dictionary<string, bool> results = new Dictionary<string, bool>();

            if (ids != null && ids.Length > 0) { 
                foreach (var id in ids)
                {
                    var coachassign = dbContext.CoachAssigns.Where(t => t.UserId == id && t.CoachId == coachId);

                    if (coachassign != null && coachassign.Any())
                    {
                        // The stored value is true here because the branch is reached only when
                        // matching rows exist.
                        results[coachassign.First().User.FirstName + " " +
                                        coachassign.First().User.LastName] =
                                        coachassign != null;

                        dbContext.CoachAssigns.RemoveRange(coachassign);
                    }
                    else
                        results[id ?? string.Empty] = false;
                }

                // All removals are saved together after the loop, and only when ids were sent.
                dbContext.SaveChanges();
            }

            // The failure count is the number of entries marked false, which covers ids with no
            // assignment to this coach.
            var numFailures = results.Where(t => !t.Value).Count();
            return Json(new { failedUsers = numFailures, users = results });
        }

        /// <summary>
        /// Disables coach by ID
        /// </summary>
        /// <param name="id">coach ID</param>
        /// <returns>JSON</returns>
        public ActionResult Disable(string id)
        {
            Dictionary<string, bool> results = new Dictionary<string, bool>();
            try
            {
                var user = DBContext.Users.FirstOrDefault(t => t.Id == id);
                if (user != null) { 
                    user.isEnabled = false;
                }
                // Keyed by "First - Last" when the user exists, otherwise by the id. The value is
                // true only when the user was found and is now disabled.
                results.Add(user != null ? user.FirstName + " - " + user.LastName : id ?? string.Empty,
                                       user != null && !(user.isEnabled));
                
            }
            catch (Exception)
            {
                throw;
            }
            // Saved even when no user matched; in that case nothing has changed.
            DBContext.SaveChanges();
            var numFailures = results.Where(t => !t.Value).Count();
            return Json(new { failedUsers = numFailures, users = results });
        }

        /// <summary>
        ///  Enables coach by ID
        /// </summary>
        /// <param name="id">coach ID</param>
        /// <returns>JSON</returns>
        public ActionResult Enable(string id)
        {
            Dictionary<string, bool> results = new Dictionary<string, bool>();
            try
            {
                var user = DBContext.Users.FirstOrDefault(t => t.Id == id);
                if (user != null)
                {
                    user.isEnabled = true;
                }
                // Same shape as Disable: the value is true only when the user was found and is now
                // enabled.
                results.Add(user != null ? user.FirstName + " - " + user.LastName : id ?? string.Empty,
                                       user != null && user.isEnabled);
                
            }
            catch (Exception)
            {
                throw;
            }
            DBContext.SaveChanges();
            var numFailures = results.Where(t => !t.Value).Count();
            return Json(new { failedUsers = numFailures, users = results });
        }

        /// <summary>
        /// Row shape for the coach list; TableBase supplies Id.
        /// </summary>
        private class AdminViewCoach : TableBase
        {
            public string FirstName { get; set; }
            public string LastName { get; set; }
            public string Email { get; set; }
            public int AttachedUsers { get; set; }
            public bool IsEnabled { get; internal set; }
        }

        /// <summary>
        /// Row shape for a coach's assigned users. LastActivityDate is nullable because the Max
        /// runs over a possibly empty group.
        /// </summary>
        private class AdminViewUser : TableBase
        {
            public string FirstName { get; set; }
            public string LastName { get; set; }
            public string Email { get; set; }
            public int RoutinesAssigned { get; set; }
            public string Gender { get; set; }
            public DateTime DOB { get; set; }
            public DateTime? LastActivityDate { get; set; }
            public string CoachId { get; set; }
        }

        [HttpPost]
        [ValidateInput(false)]
        public ActionResult SendEmail(EmailInfo emailInfo)
        {
            try
            {
                // If no user matches, reading user.Email throws, and the catch below turns that
                // into success = false.
                User user = DBContext.Users.FirstOrDefault(w => w.Id == emailInfo.coachid);
                MailMessage mail = new MailMessage();
                mail.To.Add(new MailAddress(user.Email, ""));
                mail.From = new MailAddress("support@fitness-portal.example", "MinoVex");
                mail.Subject = emailInfo.subject;
                string Body = EmailHelper.CreateAdminEmail(emailInfo.message);
                // The body is sent only as an HTML alternate view.
                mail.AlternateViews.Add(AlternateView.CreateAlternateViewFromString(Body, null, "text/html"));
                // Host and port are read from the SmtpHost and SmtpPort app settings on every
                // call.
                SmtpClient smtp = new SmtpClient(System.Configuration.ConfigurationManager.AppSettings["SmtpHost"], Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["SmtpPort"]));
                NetworkCredential credentials = new NetworkCredential("SMTP_USERNAME", "SMTP_PASSWORD");
                smtp.Credentials = credentials;
                // Both the message and the client are disposed after the send, whether it succeeds
                // or throws.
                using (mail) using (smtp) smtp.Send(mail);
                return Json(new { success = true });
             }
            catch (Exception)
            {
                return Json(new { success = false });
            }
        }
        /// <summary>
        /// Posted model for SendEmail; coachid picks the recipient, and message is the HTML body
        /// text passed to EmailHelper.CreateAdminEmail.
        /// </summary>
        public class EmailInfo : TableBase
        {
            public string coachid { get; set; }
            [AllowHtml]
            public string message { get; set; }
            public string subject { get; set; }
        }

    }
}

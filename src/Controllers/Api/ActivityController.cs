/*
 * Stores activities posted by the client and, when an activity falls within a routine item
 * assigned to its user, emails the routine's coach once per activity. Post and Put both unwrap a
 * JSON body whose "data" property holds the payload, map it onto Activity entities, and pass each
 * one through HandleRoutine before saving. HandleRoutine records an EmailSent row after each mail,
 * and that row is what stops a later Put of the same activity from mailing again. All methods
 * share the one context created per controller instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using Shared.Model;
using MinoVex.Models;
using System.Data.Entity;
using MinoVex.Filters;
using System.Net.Mail;
using MinoVex.Helpers;
using System.Web.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MinoVex.Controllers.Api {
    [RoutePrefix("api/Activity")]
    [InProcKeyAuthorize]
    [RequireHttps]
    public class ActivityController : ApiController {
        /// <summary>
        /// Every change tracked on this context is committed by whichever SaveChanges runs next,
        /// including the one inside HandleRoutine; Dispose below releases it with the controller.
        /// </summary>
        private MinoVexEntities dbContext = new MinoVexEntities();

        protected override void Dispose(bool disposing) {
            if (disposing)
                dbContext.Dispose();
            base.Dispose(disposing);
        }

        [HttpPost]
        [Route("")]
        public async Task<HttpResponseMessage> Post() {
            // The body must be an object with a "data" property holding an array; it is turned
            // back into JSON text and deserialized into typed items, and a missing property makes
            // the ToString call throw.
            dynamic data = await Request.Content.ReadAsAsync<JObject>();
            string json = data.data.ToString();
            var items = JsonConvert.DeserializeObject<List<APIActivity>>(json);
            foreach (var item in items) {
                // Blank or whitespace start and end times become null, and other text goes through
                // DateTime.Parse, which throws on bad input and aborts the rest of the request;
                // both audit dates are set to UTC now.
                var activity = new Activity {
                    Id = item.Id,
                    Type = item.Type,
                    StartTime = !string.IsNullOrWhiteSpace(item.StartTime) ? DateTime.Parse(item.StartTime) : (DateTime?)null,
                    EndTime = !string.IsNullOrWhiteSpace(item.EndTime) ? DateTime.Parse(item.EndTime) : (DateTime?)null,
                    Title = item.Title,
                    Indoor = item.Indoor,
                    UserId = item.UserId,
                    Seconds = item.Seconds,
                    GhostId = item.GhostId,
                    RoutineItemId = item.RoutineItemId,
                    DateCreated = DateTime.UtcNow,
                    DateModified = DateTime.UtcNow,
                };
                dbContext.Activities.Add(activity);
                // HandleRoutine runs before the batch SaveChanges, and when it sends a mail it
                // calls SaveChanges itself, which also commits every activity added so far in this
                // loop.
                HandleRoutine(activity);
            }
            dbContext.SaveChanges();

            return Request.CreateResponse(HttpStatusCode.OK, "");
        }

        /// <summary>
        /// Mails the coach only when the RoutineItemId resolves to an item, the item's routine is
        /// assigned to the activity's user, no EmailSent exists for this activity id, and the
        /// activity's start and end lie inside the item's dates.
        /// </summary>
        public void HandleRoutine(Activity details) {
            if (!string.IsNullOrWhiteSpace(details.RoutineItemId)) {
                var ri = dbContext.RoutineItems.FirstOrDefault(w => w.Id == details.RoutineItemId);
                if (ri != null) {
                    var routine = ri.Routine;
                    if (routine != null && routine.RoutineAssigns.Any(w => w.UserId == details.UserId)) {
                        // This EmailSent lookup is the only guard against repeat mails, so the row
                        // added below must stay paired with the send.
                        if (!dbContext.EmailSents.Any(a => a.ActivityId == details.Id)) {
                            // A null StartTime or EndTime makes the lifted comparison false, so
                            // activities missing either time never trigger a mail; both ends of
                            // the range are inclusive.
                            if (ri.StartDate <= details.StartTime && ri.EndDate >= details.EndTime) {
                                var user = dbContext.Users.FirstOrDefault(w => w.Id == details.UserId);
                                var coach = dbContext.Users.FirstOrDefault(w => w.Id == routine.CoachId);
                                var baseLink = WebConfigurationManager.AppSettings["BaseLinkUrl"];
                                // The setting is joined directly to "User/Activity/{id}" with no
                                // separator added, so it must end in a slash.
                                var userLink = $"{baseLink}User/Activity/{details.Id}";
                                MailMessage mail = new MailMessage();
                                mail.To.Add(new MailAddress(coach.Email, ""));
                                mail.From = new MailAddress("support@mailer.example", "MinoVex");
                                mail.Subject = $"{user.FirstName} {user.LastName} has completed an activity";
                                var body = EmailHelper.CreateRoutineCompleteEmail(user, coach, details, routine, ri, userLink);
                                // The body is attached only as an HTML alternate view; no
                                // plain-text body is set.
                                mail.AlternateViews.Add(AlternateView.CreateAlternateViewFromString(body, null, "text/html"));

                                // Host and port come from app settings, and Convert.ToInt32 throws
                                // if the port setting is not numeric text.
                                SmtpClient smtp = new SmtpClient(System.Configuration.ConfigurationManager.AppSettings["SmtpHost"], Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["SmtpPort"]));
                                System.Net.NetworkCredential credentials = new System.Net.NetworkCredential("SMTP_USERNAME", "SMTP_PASSWORD");
                                smtp.Credentials = credentials;
                                // Both objects are disposed after sending; if Send throws, no
                                // EmailSent row is added, so a later Put for the same activity
                                // tries the mail again.
                                using (mail) using (smtp) smtp.Send(mail);

                                dbContext.EmailSents.Add(new EmailSent {
                                    ActivityId = details.Id
                                });
                                // Commits the EmailSent row together with any other pending change
                                // on the shared context.
                                dbContext.SaveChanges();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Updates an existing activity by Id with the same field mapping as Post, leaving
        /// DateCreated and DateModified untouched, then reruns HandleRoutine; an unknown Id is
        /// ignored and still gets 200 OK.
        /// </summary>
        [HttpPut]
        [Route("")]
        public async Task<HttpResponseMessage> Put() {
            dynamic data = await Request.Content.ReadAsAsync<JObject>();
            string json = data.data.ToString();
            var item = JsonConvert.DeserializeObject<APIActivity>(json);

            var details = dbContext.Activities.FirstOrDefault(w => w.Id == item.Id);
            if (details != null) {
                details.Type = item.Type;
                details.StartTime = !string.IsNullOrWhiteSpace(item.StartTime) ? DateTime.Parse(item.StartTime) : (DateTime?)null;
                details.EndTime = !string.IsNullOrWhiteSpace(item.EndTime) ? DateTime.Parse(item.EndTime) : (DateTime?)null;
                details.Title = item.Title;
                details.Indoor = item.Indoor;
                details.UserId = item.UserId;
                details.Seconds = item.Seconds;
                details.GhostId = item.GhostId;
                details.RoutineItemId = item.RoutineItemId;
                HandleRoutine(details);
                dbContext.SaveChanges();
            }
            return Request.CreateResponse(HttpStatusCode.OK, "");
        }
    }
}

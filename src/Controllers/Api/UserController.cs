/*
 * Web API controller that registers users, issues login tokens, sends password-reset emails and
 * overwrites user profiles, all through one entity context held for the life of the controller
 * instance. Each action reads its JSON body with a JsonMediaTypeFormatter, looks a user up by
 * email or by id, and answers with either a bare status code or an object carrying a token.
 * ForgotPassword first checks that the email belongs to a user; SetupResetEmail then replaces that
 * user's reset rows, commits them and builds the HTML message that ForgotPassword sends over SMTP.
 * Post and Put write straight to the Users set; only Post refuses an email that is already stored.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Mail;
using System.Web;
using System.Web.Http;
using MinoVex.Filters;
using MinoVex.Models;
using System.Net.Http.Formatting;
using System.Threading.Tasks;
using Shared.Model;
using System.Web.Configuration;
using Newtonsoft.Json.Linq;

namespace MinoVex.Controllers.Api
{
    /// <summary>
    /// These filters wrap every action below. With the prefix, the routes are POST api/User, POST
    /// api/User/Login, POST api/User/ForgotPassword and PUT api/User.
    /// </summary>
    [InProcKeyAuthorize]
    [RoutePrefix("api/User")]
    [RequireHttps]
    public class UserController : ApiController
    {
        /// <summary>
        /// One context per controller instance, shared by all actions and by SetupResetEmail. Every
        /// change made during a request therefore goes out through this context's SaveChanges
        /// calls, and the context is released in Dispose.
        /// </summary>
        private MinoVexEntities dbContext = new MinoVexEntities();

        /// <summary>
        /// The context is disposed only when disposing is true, that is on explicit disposal and
        /// not from a finalizer path. The base class then does its own cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
                dbContext.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Replaces the user's reset codes with a fresh one and returns the HTML body of the reset
        /// message. Precondition: a user with this email exists, because User.Id is read with no
        /// null check; ForgotPassword confirms this before calling. The new row is committed before
        /// the body is built, so the code is already stored even if sending the mail later fails.
        /// </summary>
        public string SetupResetEmail(string Email)
        {
            var User = dbContext.Users.FirstOrDefault(f => f.Email == Email);
            // The code placed in the link is this row's GUID id. The expiry is one day from now in
            // UTC, which matches the 24 hours stated in the email text.
            var PR = new PasswordReset()
            {
                Id = Guid.NewGuid().ToString(),
                UserId = User.Id,
                ExpiryDate = DateTime.UtcNow.AddDays(1)
            };

            // Every earlier reset row for this user is removed before the new one is added. After
            // the commit, the newest code is the only one stored for the user.
            dbContext.PasswordResets.RemoveRange(dbContext.PasswordResets.Where(w => w.UserId == User.Id));
            dbContext.PasswordResets.Add(PR);
            // The removals and the insertion are committed together in one SaveChanges call.
            dbContext.SaveChanges();

            // Get a new url for the reset
            var Url =
                WebConfigurationManager.AppSettings["BaseLinkUrl"]
                + "Account/ResetPassword?Code="
                + PR.Id;

            string Body = @"<html xmlns='http://www.w3.org/1999/xhtml' xmlns='http://www.w3.org/1999/xhtml'>
                              <head>
                                <meta name='viewport' content='width=device-width, initial-scale=1.0' />
                                <meta http-equiv='Content-Type' content='text/html; charset=UTF-8' />
                                <title>Set up a new password for MinoVex</title>
                                <!-- 
                                The style block is collapsed on page load to save you some scrolling.
                                Postmark automatically inlines all CSS properties for maximum email client 
                                compatibility. You can just update styles here, and Postmark does the rest.
                                -->
                                </head>
                              <body style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;width: 100% !important;height: 100%;margin: 0;line-height: 1.4;background-color: #F2F4F6;color: #74787E;-webkit-text-size-adjust: none'>
                                <span class='preheader' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;display: none !important'>Use this link to reset your password. The link is only valid for 24 hours.</span>
                                <table class='email-wrapper' width='100%' cellpadding='0' cellspacing='0' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;width: 100%;margin: 0;padding: 0;-premailer-width: 100%;-premailer-cellpadding: 0;-premailer-cellspacing: 0;background-color: #F2F4F6'>
                                  <tr style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box'>
                                    <td align='center' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box'>
                                      <table class='email-content' width='100%' cellpadding='0' cellspacing='0' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;width: 100%;margin: 0;padding: 0;-premailer-width: 100%;-premailer-cellpadding: 0;-premailer-cellspacing: 0'>
                                        <tr style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box'>
                                          <td class='email-masthead' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;padding: 25px 0;text-align: center'>
                                            <a href='https://minovex.example/' class='email-masthead_name' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;color: #bbbfc3;font-size: 16px;font-weight: bold;text-decoration: none;text-shadow: 0 1px 0 white'>
                                              <img src='https://minovex.example/assets/MinoVex%20-%20400.png' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;border: none' />
                                            </a>
                                          </td>
                                        </tr>
                                        <!-- Email Body -->
                                        <tr style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box'>
                                          <td class='email-body' width='100%' cellpadding='0' cellspacing='0' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;width: 100%;margin: 0;padding: 0;-premailer-width: 100%;-premailer-cellpadding: 0;-premailer-cellspacing: 0;border-top: 1px solid #EDEFF2;border-bottom: 1px solid #EDEFF2;background-color: #FFF'>
                                            <table class='email-body_inner' align='center' width='570' cellpadding='0' cellspacing='0' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;width: 570px;margin: 0 auto;padding: 0;-premailer-width: 570px;-premailer-cellpadding: 0;-premailer-cellspacing: 0;background-color: #FFF'>
                                              <!-- Body content -->
                                              <tr style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box'>
                                                <td class='content-cell' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;padding: 35px'>
                                                  <h1 style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;margin-top: 0;color: #2F3133;font-size: 19px;font-weight: bold;text-align: left'>Hi " + User.FirstName + " " + User.LastName + @",</h1>
                                                  <p style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;line-height: 1.5em;text-align: left;margin-top: 0;color: #74787E;font-size: 16px'>You recently requested to reset your password for your MinoVex account. Use the button below to reset it. <strong style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box'>This password reset is only valid for the next 24 hours.</strong></p>
                                                  <!-- Action -->
                                                  <table class='body-action' align='center' width='100%' cellpadding='0' cellspacing='0' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;width: 100%;margin: 30px auto;padding: 0;-premailer-width: 100%;-premailer-cellpadding: 0;-premailer-cellspacing: 0;text-align: center'>
                                                    <tr style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box'>
                                                      <td align='center' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box'>
                                                        <!-- Border based button
                                                   https://litmus.com/blog/a-guide-to-bulletproof-buttons-in-email-design -->
                                                        <table width='100%' border='0' cellspacing='0' cellpadding='0' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box'>
                                                          <tr style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box'>
                                                            <td align='center' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box'>
                                                              <table border='0' cellspacing='0' cellpadding='0' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box'>
                                                                <tr style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box'>
                                                                  <td style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box'>
                                                                    <a href='" + Url + @"' class='button button--green' target='_blank' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;color: #FFF;background-color: #00adef;border-top: 10px solid #00adef;border-right: 18px solid #00adef;border-bottom: 10px solid #00adef;border-left: 18px solid #00adef;display: inline-block;text-decoration: none;border-radius: 3px;box-shadow: 0 2px 3px rgba(0, 0, 0, 0.16);-webkit-text-size-adjust: none'>Reset your password</a>
                                                                  </td>
                                                                </tr>
                                                              </table>
                                                            </td>
                                                          </tr>
                                                        </table>
                                                      </td>
                                                    </tr>
                                                  </table>
                                                  <p style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;line-height: 1.5em;text-align: left;margin-top: 0;color: #74787E;font-size: 16px'>If you did not request a password reset, please ignore this email.</p>
                                                  <p style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;line-height: 1.5em;text-align: left;margin-top: 0;color: #74787E;font-size: 16px'>Thanks,
                                                    <br style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box' />The MinoVex Team</p>
                                                  <!-- Sub copy -->
                                                  <table class='body-sub' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;margin-top: 25px;padding-top: 25px;border-top: 1px solid #EDEFF2'>
                                                    <tr style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box'>
                                                      <td style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box'>
                                                        <p class='sub' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;line-height: 1.5em;text-align: left;margin-top: 0;color: #74787E;font-size: 12px'>If you’re having trouble with the button above, copy and paste the URL below into your web browser.</p>
                                                        <p class='sub' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;line-height: 1.5em;text-align: left;margin-top: 0;color: #74787E;font-size: 12px'>" + Url + @"</p>
                                                      </td>
                                                    </tr>
                                                  </table>
                                                </td>
                                              </tr>
                                            </table>
                                          </td>
                                        </tr>
                                        <tr style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box'>
                                          <td style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box'>
                                            <table class='email-footer' align='center' width='570' cellpadding='0' cellspacing='0' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;width: 570px;margin: 0 auto;padding: 0;-premailer-width: 570px;-premailer-cellpadding: 0;-premailer-cellspacing: 0;text-align: center'>
                                              <tr style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box'>
                                                <td class='content-cell' align='center' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;padding: 35px'>
                                                  <p class='sub align-center' style='font-family: Arial, &quot;Helvetica Neue&quot;, Helvetica, sans-serif;box-sizing: border-box;line-height: 1.5em;text-align: left;color: #AEAEAE;margin-top: 0;font-size: 12px'>© 2016 MinoVex. All rights reserved.</p>
                                                </td>
                                              </tr>
                                            </table>
                                          </td>
                                        </tr>
                                      </table>
                                    </td>
                                  </tr>
                                </table>
                              </body>
                            </html>";

            // Only the markup is returned. The caller sets the recipient, the sender and the
            // subject.
            return Body;
        }

        /// <summary>
        /// Registers a user from an APIUserCreate body and answers with a token, so a new client
        /// gets a token without a separate login call.
        /// </summary>
        [HttpPost]
        [Route("")]
        public async Task<HttpResponseMessage> Post()
        {
            // The request stream is fetched synchronously through Result and then deserialized.
            // The as-cast turns any result that is not an APIUserCreate into null.
            var details = await new JsonMediaTypeFormatter().ReadFromStreamAsync(
                typeof(APIUserCreate),
                Request.Content.ReadAsStreamAsync().Result,
                Request.Content,
                null) as APIUserCreate;

            // A body that yields nothing usable gets 400 before the database is touched.
            if (details == null)
                return Request.CreateResponse(HttpStatusCode.BadRequest);
                        
            // Get the user
            var existingUser = dbContext.Users
                .Where(w => w.Email == details.Email)
                .FirstOrDefault();

            // Email is the key checked for uniqueness here. A match returns 406 Not Acceptable and
            // nothing is written.
            if (existingUser != null)
                return Request.CreateResponse(HttpStatusCode.NotAcceptable);
                
            // Every field is copied from the request exactly as sent, including DateCreated and
            // DateModified, so those timestamps are the client's values; only Id is generated
            // here.
            User user = new User()
            {
                Id = Guid.NewGuid().ToString(),
                Email = details.Email,
                FirstName = details.FirstName,
                LastName = details.LastName,
                DOB = details.DOB,
                Password = details.Password,
                Gender = details.Gender,
                Height = details.Height,
                Weight = details.Weight,
                MaxHR = details.MaxHR,
                RestHR = details.RestHR,
                HRZone1 = details.HRZone1,
                HRZone2 = details.HRZone2,
                HRZone3 = details.HRZone3,
                HRZone4 = details.HRZone4,
                HRZone5 = details.HRZone5,
                Pic = details.Pic,
                DateCreated = details.DateCreated,
                DateModified = details.DateModified
            };
                        
            // Create the user
            dbContext.Users.Add(user);
            // The token is created only after the insert commits. If SaveChanges throws, the
            // exception leaves the action and no token is returned.
            dbContext.SaveChanges();

            // The anonymous object goes through content negotiation; for a JSON client it comes
            // out as {"token": ...}.
            return Request.CreateResponse(new {
                token = user.CreateToken()
            });
        }

        [HttpPost]
        [Route("Login")]
        [RequireHttps]
        public async Task<HttpResponseMessage> Login()
        {
            // Reads an APILoginInput whose Username is compared with the stored Email. Email and
            // password must both match in the same query, so a wrong value in either gives the
            // same 401.
            var details = await new JsonMediaTypeFormatter().ReadFromStreamAsync(
                typeof(APILoginInput),
                Request.Content.ReadAsStreamAsync().Result,
                Request.Content,
                null) as APILoginInput;

            // A body that yields nothing usable gets 400 before any lookup.
            if (details == null)
                return Request.CreateResponse(HttpStatusCode.BadRequest);

            // Get the user
            var user = this.dbContext.Users
                .Where(w => w.Email == details.Username && w.Password == details.Password)
                .FirstOrDefault();

            // A token is issued only when a row matched both values.
            if(user != null)
            {
                return Request.CreateResponse(new {
                    token = user.CreateToken()
                });
            }

            // No matching user gives 401 with no body.
            return Request.CreateResponse(HttpStatusCode.Unauthorized);
        }

        [HttpPost]
        [Route("ForgotPassword")]
        [RequireHttps]
        public async Task<HttpResponseMessage> ForgotPassword()
        {
            // The body must be a bare JSON string literal, quotes included, rather than an object,
            // because it is deserialized directly to string.
            string Email = await new JsonMediaTypeFormatter().ReadFromStreamAsync(
                typeof(string),
                Request.Content.ReadAsStreamAsync().Result,
                Request.Content,
                null) as string;
            
            // Get the user
            var existingUser = dbContext.Users
                .Where(w => w.Email == Email)
                .FirstOrDefault();

            // An unknown email gets 404 before any reset row is created or any mail is sent.
            if (existingUser == null)
                return Request.CreateResponse(HttpStatusCode.NotFound);

            // SetupResetEmail looks the user up again by the same email. It commits the new reset
            // row before returning the markup used below.
            string Body = SetupResetEmail(Email);

            MailMessage mail = new MailMessage();
            // The recipient is given an empty display name.
            mail.To.Add(new MailAddress(Email, ""));
            mail.From = new MailAddress("support@mailer.example", "MinoVex");
            mail.Subject = "Set up a new password for MinoVex";
            // The markup is attached as a text/html alternate view rather than assigned to the
            // message's Body.
            mail.AlternateViews.Add(AlternateView.CreateAlternateViewFromString(Body, null, "text/html"));
            // Host and port come from app settings. Convert.ToInt32 returns 0 for a missing port
            // setting and throws on a non-numeric one.
            SmtpClient smtp = new SmtpClient(System.Configuration.ConfigurationManager.AppSettings["SmtpHost"], Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["SmtpPort"]));
            smtp.Credentials = new NetworkCredential("SMTP_USERNAME", "SMTP_PASSWORD");
            // Both the message and the client are disposed after Send by the using statements. If
            // Send throws, the exception leaves the action with the reset row already committed,
            // so the client sees an error even though a valid code is stored.
            using (mail) using (smtp) smtp.Send(mail);

            // An empty 200 is returned once Send has completed without an exception.
            return Request.CreateResponse();
        }

        [HttpPut]
        [Route("")]
        public async Task<HttpResponseMessage> Put()
        {
            // Overwrites a user's stored profile from an APIUser body. The row is found by
            // details.Id, and the id itself is never changed.
            var details = await new JsonMediaTypeFormatter().ReadFromStreamAsync(
                typeof(APIUser),
                Request.Content.ReadAsStreamAsync().Result,
                Request.Content,
                null) as APIUser;

            // A body that yields nothing usable gets 400 before any lookup.
            if (details == null)
                return Request.CreateResponse(HttpStatusCode.BadRequest);

            User User = dbContext.Users.FirstOrDefault(f => f.Id == details.Id);
            // An id with no matching row gets 404, and nothing is changed.
            if (User == null)
                return Request.CreateResponse(HttpStatusCode.NotFound);
            // The dates arrive as strings. RoundtripKind keeps the kind stated in the text, so
            // "2016-05-01T10:00:00Z" becomes a Utc DateTime and a value with no offset stays
            // Unspecified. A null or malformed string throws here, before SaveChanges, so nothing
            // is written.
            User.DateCreated = DateTime.Parse(details.DateCreated, null, System.Globalization.DateTimeStyles.RoundtripKind);
            User.DateModified = DateTime.Parse(details.DateModified, null, System.Globalization.DateTimeStyles.RoundtripKind);
            User.DOB = DateTime.Parse(details.DOB, null, System.Globalization.DateTimeStyles.RoundtripKind);
            User.Email = details.Email;
            User.Gender = details.Gender;
            // The heart-rate zones, height, maximum and resting heart rate are cast to int, and
            // weight to double, as they are assigned. A cast that throws stops the action before
            // SaveChanges, and the stored row stays as it was.
            User.HRZone1 = (int)details.HRZone1;
            User.HRZone2 = (int)details.HRZone2;
            User.HRZone3 = (int)details.HRZone3;
            User.HRZone4 = (int)details.HRZone4;
            User.HRZone5 = (int)details.HRZone5;
            User.Height = (int)details.Height;
            User.FirstName = details.FirstName;
            User.MaxHR = (int)details.MaxHR;
            User.LastName = details.LastName;
            User.Pic = details.Pic;
            User.RestHR = (int)details.RestHR;
            User.Weight = (double)details.Weight;

            // All the assignments above are committed in one SaveChanges call. An empty 200
            // confirms the update.
            this.dbContext.SaveChanges();
            return Request.CreateResponse();
        }
    }
}

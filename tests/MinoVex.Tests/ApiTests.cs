/*
 * The mobile app's Web API over HTTPS: sign-up, login, the reset mail and its page, profile,
 * routine, item and coach sync (deletions included), activity and sensor uploads, firmware.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MinoVex.Tests
{
    /// <summary>
    /// Calls the mobile Web API with JSON bodies as the app sends them, then checks stored rows
    /// with direct queries and mails through the sink.
    /// </summary>
    public class ApiTests
    {
        static HttpResponseMessage Call(HttpMethod method, string url, object body)
        {
            // The body is serialized to JSON text before it is sent.
            return Portal.Api().Send(method, url, JsonConvert.SerializeObject(body));
        }

        /// <summary>Activity and BLEData take {"data": "json text"}.</summary>
        static HttpResponseMessage Upload(HttpMethod method, string url, object rows)
        {
            // The rows are serialized twice: first to a JSON string, which then becomes the value
            // of data, so the wire body is like {"data":"[{\"Id\":...}]"} with the inner JSON
            // escaped.
            return Call(method, url, new { data = JsonConvert.SerializeObject(rows) });
        }

        static JArray Sync(string url)
        {
            var response = Portal.Api().Get(url);
            // Every sync call has to answer 200 with a JSON array.
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return JArray.Parse(response.Text());
        }

        /// <summary>
        /// The ids are sorted so that comparisons ignore the order the server returns; callers sort
        /// their expected ids the same way.
        /// </summary>
        static string[] Ids(JArray rows) { return rows.Select(r => (string)r["Id"]).OrderBy(i => i).ToArray(); }

        /// <summary>The sink's messages to one address, quoted-printable undone.</summary>
        static List<string> MailsTo(string email)
        {
            // Matches mails by the X-RcptTo header, then undoes quoted-printable soft line breaks
            // and =3D, which is enough to find the reset link; other escapes are left as they are.
            return Portal.Mails().Where(m => m.Contains("X-RcptTo: " + email))
                .Select(m => Regex.Replace(m, "=\r?\n", "").Replace("=3D", "=")).ToList();
        }

        /// <summary>
        /// Inserts a routine, one item and one assignment, all stamped with modified; the
        /// assignment id is routineId plus "-ra", which the deletion test posts to
        /// DeleteRoutineAttachment.
        /// </summary>
        static void AddRoutine(string coachId, string userId, string routineId, string itemId, string start, string end, string modified)
        {
            Db.Execute("INSERT INTO Routines (Id, CoachId, Name, Category, Difficulty, DateCreated, DateModified) VALUES (@p0, @p1, 'Routine', 1, 2, @p2, @p2)", routineId, coachId, modified);
            Db.Execute("INSERT INTO RoutineItems (Id, RoutineId, Instruction, Setting, ActivityType, StartDate, EndDate, DateCreated, DateModified) VALUES (@p0, @p1, 'Run', '5 km', 0, @p2, @p3, @p4, @p4)",
                itemId, routineId, start, end, modified);
            Db.Execute("INSERT INTO RoutineAssigns (Id, RoutineId, UserId, DateCreated, DateModified) VALUES (@p0, @p1, @p2, @p3, @p3)", routineId + "-ra", routineId, userId, modified);
        }

        [Fact]
        public void SignUpAnswersATokenAnd406ForAKnownEmail()
        {
            var email = Portal.NewId("app") + "@example.test";
            var body = new { Email = email, Password = "Pw1!", FirstName = "App", LastName = "User", Gender = "Female", DOB = "1991-02-03T00:00:00",
                Height = 170, Weight = 60.5, MaxHR = 190, RestHR = 50, DateCreated = "2024-01-01T00:00:00", DateModified = "2024-01-01T00:00:00" };
            var response = Call(HttpMethod.Post, "api/User", body);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            var id = (string)Db.Scalar("SELECT Id FROM Users WHERE Email = @p0", email);
            var token = (string)JObject.Parse(response.Text())["token"];
            // The token's first dot-separated part is base64 text beginning with the new user's id
            // and a bar.
            Assert.StartsWith(id + "|", Encoding.UTF8.GetString(Convert.FromBase64String(token.Split('.')[0])));

            // A second sign-up with the same email gets 406 and adds no user.
            Assert.Equal(HttpStatusCode.NotAcceptable, Call(HttpMethod.Post, "api/User", body).StatusCode);
            Assert.Equal(1L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM Users WHERE Email = @p0", email)));
        }

        [Fact]
        public void LoginAnswersATokenOnlyForTheRightPassword()
        {
            var email = Portal.NewId("login") + "@example.test";
            Db.AddUser(email, 0, "Secret123!");
            var ok = Call(HttpMethod.Post, "api/User/Login", new { Username = email, Password = "Secret123!" });
            Assert.Equal(HttpStatusCode.OK, ok.StatusCode);
            Assert.False(string.IsNullOrEmpty((string)JObject.Parse(ok.Text())["token"]));
            // A wrong password and an unknown email both get 401.
            Assert.Equal(HttpStatusCode.Unauthorized, Call(HttpMethod.Post, "api/User/Login", new { Username = email, Password = "wrong" }).StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, Call(HttpMethod.Post, "api/User/Login", new { Username = "nobody@example.test", Password = "Secret123!" }).StatusCode);
        }

        [Fact]
        public void ForgotPasswordMailsTheResetLinkAnd404ForAnUnknownEmail()
        {
            // The body is only the email, serialized as a JSON string.
            Assert.Equal(HttpStatusCode.NotFound, Call(HttpMethod.Post, "api/User/ForgotPassword", Portal.NewId("nobody") + "@example.test").StatusCode);

            var email = Portal.NewId("forgot") + "@example.test";
            var id = Db.AddUser(email);
            Assert.Equal(HttpStatusCode.OK, Call(HttpMethod.Post, "api/User/ForgotPassword", email).StatusCode);
            // The reset code is the Id of the PasswordResets row made for the user.
            var code = (string)Db.Scalar("SELECT Id FROM PasswordResets WHERE UserId = @p0", id);
            var mail = Assert.Single(MailsTo(email));
            // The link must end with that code; the pattern stops at a quote or a space, where the
            // link ends in the mail.
            var link = Regex.Match(mail, "http://[^'\" ]*Account/ResetPassword\\?Code=" + code).Value;
            Assert.NotEmpty(link);
            // Portal.Client follows the link without signing in.
            var page = Portal.Client().Get(link);
            Assert.Equal(HttpStatusCode.OK, page.StatusCode);
            Assert.Contains("name=\"password\"", page.Text());
        }

        [Fact]
        public void ResetPasswordPageStoresThePasswordAndRefusesUsedOrExpiredCodes()
        {
            var email = Portal.NewId("reset") + "@example.test";
            var id = Db.AddUser(email);
            string code = Portal.NewId("pr"), expired = Portal.NewId("pr");
            // Adds one code that expires in a day and one that expired a minute ago.
            Db.Execute("INSERT INTO PasswordResets (Id, UserId, ExpiryDate) VALUES (@p0, @p2, UTC_TIMESTAMP(3) + INTERVAL 1 DAY), (@p1, @p2, UTC_TIMESTAMP(3) - INTERVAL 1 MINUTE)", code, expired, id);
            var client = Portal.Client();
            Assert.Contains("unknown or has expired", client.Get("Account/ResetPassword?Code=" + expired).Text());
            Assert.Contains("unknown or has expired", client.Post("Account/ResetPassword", "Code", expired, "password", "Other123!").Text());

            // After the change the new password logs in, the used code's row is gone, and the code
            // is refused from then on.
            Assert.Contains("has been changed", client.Post("Account/ResetPassword", "Code", code, "password", "New123!").Text());
            Assert.Equal(HttpStatusCode.OK, Call(HttpMethod.Post, "api/User/Login", new { Username = email, Password = "New123!" }).StatusCode);
            Assert.Equal(0L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM PasswordResets WHERE Id = @p0", code)));
            Assert.Contains("unknown or has expired", client.Get("Account/ResetPassword?Code=" + code).Text());
        }

        [Fact]
        public void PutUpdatesTheProfile()
        {
            var id = Db.AddUser();
            var email = Portal.NewId("profile") + "@example.test";
            var response = Call(HttpMethod.Put, "api/User", new { Id = id, Email = email, FirstName = "Renamed", LastName = "Athlete", Gender = "Female", Pic = "pic.png",
                DOB = "1985-04-05T00:00:00", Height = 180.0, Weight = 72.5, MaxHR = 185.0, RestHR = 48.0, HRZone1 = 100.0, HRZone2 = 120.0, HRZone3 = 140.0,
                HRZone4 = 160.0, HRZone5 = 180.0, DateCreated = "2024-01-01T00:00:00", DateModified = "2024-02-01T00:00:00" });
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            // Reads back a sample of the posted fields: name, email, weight, one heart-rate zone
            // and the date part of DOB.
            Assert.Equal("Renamed|" + email + "|72.5|160|1985-04-05",
                (string)Db.Scalar("SELECT CONCAT_WS('|', FirstName, Email, Weight, HRZone4, DATE(DOB)) FROM Users WHERE Id = @p0", id));
        }

        [Fact]
        public void RoutineAndItemSyncAnswerWhatChangedSinceDateModified()
        {
            string coach = Db.AddUser(accessLevel: 100), user = Db.AddUser(), other = Db.AddUser();
            string routine = Portal.NewId("r"), item = Portal.NewId("ri"), otherRoutine = Portal.NewId("r");
            AddRoutine(coach, user, routine, item, "2024-05-01", "2024-05-31", "2024-05-06 07:08:09.123");
            // A routine with the same stamp assigned to another user checks that the sync filters
            // by userId.
            AddRoutine(coach, other, otherRoutine, Portal.NewId("ri"), "2024-05-01", "2024-05-31", "2024-05-06 07:08:09.123");

            // The asked-for time is 0.123 s before the stamp, so the routine counts as changed
            // since then.
            var routines = Sync("api/Routine?userId=" + user + "&dateModified=2024-05-06 07:08:09.000");
            Assert.Equal(new[] { routine }, Ids(routines));
            // DateModified comes back as text with seven fractional digits; fed back as
            // dateModified it yields nothing, so only rows changed strictly after the given time
            // are sent.
            Assert.Equal("2024-05-06 07:08:09.1230000", (string)routines[0]["DateModified"]);
            // Category is returned as a string.
            Assert.Equal("1", (string)routines[0]["Category"]);
            Assert.Empty(Sync("api/Routine?userId=" + user + "&dateModified=" + routines[0]["DateModified"]));

            var items = Sync("api/RoutineItem?routineId=" + routine + "&dateModified=2024-05-06 07:08:09.000");
            Assert.Equal(new[] { item }, Ids(items));
            Assert.Equal("2024-05-31 00:00:00.0000000", (string)items[0]["EndDate"]);
            Assert.Empty(Sync("api/RoutineItem?routineId=" + routine + "&dateModified=" + items[0]["DateModified"]));
        }

        [Fact]
        public void DeletionsAloneReachTheSync()
        {
            var coachEmail = Portal.NewId("coach") + "@example.test";
            string coach = Db.AddUser(coachEmail, 100), user = Db.AddUser(), assign = Portal.NewId("ca");
            string deleted = Portal.NewId("r"), item = Portal.NewId("ri"), unassigned = Portal.NewId("r");
            AddRoutine(coach, user, deleted, item, "2024-05-01", "2024-05-31", "2024-01-01");
            AddRoutine(coach, user, unassigned, Portal.NewId("ri"), "2024-05-01", "2024-05-31", "2024-01-01");
            Db.Execute("INSERT INTO CoachAssigns (Id, CoachId, UserId, DateCreated, DateModified) VALUES (@p0, @p1, @p2, '2024-01-01', '2024-01-01')", assign, coach, user);
            // since comes from the database clock, in the same seven-digit form the API returns,
            // so it compares with stamps set by the server.
            var since = ((DateTime)Db.Scalar("SELECT UTC_TIMESTAMP(3)")).ToString("yyyy-MM-dd HH:mm:ss.fffffff");

            var portal = Portal.SignIn(coachEmail, "Secret123!");
            // Deletes one routine outright, unassigns the other from the user and removes the
            // coach assignment, each through the coach's portal session.
            Assert.Contains("true", portal.Post("Routine/Delete", "id", deleted).Text());
            Assert.Contains("true", portal.Post("Routine/DeleteRoutineAttachment", "id", unassigned + "-ra").Text());
            Assert.Contains("true", portal.Post("User/DeleteCoachAttachment", "id", assign).Text());

            // Both the deleted routine and the merely unassigned one come back, each as a row
            // named Deleted, though neither changed in any other way.
            var routines = Sync("api/Routine?userId=" + user + "&dateModified=" + since);
            Assert.Equal(new[] { deleted, unassigned }.OrderBy(i => i).ToArray(), Ids(routines));
            Assert.All(routines, r => Assert.Equal("Deleted", (string)r["Name"]));
            // The deleted routine's item is sent with Deleted in place of its instruction.
            var items = Sync("api/RoutineItem?routineId=" + deleted + "&dateModified=" + since);
            Assert.Equal(new[] { item }, Ids(items));
            Assert.Equal("Deleted", (string)items[0]["Instruction"]);
            // The coach whose assignment was removed comes back with FirstName Deleted.
            var coaches = Sync("api/Coach/Your?userId=" + user + "&dateModified=" + since);
            Assert.Equal(new[] { coach }, Ids(coaches));
            Assert.Equal("Deleted", (string)coaches[0]["FirstName"]);
            // A user with no removed assignment gets nothing.
            Assert.Empty(Sync("api/Coach/Your?userId=" + Db.AddUser() + "&dateModified=" + since));
        }

        [Fact]
        public void CoachSyncListsCoachesAndYourOnlyTheUsersCoaches()
        {
            string mine = Db.AddUser(accessLevel: 100), notMine = Db.AddUser(accessLevel: 100), user = Db.AddUser();
            Db.AssignCoach(mine, user);
            // Gives both coaches a known stamp so the sync time below catches them.
            Db.Execute("UPDATE Users SET DateModified = '2024-03-04 05:06:07.891' WHERE Id IN (@p0, @p1)", mine, notMine);

            // The general coach sync lists every coach changed since the time; Your lists only
            // those assigned to the user.
            var all = Ids(Sync("api/Coach?dateModified=2024-03-04 05:06:07.000"));
            Assert.Contains(mine, all);
            Assert.Contains(notMine, all);
            var yours = Sync("api/Coach/Your?userId=" + user + "&dateModified=2024-03-04 05:06:07.000");
            Assert.Equal(new[] { mine }, Ids(yours));
            Assert.Equal("2024-03-04 05:06:07.8910000", (string)yours[0]["DateModified"]);
        }

        [Fact]
        public void ActivityUploadStoresDatesAndMailsTheCoachOncePerCompletion()
        {
            var coachEmail = Portal.NewId("coach") + "@example.test";
            string coach = Db.AddUser(coachEmail, 100), user = Db.AddUser(), routine = Portal.NewId("r"), item = Portal.NewId("ri");
            // The routine item runs through January 2030.
            AddRoutine(coach, user, routine, item, "2030-01-01", "2030-01-31", "2024-01-01");
            string done = Portal.NewId("act"), outside = Portal.NewId("act");
            var inside = new { Id = done, UserId = user, Type = 0, Title = "Morning run", StartTime = "2030-01-10T08:00:00", EndTime = "2030-01-10T08:30:00",
                Seconds = 1800, Indoor = false, RoutineItemId = item };
            // This activity starts the day before the item's window opens.
            var early = new { Id = outside, UserId = user, Type = 0, Title = "Too early", StartTime = "2029-12-31T08:00:00", EndTime = "2029-12-31T08:30:00",
                Seconds = 1800, Indoor = false, RoutineItemId = item };
            Assert.Equal(HttpStatusCode.OK, Upload(HttpMethod.Post, "api/Activity", new[] { inside, early }).StatusCode);

            // Both activities are stored with DateCreated and DateModified set, though the upload
            // gave neither.
            Assert.Equal(2L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM Activities WHERE Id IN (@p0, @p1) AND DateCreated > '2020-01-01' AND DateModified > '2020-01-01'", done, outside)));
            // Only one mail goes out, for the activity inside the item's window, and it links to
            // that activity.
            var mail = Assert.Single(MailsTo(coachEmail));
            Assert.Contains("has completed an activity", mail);
            Assert.Contains("User/Activity/" + done, mail);

            Assert.Equal(HttpStatusCode.OK, Upload(HttpMethod.Put, "api/Activity", new { inside.Id, inside.UserId, inside.Type, Title = "Renamed run",
                inside.StartTime, inside.EndTime, inside.Seconds, inside.Indoor, inside.RoutineItemId }).StatusCode);
            Assert.Equal("Renamed run", (string)Db.Scalar("SELECT Title FROM Activities WHERE Id = @p0", done));
            // Updating the same activity sends no second mail.
            Assert.Single(MailsTo(coachEmail));
        }

        [Fact]
        public void BleDataUploadStoresRowsInOrderAndTheActivityLocation()
        {
            string user = Db.AddUser(), activity = Portal.NewId("act");
            Assert.Equal(HttpStatusCode.OK, Upload(HttpMethod.Post, "api/Activity", new[] { new { Id = activity, UserId = user, Type = 0, Title = "Run",
                StartTime = "2024-06-01T08:00:00", EndTime = "2024-06-01T08:10:00", Seconds = 600 } }).StatusCode);
            // The ids are out of alphabetical order so that the stored order can be told apart
            // from sorting by id.
            var ids = new[] { activity + "-z", activity + "-a", activity + "-m" };
            // Row i gets Seconds i, Dist 3i and Lat 51.5 + i: Lat is 51.5, 52.5 and 53.5.
            var rows = ids.Select((id, i) => new { Id = id, ActivityId = activity, Seconds = i, Dist = i * 3.0, Lat = 51.5 + i, Long = -0.12, BPM = 120 + i, HRV = 40.0 });
            Assert.Equal(HttpStatusCode.OK, Upload(HttpMethod.Post, "api/BLEData", rows).StatusCode);

            // The activity takes the first row's Lat 51.5 and its Long, and HasBleData becomes 1.
            Assert.Equal("51.5|-0.12|1", (string)Db.Scalar("SELECT CONCAT_WS('|', Lat, `Long`, HasBleData) FROM Activities WHERE Id = @p0", activity));
            // Ordering by DateCreated gives z, a, m, the upload order.
            Assert.Equal(string.Join(",", ids), (string)Db.Scalar("SELECT GROUP_CONCAT(Id ORDER BY DateCreated) FROM BleDatas WHERE ActivityId = @p0 AND DateCreated > '2020-01-01'", activity));
        }

        [Fact]
        public void FirmwareListsThePublishedVersionsFromANumber()
        {
            // A random version keeps rows from other runs from matching SourceNumber.
            var version = new Random().Next(100000, 1000000000);
            string published = Portal.NewId("fw"), hidden = Portal.NewId("fw");
            // Two rows with the same source number, one published and one not.
            Db.Execute("INSERT INTO Firmwares (Id, Name, FirmwareURL, IsPublished, SourceNumber, TargetNumber, DateCreated, DateModified) VALUES " +
                "(@p0, 'v2', 'http://files.example/v2.bin', 1, @p2, @p3, '2024-02-03 04:05:06.789', '2024-02-03 04:05:06.789'), (@p1, 'v3', 'x', 0, @p2, @p3, UTC_TIMESTAMP(3), UTC_TIMESTAMP(3))",
                published, hidden, version, version + 1);
            var list = Sync("api/Firmware?versionNumber=" + version);
            // Only the published row is listed, with its TargetNumber and its DateCreated in
            // seven-digit text.
            Assert.Equal(new[] { published }, Ids(list));
            Assert.Equal(version + 1, (int)list[0]["TargetNumber"]);
            Assert.Equal("2024-02-03 04:05:06.7890000", (string)list[0]["DateCreated"]);
        }
    }
}

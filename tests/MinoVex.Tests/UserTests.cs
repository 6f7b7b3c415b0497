/*
 * The user pages: user lists, invites, reminders, reports, details, the activity pages (charts,
 * splits, route, fitness bands, heart and mind), the display unit and the answers to invites.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MinoVex.Tests
{
    public class UserTests
    {
        /// <summary>
        /// An Unspecified-kind time from which the runs, fitness tests and heart sessions are
        /// dated; one assertion reads it as UTC to compare Unix seconds.
        /// </summary>
        static readonly DateTime Start = new DateTime(2024, 6, 1, 8, 0, 0);
        /// <summary>
        /// Indexed by sample number modulo 10, so over a run's 31 samples 100 is used four times
        /// (samples 0, 10, 20 and 30) and every other value three times.
        /// </summary>
        static readonly int[] Bpms = { 100, 121, 122, 140, 141, 158, 159, 172, 173, 180 };

        /// <summary>
        /// Signs the administrator in with a client that already holds DisplayUnit=IMPERIAL, so
        /// pages and JSON come back in imperial units. Redirects are not followed, which is why a
        /// successful login shows as 302 Found and not as the landing page.
        /// </summary>
        static HttpClient ImperialAdmin()
        {
            var handler = new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = false };
            handler.CookieContainer.Add(new Uri(Portal.Site), new Cookie("DisplayUnit", "IMPERIAL"));
            var client = new HttpClient(handler) { BaseAddress = new Uri(Portal.Site) };
            Assert.Equal(HttpStatusCode.Found, client.Post("Account/Login", "email", Portal.AdminEmail, "password", Portal.AdminPassword).StatusCode);
            return client;
        }

        static JToken Json(HttpResponseMessage response) { return JToken.Parse(response.Text()); }

        /// <summary>A row-JSON action's rows for a search on the last name or e-mail (Db.AddUser puts the id in both).</summary>
        static JArray Rows(HttpClient client, string url, string search, params string[] extra)
        {
            // Sends the fields of a server-side data table request: one page of up to 50 rows from
            // offset 0, LastName and Email marked searchable, the search text, and ascending order
            // on the first column. The rows come back under "data".
            var form = new List<string> { "draw", "1", "start", "0", "length", "50", "columns[0][data]", "LastName", "columns[0][searchable]", "true", "columns[1][data]", "Email", "columns[1][searchable]", "true", "search[value]", search, "order[0][column]", "0", "order[0][dir]", "asc" };
            // Extra name/value strings, such as ContextData or Filters entries, follow the base
            // fields in the same alternating order.
            form.AddRange(extra);
            return (JArray)Json(client.Post(url, form.ToArray()))["data"];
        }

        static string AddActivity(string userId, int type, DateTime start, int seconds = 600)
        {
            var id = Portal.NewId("act");
            // @p0 is reused as the title, the end time is start plus seconds, HasBleData is 1 and
            // both stamps equal the start, so a 600-second activity from Start ends at 08:10.
            Db.Execute("INSERT INTO Activities (Id, UserId, Type, Title, StartTime, EndTime, Seconds, HasBleData, DateCreated, DateModified) VALUES (@p0, @p1, @p2, @p0, @p3, @p4, @p5, 1, @p3, @p3)",
                id, userId, type, start, start.AddSeconds(seconds), seconds);
            return id;
        }

        static void AddBle(string activityId, int seconds, double dist, int bpm, DateTime created, double? hrv = null, double? mhrv = null)
        {
            // Latitude, longitude, cadence and elevation grow with the sample's second, so charts
            // and the route have a known shape. At 200 s this gives 51.02, -1.02, cadence 80 +
            // 200/20 = 90 and elevation 10 + 10 = 20 (integer division). LONG is quoted with
            // backticks because it is a reserved word in MySQL.
            Db.Execute("INSERT INTO BleDatas (Id, ActivityId, Seconds, Dist, Lat, `Long`, BPM, Steps, Cadence, Elevation, MPH, GPSPM, HRV, MHRV, DateCreated) " +
                       "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, 30, @p7, @p8, 18, 18, @p9, @p10, @p11)",
                Portal.NewId("ble"), activityId, seconds, dist, 51 + seconds / 10000.0, -1 - seconds / 10000.0, bpm, 80 + seconds / 20, 10 + seconds / 20, hrv, mhrv, created);
        }

        /// <summary>A 10-minute run at 5 m/s (18 km/h): a sample every 20 s, 100 m apart, heart rates at the zone edges.</summary>
        static string AddRun(string userId)
        {
            var id = AddActivity(userId, 0, Start);
            // The inclusive bound gives 31 samples, the last at 600 s and 3000 m, which is why the
            // charts and the route hold 31 points and the splits cover exactly 3 km.
            for (int i = 0; i <= 30; i++)
                AddBle(id, i * 20, i * 100.0, Bpms[i % 10], Start.AddSeconds(i * 20));
            return id;
        }

        static string Span(string html, string id)
        {
            // Takes the text between id="..."> and the next tag; when no such element exists the
            // failed match yields an empty string and not an exception.
            return Regex.Match(html, "id=\"" + id + "\">([^<]*)<").Groups[1].Value;
        }

        static List<string> MailsTo(string email)
        {
            // Keeps mails whose X-RcptTo header names the address, then undoes enough
            // quoted-printable encoding to search them: soft line breaks are joined and =3D turns
            // back into =, so a link such as Code=... matches whole.
            return Portal.Mails().Where(m => m.Contains("X-RcptTo: " + email))
                .Select(m => Regex.Replace(m, "=\r?\n", "").Replace("=3D", "=")).ToList();
        }

        /// <summary>
        /// Converts whatever single value the query returns, so it serves both for COUNT(*) and for
        /// reading a numeric column such as Status, IsDeleted or Height.
        /// </summary>
        static long Count(string sql, params object[] args) { return Convert.ToInt64(Db.Scalar(sql, args)); }

        [Fact]
        public void AdminListsUsersWithEachRowsCoachFlagDateRangesAndGender()
        {
            var admin = Portal.Admin();
            // Both the full list and a search render a table wired to the same admin row action.
            Assert.Contains("data-url=\"/User/RowJSON\"", admin.Get("User/Index").Text());
            Assert.Contains("data-url=\"/User/RowJSON\"", admin.Get("User/Search?SearchText=abc").Text());

            var coach = Db.AddUser(accessLevel: 100);
            var athlete = Db.AddUser(gender: "Female");
            AddActivity(athlete, 0, new DateTime(2020, 5, 5));
            // The user made with accessLevel 100 comes back with IsCoach true and the one with the
            // default level with false.
            Assert.True((bool)Rows(admin, "User/RowJSON", coach).Single()["IsCoach"]);
            Assert.False((bool)Rows(admin, "User/RowJSON", athlete).Single()["IsCoach"]);

            // The athlete's only activity is on 2020-05-05: a 1 to 10 May range keeps the row, a
            // start of 6 May drops it, and a StartDateUser two days ahead of now drops the new
            // user.
            Assert.Single(Rows(admin, "User/RowJSON", athlete, "ContextData[StartDate]", "2020-05-01", "ContextData[EndDate]", "2020-05-10"));
            Assert.Empty(Rows(admin, "User/RowJSON", athlete, "ContextData[StartDate]", "2020-05-06"));
            Assert.Empty(Rows(admin, "User/RowJSON", athlete, "ContextData[StartDateUser]", DateTime.UtcNow.AddDays(2).ToString("yyyy-MM-dd")));
            // Filtering on Female keeps the female user's row and filtering on Male removes it.
            Assert.Single(Rows(admin, "User/RowJSON", athlete, "Filters[0][Name]", "Gender_filter", "Filters[0][Value]", "Female"));
            Assert.Empty(Rows(admin, "User/RowJSON", athlete, "Filters[0][Name]", "Gender_filter", "Filters[0][Value]", "Male"));
        }

        [Fact]
        public void CoachListsOwnUsersAndInvites()
        {
            var coach = Portal.Coach();
            var athlete = Db.AddUser();
            Db.AssignCoach(Portal.CoachId, athlete);
            var page = coach.Get("User/CoachIndex").Text();
            Assert.Contains(athlete, page);
            Assert.Contains("data-url=\"/User/PendingRowJSON\"", page);
            Assert.Contains("data-url=\"/User/CoachRowJSON\"", coach.Get("User/Search?SearchText=abc").Text());
            // The coach's row action lists only assigned users: the assigned athlete appears once
            // and an unassigned new user not at all.
            Assert.False((bool)Rows(coach, "User/CoachRowJSON", athlete).Single()["IsCoach"]);
            Assert.Empty(Rows(coach, "User/CoachRowJSON", Db.AddUser()));

            // An invalid address fails, a first valid invite succeeds and a second invite to the
            // same address fails, leaving one pending row whose first name the pending-invite rows
            // return.
            Assert.False((bool)Json(coach.Post("User/Invite", "email", "not an address", "firstname", "A", "lastname", "B"))["success"]);
            var email = Portal.NewId("new") + "@example.test";
            Assert.True((bool)Json(coach.Post("User/Invite", "email", email, "firstname", "Nina", "lastname", "New"))["success"]);
            Assert.False((bool)Json(coach.Post("User/Invite", "email", email, "firstname", "Nina", "lastname", "New"))["success"]);
            Assert.Equal(1L, Count("SELECT COUNT(*) FROM PendingUserInviteds WHERE UserEmail = @p0", email));
            Assert.Equal("Nina", (string)Rows(coach, "User/PendingRowJSON", email).Single()["FirstName"]);
        }

        [Fact]
        public void CoachReinvitesAndCancelsAnInviteWithTheRightGreeting()
        {
            var coach = Portal.Coach();
            var email = Portal.NewId("known") + "@example.test";
            var invitee = Db.AddUser(email);
            // The names are posted empty; the cancel mail still greets the invitee by the stored
            // name, Test plus the id.
            Assert.True((bool)Json(coach.Post("User/Invite", "email", email, "firstname", "", "lastname", ""))["success"]);
            // The pending invite's Id is the code placed in the mail's Accept link.
            var code = (string)Db.Scalar("SELECT Id FROM PendingUserInviteds WHERE UserEmail = @p0", email);
            Assert.Contains("Account/Accept?Code=" + code, MailsTo(email).Single());

            Assert.True((bool)Json(coach.Post("User/Reinvite", "Id", code))["success"]);
            // Count reads the Status value here: reinviting sets it to 1 and sends a second mail,
            // and cancelling sets 2 and sends one more, picked out by its "has canceled" text.
            Assert.Equal(1L, Count("SELECT Status FROM PendingUserInviteds WHERE Id = @p0", code));
            Assert.Equal(2, MailsTo(email).Count);

            Assert.True((bool)Json(coach.Post("User/Cancel", "Id", code))["success"]);
            Assert.Equal(2L, Count("SELECT Status FROM PendingUserInviteds WHERE Id = @p0", code));
            var cancelled = MailsTo(email).Single(m => m.Contains("has canceled"));
            Assert.Contains("Hi Test " + invitee + "</h1>", cancelled);
            Assert.Contains("Cole Coach has canceled", cancelled);
        }

        [Fact]
        public void CoachSendsReminderAndReport()
        {
            var coach = Portal.Coach();
            var athlete = Db.AddUser();
            Db.AssignCoach(Portal.CoachId, athlete);
            // The reminder is checked through the routine it creates: one assignment of a routine
            // of this coach with IsReminder 1, Category 8 and an item of activity type 8 ending on
            // the posted date.
            Assert.True((bool)Json(coach.Post("User/SendReminder", "UserIds", athlete, "EndDate", "2030-01-31"))["success"]);
            Assert.Equal(1L, Count("SELECT COUNT(*) FROM RoutineAssigns ra JOIN Routines r ON r.Id = ra.RoutineId JOIN RoutineItems i ON i.RoutineId = r.Id " +
                "WHERE ra.UserId = @p0 AND r.CoachId = @p1 AND r.IsReminder = 1 AND r.Category = 8 AND i.ActivityType = 8 AND i.EndDate = '2030-01-31'", athlete, Portal.CoachId));

            // A report fails while the athlete has no activity and succeeds once there is one from
            // a day ago; the mail goes to the coach and names the athlete.
            Assert.False((bool)Json(coach.Post("User/SendReport", "UserIds", athlete))["success"]);
            AddActivity(athlete, 0, DateTime.UtcNow.AddDays(-1));
            Assert.True((bool)Json(coach.Post("User/SendReport", "UserIds", athlete))["success"]);
            Assert.Contains(MailsTo(Portal.CoachEmail), m => m.Contains("MinoVex Activity Report") && m.Contains(athlete));
        }

        [Fact]
        public void AdminEditsUserDetailsInInchesPictureAndMail()
        {
            var admin = ImperialAdmin();
            var user = Db.AddUser();
            Assert.Contains("Test " + user, admin.Get("User/Details/" + user).Text());

            // Four rules fail together and come back in this order: empty first name, gender X, no
            // DOB at all, and height 0; the last name and the e-mail add no error.
            var bad = Json(admin.Post("User/UpdateUserDetails", "Id", user, "FirstName", "", "LastName", "L", "Email", user + "@example.test", "Gender", "X", "Height", "0"));
            Assert.False((bool)bad["success"]);
            Assert.Equal(new[] { "No first name was provided.", "A valid gender was not specified.", "The provided date of birth was invalid.", "Height must be greater than 0." },
                bad["errors"].Select(e => (string)e).ToArray());
            // The height is read in inches because of the imperial cookie: 70 × 2.54 = 177.8 is
            // stored as 178, and 178 / 2.54 ≈ 70.08 shows again as "70 in".
            Assert.True((bool)Json(admin.Post("User/UpdateUserDetails", "Id", user, "FirstName", "Fay", "LastName", "L", "Email", user + "@example.test", "Gender", "Female", "DOB", "1990-02-03", "Height", "70"))["success"]);
            Assert.Equal(178L, Count("SELECT Height FROM Users WHERE Id = @p0", user));
            Assert.Equal("70 in", Span(admin.Get("User/Details/" + user).Text(), "height"));

            // This action answers with a bare boolean, not an object with success, and the data
            // URL is stored unchanged in Pic.
            Assert.True((bool)Json(admin.Post("User/UpdateUserImage", "userId", user, "file64", "data:image/png;base64,iVBORw0K")));
            Assert.Equal("data:image/png;base64,iVBORw0K", Db.Scalar("SELECT Pic FROM Users WHERE Id = @p0", user));

            var email = Portal.NewId("mail") + "@example.test";
            var to = Db.AddUser(email);
            Assert.True((bool)Json(admin.Post("User/SendEmail", "userId", to, "subject", "Hello " + to, "message", "Keep going"))["success"]);
            Assert.Contains("Keep going", MailsTo(email).Single());
        }

        [Fact]
        public void CoachManagesOwnUsersRoutinesCoachesAndActivities()
        {
            var coach = Portal.Coach();
            var athlete = Db.AddUser();
            Db.AssignCoach(Portal.CoachId, athlete);
            var activity = AddActivity(athlete, 0, Start);
            Assert.Contains("Test " + athlete, coach.Get("User/Details/" + athlete).Text());
            // With an empty search the row actions list the user's activity; a StartDate the day
            // after Start excludes it, and the routine rows return the same activity Id.
            Assert.Equal(activity, (string)Rows(coach, "User/ActivityRowJSON", "", "ContextData[UserId]", athlete).Single()["Id"]);
            Assert.Empty(Rows(coach, "User/ActivityRowJSON", "", "ContextData[UserId]", athlete, "ContextData[StartDate]", "2024-06-02"));
            Assert.Equal(activity, (string)Rows(coach, "User/RoutineRowJSON", "", "ContextData[UserId]", athlete).Single()["Id"]);

            var routine = Portal.NewId("routine");
            // The routine belongs to the signed-in coach; attaching it creates one RoutineAssigns
            // row, and deleting by that row's id removes it again.
            Db.Execute("INSERT INTO Routines (Id, CoachId, Name, DateCreated, DateModified) VALUES (@p0, @p1, 'Intervals', UTC_TIMESTAMP(3), UTC_TIMESTAMP(3))", routine, Portal.CoachId);
            Assert.True((bool)Json(coach.Post("User/CreateRoutineAttachment", "userId", athlete, "routineId", routine)));
            var assign = (string)Db.Scalar("SELECT Id FROM RoutineAssigns WHERE RoutineId = @p0 AND UserId = @p1", routine, athlete);
            Assert.NotNull(assign);
            Assert.True((bool)Json(coach.Post("User/DeleteRoutineAttachment", "id", assign)));
            Assert.Equal(0L, Count("SELECT COUNT(*) FROM RoutineAssigns WHERE Id = @p0", assign));

            // The coach may remove the assignment to its own athlete by that assignment's id,
            // which leaves the user with no CoachAssigns row.
            var coachAssign = (string)Db.Scalar("SELECT Id FROM CoachAssigns WHERE UserId = @p0", athlete);
            Assert.True((bool)Json(coach.Post("User/DeleteCoachAttachment", "id", coachAssign)));
            Assert.Equal(0L, Count("SELECT COUNT(*) FROM CoachAssigns WHERE UserId = @p0", athlete));
        }

        [Fact]
        public void CoachIsRefusedAnotherCoachsUser()
        {
            var coach = Portal.Coach();
            var other = Db.AddUser(accessLevel: 100);
            var athlete = Db.AddUser();
            // The athlete belongs to a second coach, so each request below from the signed-in
            // coach must be refused or leave the data unchanged.
            Db.AssignCoach(other, athlete);
            Assert.Equal(HttpStatusCode.NotFound, coach.Get("User/Details/" + athlete).StatusCode);
            // Refusal shows as 404 for pages, as any non-OK status for row actions and as false
            // from the JSON actions.
            Assert.NotEqual(HttpStatusCode.OK, coach.Post("User/RoutineRowJSON", "draw", "1", "length", "10", "ContextData[UserId]", athlete).StatusCode);
            var routine = Portal.NewId("routine");
            Db.Execute("INSERT INTO Routines (Id, CoachId, Name, DateCreated, DateModified) VALUES (@p0, @p1, 'Mine', UTC_TIMESTAMP(3), UTC_TIMESTAMP(3))", routine, Portal.CoachId);
            Assert.False((bool)Json(coach.Post("User/CreateRoutineAttachment", "userId", athlete, "routineId", routine)));
            Assert.False((bool)Json(coach.Post("User/DeleteCoachAttachment", "id", (string)Db.Scalar("SELECT Id FROM CoachAssigns WHERE UserId = @p0", athlete))));
            Assert.Equal(1L, Count("SELECT COUNT(*) FROM CoachAssigns WHERE UserId = @p0", athlete));

            var run = AddActivity(athlete, 0, DateTime.UtcNow.AddDays(-1));
            Assert.Equal(HttpStatusCode.NotFound, coach.Get("User/Activity/" + run).StatusCode);
            Assert.NotEqual(HttpStatusCode.OK, coach.Post("User/ActivityRowJSON", "draw", "1", "length", "10", "search[value]", "", "ContextData[UserId]", athlete).StatusCode);
            Assert.NotEqual(HttpStatusCode.OK, coach.Post("User/RowJSON", "draw", "1", "length", "10", "search[value]", "").StatusCode);
            // Both delete actions answer an integer: here, refused, they give 1 and the activity
            // keeps IsDeleted 0, while for an admin they give 0 and the rows change.
            Assert.Equal(1, (int)Json(coach.Post("User/DeleteActivity", "ids", run))["success"]);
            Assert.Equal(1, (int)Json(coach.Post("User/PermDeleteActivity", "ids", run))["success"]);
            Assert.Equal(0L, Count("SELECT IsDeleted FROM Activities WHERE Id = @p0", run));
            Assert.False((bool)Json(coach.Post("User/SendReport", "UserIds", athlete))["success"]);
            Assert.False((bool)Json(coach.Post("User/SendEmail", "userId", athlete, "subject", "s", "message", "m"))["success"]);
            // SendReminder answers true even here, but no routine assignment is made for the other
            // coach's athlete.
            Assert.True((bool)Json(coach.Post("User/SendReminder", "UserIds", athlete, "EndDate", "2030-01-31"))["success"]);
            Assert.Equal(0L, Count("SELECT COUNT(*) FROM RoutineAssigns WHERE UserId = @p0", athlete));
        }

        [Fact]
        public void AdminDeletesAndPermanentlyDeletesActivities()
        {
            var admin = Portal.Admin();
            var user = Db.AddUser();
            var soft = AddRun(user);
            var hard = AddRun(user);
            // Soft delete only sets IsDeleted, and the activity page then answers 404.
            Assert.Equal(0, (int)Json(admin.Post("User/DeleteActivity", "ids", soft))["success"]);
            Assert.Equal(1L, Count("SELECT IsDeleted FROM Activities WHERE Id = @p0", soft));
            Assert.Equal(HttpStatusCode.NotFound, admin.Get("User/Activity/" + soft).StatusCode);
            Assert.Equal(0, (int)Json(admin.Post("User/PermDeleteActivity", "ids", hard))["success"]);
            // Permanent delete removes both the activity row and its sensor rows, so the two
            // counts add up to zero.
            Assert.Equal(0L, Count("SELECT COUNT(*) FROM Activities WHERE Id = @p0", hard) + Count("SELECT COUNT(*) FROM BleDatas WHERE ActivityId = @p0", hard));
        }

        [Fact]
        public void ActivityChartsAndRouteComeFromTheSensorData()
        {
            var admin = Portal.Admin();
            var run = AddRun(Db.AddUser());
            var page = admin.Get("User/Activity/" + run).Text();
            // At a constant 18 km/h the best split is 18.
            Assert.Equal("18", Span(page, "best-split"));

            var charts = new[] { "Speed", "Pace", "BPM", "BPMZones", "Cadence", "Elevation" };
            var form = new List<string> { "Id", run };
            // Properties is repeated once per chart name; the answers are read in that order, each
            // with its points under Data.data.
            foreach (var c in charts) { form.Add("Properties"); form.Add(c); }
            var data = Json(admin.Post("User/ActivityChartDataBulk", form.ToArray()))["data"].Select(r => (JArray)r["Data"]["data"]).ToArray();
            // Each per-sample chart has one point per sample (31); the zone chart has one point
            // per zone (5).
            Assert.Equal(new[] { 31, 31, 31, 5, 31, 31 }, data.Select(p => p.Count).ToArray());
            // Point 10 is the 200 s sample: speed 18 km/h, pace 60 / 18 ≈ 3.333 min/km, cadence 90
            // and elevation 20 from the AddBle formulas.
            Assert.Equal(18, (double)data[0][10]["Value"], 3);
            Assert.Equal(60 / 18.0, (double)data[1][10]["Value"], 3);
            // Point 1 is the 20 s sample, keyed as mm:ss and carrying Bpms[1] = 121.
            Assert.Equal("00:20", (string)data[2][1]["Key"]);
            Assert.Equal(121, (double)data[2][1]["Value"]);
            // The expected counts need each zone to hold one consecutive pair of Bpms: 100 (four
            // samples) with 121 (three) gives 7, and 122/140, 141/158, 159/172 and 173/180 give 3
            // + 3 each.
            Assert.Equal(new[] { 7.0, 6, 6, 6, 6 }, data[3].Select(p => (double)p["Value"]).ToArray());
            Assert.Equal(90, (double)data[4][10]["Value"]);
            Assert.Equal(20, (double)data[5][10]["Value"]);
            Assert.Equal(31, ((JArray)Json(admin.Post("User/ActivityChartData", "Id", run, "Property", "Cadence"))["data"]).Count);

            // The route has one point per sample; it starts at 51, -1 (second 0) and ends at
            // 51.06, -1.06 (second 600), rounded to four places against floating-point error.
            var map = Json(admin.Post("User/ActivityMapData", "Id", run));
            Assert.Equal(31, ((JArray)map["data"]).Count);
            Assert.Equal(new[] { 51, -1.0 }, map["start"].Select(v => (double)v).ToArray());
            Assert.Equal(new[] { 51.06, -1.06 }, map["end"].Select(v => Math.Round((double)v, 4)).ToArray());
        }

        static JArray[] Splits(HttpClient client, string run)
        {
            // Four split kinds in one request: speed by time, speed by distance, pace by time and
            // pace by distance, read back in that order.
            var response = client.Post("User/ActivitySplitDataBulk", "Id", run, "Properties", "SpeedTime", "Properties", "SpeedDistance", "Properties", "PaceTime", "Properties", "PaceDistance");
            return Json(response)["data"].Select(r => (JArray)r["Data"]["data"]).ToArray();
        }

        [Fact]
        public void SplitsInKilometresAndMiles()
        {
            var run = AddRun(Db.AddUser());
            var metric = Splits(Portal.Admin(), run);
            // Time splits are one minute each, so 600 s gives ten at 18 km/h; Stat is the distance
            // per split, 5 m/s × 60 s = 0.30 km.
            Assert.Equal(10, metric[0].Count);
            Assert.All(metric[0], p => Assert.Equal(18, (double)p["Value"], 3));
            Assert.Equal(new[] { "01:00", "0.30", "10:00" }, new[] { (string)metric[0][0]["Key"], (string)metric[0][0]["Stat"], (string)metric[0][9]["Key"] });
            // One distance split per full kilometre of the 3000 m, each taking 1000 / 5 = 200 s,
            // shown as 03:20.
            Assert.Equal(new[] { "1 km", "2 km", "3 km" }, metric[1].Select(p => (string)p["Key"]).ToArray());
            Assert.All(metric[1], p => Assert.Equal("03:20", (string)p["Stat"]));
            Assert.Equal(18, (double)metric[1][0]["Value"], 3);
            // Pace is minutes per unit: 60 / 18 ≈ 3.333 for both the first time split and the
            // third kilometre.
            Assert.Equal(60 / 18.0, (double)metric[2][0]["Value"], 3);
            Assert.Equal(60 / 18.0, (double)metric[3][2]["Value"], 3);

            var client = ImperialAdmin();
            var imperial = Splits(client, run);
            // One mile is 1.609344 km, so the run's speed is about 11.18 mph and its pace about
            // 5.36 min/mi.
            const double mph = 18 / 1.609344;
            // With the imperial cookie the per-minute distance of 0.30 km becomes 0.30 / 1.609344
            // ≈ 0.186, shown as 0.19.
            Assert.Equal("0.19", (string)imperial[0][0]["Stat"]);
            Assert.Equal(mph, (double)imperial[0][0]["Value"], 2);
            // Imperial distance splits are one full mile and then the rest of the run, labelled
            // with the total distance.
            Assert.Equal(new[] { "1 mi", "1.87 mi" }, imperial[1].Select(p => (string)p["Key"]).ToArray());
            Assert.All(imperial[1], p => Assert.Equal(mph, (double)p["Value"], 2));
            Assert.Equal(60 / mph, (double)imperial[2][0]["Value"], 2);
            Assert.Equal(60 / mph, (double)imperial[3][1]["Value"], 2);
            // The page's best split is converted too: 18 / 1.609344 ≈ 11.18.
            Assert.Equal("11.18", Span(client.Get("User/Activity/" + run).Text(), "best-split"));
        }

        [Fact]
        public void FitnessTestShowsTheLatestEarlierScore()
        {
            var admin = Portal.Admin();
            var user = Db.AddUser(gender: "Female", dob: new DateTime(1990, 1, 1));
            // The weight is set with a separate UPDATE before any test page is read.
            Db.Execute("UPDATE Users SET Weight = 60 WHERE Id = @p0", user);
            // Three type-5 tests lasting 900, 780 and 720 s; AddMonths(i - 2) dates them two
            // months before, one month before and on Start, each with the same single sample.
            var tests = new[] { 900, 780, 720 }.Select((s, i) => AddActivity(user, 5, Start.AddMonths(i - 2), s)).ToArray();
            foreach (var test in tests)
                AddBle(test, 60, 300, 150, Start);
            // A test's previous score is the fitness score of the test just before it in time; the
            // latest's own score differs, and the earliest has none, shown as "-".
            var middle = Span(admin.Get("User/Activity/" + tests[1]).Text(), "fitness-score");
            var latest = admin.Get("User/Activity/" + tests[2]).Text();
            Assert.Equal(middle, Span(latest, "previous-score"));
            Assert.NotEqual(middle, Span(latest, "fitness-score"));
            Assert.Equal("-", Span(admin.Get("User/Activity/" + tests[0]).Text(), "previous-score"));
        }

        [Fact]
        public void FitnessBandsAbutAtTheAgeEdges()
        {
            var admin = Portal.Admin();
            // Born the day after, or on, the test's date: 25 or 26, then 35 or 36 years old.
            var cases = new[] { new { Dob = "1998-06-02", Ages = "12-25" }, new { Dob = "1998-06-01", Ages = "26-35" },
                                new { Dob = "1988-06-02", Ages = "26-35" }, new { Dob = "1988-06-01", Ages = "36-45" } };
            foreach (var c in cases)
            {
                // Each case is a new female user with one type-5 test on Start and one sample.
                var test = AddActivity(Db.AddUser(gender: "Female", dob: DateTime.Parse(c.Dob)), 5, Start);
                AddBle(test, 60, 300, 150, Start);
                var html = admin.Get("User/Activity/" + test).Text();
                Assert.Contains("Ages " + c.Ages + ", female", html);
                // The regex picks the seven band rows, taking the two numeric cells as lower and
                // upper bound.
                var bands = Regex.Matches(html, "<tr><td>([^<]+)</td><td>(\\d*)</td><td>(\\d*)</td></tr>").Cast<Match>()
                    .Select(m => new { From = m.Groups[2].Value, To = m.Groups[3].Value }).ToArray();
                Assert.Equal(7, bands.Length);
                // Bands abut: each row's lower bound is one more than the next row's upper bound,
                // so a row starting at 40 must be followed by one ending at 39.
                for (int i = 1; i < bands.Length; i++)
                    Assert.Equal(int.Parse(bands[i - 1].From), int.Parse(bands[i].To) + 1);
                // For the 26-35 cases the last row ends at 25.
                if (c.Ages == "26-35")
                    Assert.Equal("25", bands[6].To);
            }
        }

        [Fact]
        public void HeartAndMindShowsLongTermValuesAndHistory()
        {
            var admin = Portal.Admin();
            var user = Db.AddUser();
            // Two type-6 sessions: the older has samples with BPM 80 and 90, HRV 20 and 30, MHRV 1
            // and 7; the latest has 60 and 70, 40 and 50, 3 and 5.
            var older = AddActivity(user, 6, Start.AddDays(-1));
            AddBle(older, 10, 0, 80, Start, 20, 1);
            AddBle(older, 20, 0, 90, Start.AddMinutes(1), 30, 7);
            var latest = AddActivity(user, 6, Start);
            AddBle(latest, 10, 0, 60, Start, 40, 3);
            AddBle(latest, 20, 0, 70, Start.AddMinutes(1), 50, 5);

            var html = admin.Get("User/Activity/" + latest).Text();
            // The expected values are averages over both sessions: heart rate over the session
            // means (85 and 65) gives 75, HRV over each session's last value (30 and 50) gives 40,
            // and the rank over each last MHRV (7 and 5) gives 6.
            Assert.Equal(new[] { "75", "40", "6" }, new[] { Span(html, "long-term-hr"), Span(html, "long-term-hrv"), Span(html, "long-term-hrv-rank") });
            // Keys are seconds since 1970; the points come in no set order.
            var hr = Json(admin.Post("User/ActivityChartData", "Id", latest, "Property", "HRHistory"))["data"].OrderBy(p => (long)p["Key"]).ToArray();
            Assert.Equal(new[] { 85.0, 65 }, hr.Select(p => (double)p["Value"]).ToArray());
            // The latest session's key equals Start read as UTC and turned into Unix seconds.
            Assert.Equal(((DateTimeOffset)DateTime.SpecifyKind(Start, DateTimeKind.Utc)).ToUnixTimeSeconds(), (long)hr[1]["Key"]);
            var hrv = Json(admin.Post("User/ActivityChartData", "Id", latest, "Property", "HRVHistory"))["data"].OrderBy(p => (long)p["Key"]);
            Assert.Equal(new[] { 30.0, 50 }, hrv.Select(p => (double)p["Value"]).ToArray());
        }

        [Fact]
        public void HeartAndMindHistoryIsTheLatestTenSessions()
        {
            var admin = Portal.Admin();
            var user = Db.AddUser();
            string latest = null;
            for (int i = 1; i <= 12; i++)
            {
                latest = AddActivity(user, 6, Start.AddDays(i));
                // Session i, i days after Start, has BPM 60 + i and HRV 40 + i, so each value
                // identifies its session.
                AddBle(latest, 10, 0, 60 + i, Start.AddDays(i), 40 + i, 1);
            }
            foreach (var history in new[] { "HRHistory", "HRVHistory" })
            {
                var values = Json(admin.Post("User/ActivityChartData", "Id", latest, "Property", history))["data"].Select(p => (double)p["Value"]).OrderBy(v => v);
                // Twelve sessions are made but the expected values begin at i = 3, so the history
                // holds the ten latest and drops the two oldest (61/41 and 62/42); sorting makes
                // the check independent of point order.
                Assert.Equal(Enumerable.Range(3, 10).Select(i => (history == "HRHistory" ? 60.0 : 40.0) + i), values);
            }
        }

        [Fact]
        public void DisplayUnitControlSetsTheCookieThePagesRead()
        {
            var page = Portal.Admin().Get("User/Index").Text();
            // The page holds the unit selector and the text DisplayUnit= used to set the cookie.
            Assert.Contains("<select id=\"display-unit\"", page);
            Assert.Contains("DisplayUnit=", page);
            // Without the cookie Imperial is not the selected option; with the IMPERIAL cookie it
            // is, and a height shows in inches.
            Assert.DoesNotContain("selected=\"selected\">Imperial", page);
            var imperial = ImperialAdmin();
            Assert.Contains("selected=\"selected\">Imperial", imperial.Get("User/Index").Text());
            Assert.EndsWith(" in", Span(imperial.Get("User/Details/" + Portal.CoachId).Text(), "height"));
        }

        [Fact]
        public void CoachAnswersAUsersRequest()
        {
            var coach = Portal.Coach();
            var asker = Db.AddUser();
            var declined = Db.AddUser();
            string accept = Portal.NewId("pci"), decline = Portal.NewId("pci");
            // Two pending requests from users to the signed-in coach, both with Status 0.
            foreach (var r in new[] { new[] { accept, asker }, new[] { decline, declined } })
                Db.Execute("INSERT INTO PendingCoachInviteds (Id, CoachId, UserId, Status, DateCreated, DateModified) VALUES (@p0, @p1, @p2, 0, UTC_TIMESTAMP(3), UTC_TIMESTAMP(3))", r[0], Portal.CoachId, r[1]);
            // Accepting adds the coach assignment and deletes the pending row, declining keeps the
            // row with Status 2, and an unknown id fails.
            Assert.True((bool)Json(coach.Post("User/Accept", "Id", accept))["success"]);
            Assert.Equal(1L, Count("SELECT COUNT(*) FROM CoachAssigns WHERE CoachId = @p0 AND UserId = @p1", Portal.CoachId, asker));
            Assert.Equal(0L, Count("SELECT COUNT(*) FROM PendingCoachInviteds WHERE Id = @p0", accept));
            Assert.True((bool)Json(coach.Post("User/Decline", "Id", decline))["success"]);
            Assert.Equal(2L, Count("SELECT Status FROM PendingCoachInviteds WHERE Id = @p0", decline));
            Assert.False((bool)Json(coach.Post("User/Accept", "Id", "no-such-invite"))["success"]);
        }

        [Fact]
        public void InviteMailLinksAcceptOrDecline()
        {
            var coach = Portal.Coach();
            var codes = new List<string>();
            var users = new List<string>();
            for (int i = 0; i < 2; i++)
            {
                var email = Portal.NewId("link") + "@example.test";
                users.Add(Db.AddUser(email));
                Assert.True((bool)Json(coach.Post("User/Invite", "email", email, "firstname", "", "lastname", ""))["success"]);
                // The code is read from the mail's link; for an address that already has an
                // account the mail has no password-reset text.
                codes.Add(Regex.Match(MailsTo(email).Single(), "Account/Accept\\?Code=([0-9a-f-]+)").Groups[1].Value);
                Assert.DoesNotContain("reset your password", MailsTo(email).Single());
            }
            var visitor = Portal.Client();
            // The links work without signing in. Accepting assigns the coach and deletes the
            // invite, so the same link used again reports that it does not exist.
            Assert.Contains("You have accepted", visitor.Get("Account/Accept?Code=" + codes[0]).Text());
            Assert.Equal(1L, Count("SELECT COUNT(*) FROM CoachAssigns WHERE CoachId = @p0 AND UserId = @p1", Portal.CoachId, users[0]));
            Assert.Equal(0L, Count("SELECT COUNT(*) FROM PendingUserInviteds WHERE Id = @p0", codes[0]));
            Assert.Contains("does not exist", visitor.Get("Account/Accept?Code=" + codes[0]).Text());

            // Declining keeps the invite with Status 2, so a later Accept reports it is no longer
            // open and makes no assignment.
            Assert.Contains("You have declined", visitor.Get("Account/Decline?Code=" + codes[1]).Text());
            Assert.Equal(2L, Count("SELECT Status FROM PendingUserInviteds WHERE Id = @p0", codes[1]));
            Assert.Contains("no longer open", visitor.Get("Account/Accept?Code=" + codes[1]).Text());
            Assert.Equal(0L, Count("SELECT COUNT(*) FROM CoachAssigns WHERE UserId = @p0", users[1]));
        }

        [Fact]
        public void InviteToAnAddressWithoutAnAccountIsNotAccepted()
        {
            var email = Portal.NewId("coach") + "@example.test";
            var coachId = Db.AddUser(email, 100);
            var coach = Portal.SignIn(email, "Secret123!");
            var invited = Portal.NewId("nobody") + "@example.test";
            Assert.True((bool)Json(coach.Post("User/Invite", "email", invited, "firstname", "No", "lastname", "Account"))["success"]);
            var code = (string)Db.Scalar("SELECT Id FROM PendingUserInviteds WHERE UserEmail = @p0", invited);
            // The invite itself succeeds, but accepting it reports that no account exists, no
            // coach assignment is made, and the coach's own list page still loads.
            Assert.Contains("does not exist", Portal.Client().Get("Account/Accept?Code=" + code).Text());
            Assert.Equal(0L, Count("SELECT COUNT(*) FROM CoachAssigns WHERE CoachId = @p0", coachId));
            Assert.Equal(HttpStatusCode.OK, coach.Get("User/CoachIndex").StatusCode);
        }
    }
}

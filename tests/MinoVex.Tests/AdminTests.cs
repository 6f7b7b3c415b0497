/*
 * The admin pages: profile, activities, troubleshooting, coaches, the scheduler's routine mails and
 * the file assets, each used as the signed-in admin (or refused to a coach) over HTTP.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MinoVex.Tests
{
    public class AdminTests
    {
        static string AddActivity(string userId, int type, string title, DateTime start, bool deleted = false)
        {
            var id = Portal.NewId("act");
            Db.Execute("INSERT INTO Activities (Id, UserId, Type, Title, StartTime, EndTime, Seconds, IsDeleted, DateCreated, DateModified) " +
                       "VALUES (@p0, @p1, @p2, @p3, @p4, @p4, 600, @p5, UTC_TIMESTAMP(3), UTC_TIMESTAMP(3))", id, userId, type, title, start, deleted);
            return id;
        }

        /// <summary>
        /// Posts DataTables' server-side fields as jQuery sends them; a column written "#Name" is not
        /// searchable. Sorts on the first column unless extra says otherwise.
        /// </summary>
        static JObject Table(HttpClient client, string url, string search, string columns, params string[] extra)
        {
            // The server echoes draw back, which the sort check reads as 7; start 0 and length 10
            // ask for the first page of ten rows, so a search token has to narrow the table to ten
            // rows or fewer for every expected row to come back.
            var form = new List<string> { "draw", "7", "start", "0", "length", "10", "search[value]", search, "search[regex]", "false" };
            // Each name gives a pair of columns[i] fields: for example "Title,#Type" sends
            // columns[0][data] Title, searchable true, and columns[1][data] Type, searchable
            // false.
            var names = columns.Split(',');
            for (int i = 0; i < names.Length; i++)
                form.AddRange(new[] { "columns[" + i + "][data]", names[i].TrimStart('#'), "columns[" + i + "][searchable]", names[i].StartsWith("#") ? "false" : "true" });
            // extra is a flat list of alternating names and values, so this Contains finds the
            // name among them; when a caller gives its own order[0] the default pair is left out
            // rather than sent twice.
            if (!extra.Contains("order[0][column]"))
                form.AddRange(new[] { "order[0][column]", "0", "order[0][dir]", "asc" });
            form.AddRange(extra);
            // The form list is handed to Post as alternating field names and values.
            var response = client.Post(url, form.ToArray());
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return JObject.Parse(response.Text());
        }

        static string[] Column(JObject table, string name)
        {
            // Picks one property from every row of data, in the order the server sent the rows.
            return table["data"].Select(row => (string)row[name]).ToArray();
        }

        /// <summary>The sink's messages to one address with one subject (the sink writes as it answers).</summary>
        static List<string> MailsTo(string email, string subject)
        {
            // Tries eleven times in all (tries 0 to 10) with 200 ms pauses, about two seconds,
            // because the mail can land after the HTTP reply; when nothing arrives it returns the
            // empty list, so the caller's Single or Assert.Single fails instead of waiting
            // forever.
            for (int tries = 0; ; tries++)
            {
                // A message matches when the address and the subject line both appear anywhere in
                // its text.
                var found = Portal.Mails().Where(m => m.Contains(email) && m.Contains("Subject: " + subject)).ToList();
                if (found.Count > 0 || tries == 10)
                    return found;
                Thread.Sleep(200);
            }
        }

        [Fact]
        public void MyProfileShowsTheSignedInUser()
        {
            var page = Portal.Admin().Get("Home/MyProfile");
            Assert.Equal(HttpStatusCode.OK, page.StatusCode);
            Assert.Contains(Portal.AdminEmail, page.Text());
        }

        [Fact]
        public void HomeActivitiesListsThisMonthsActivities()
        {
            var user = Db.AddUser();
            // Every title carries a fresh token so that searching for it singles out this test's
            // rows among all the others in the shared database.
            var token = Portal.NewId("month");
            var now = DateTime.UtcNow;
            AddActivity(user, 1, token + " now", now);
            // The last day of the month before: on 15 March, new DateTime(year, 3, 1).AddDays(-1)
            // gives the last day of February, which is outside the current month however late in
            // the month the test runs.
            AddActivity(user, 1, token + " last month", new DateTime(now.Year, now.Month, 1).AddDays(-1));

            var admin = Portal.Admin();
            Assert.Equal(HttpStatusCode.OK, admin.Get("Home/Activities").StatusCode);
            // Only the "now" row may come back: the last-month row matches the token too but falls
            // outside this month.
            Assert.Equal(new[] { token + " now" }, Column(Table(admin, "Home/ActivityRowJSON", token, "Title,UserId"), "Title"));
        }

        [Fact]
        public void ActivityTableAppliesDateRangeTypeFilterSearchAndSort()
        {
            var user = Db.AddUser();
            var token = Portal.NewId("tbl");
            var now = DateTime.UtcNow;
            // alpha and beta share a start time, so their order comes only from the requested sort
            // on Title.
            AddActivity(user, 1, token + " alpha", now.AddHours(-1));
            AddActivity(user, 1, token + " beta", now.AddHours(-1));
            AddActivity(user, 2, token + " gamma", now.AddHours(-1));         // other type
            AddActivity(user, 1, token + " delta", now.AddDays(-10));         // before the range
            AddActivity(user, 1, token + " epsilon", now.AddHours(-1), true); // deleted
            AddActivity(user, 1, "unrelated " + user, now.AddHours(-1));      // no search match

            var admin = Portal.Admin();
            var page = admin.Get("Activity/Index");
            Assert.Equal(HttpStatusCode.OK, page.StatusCode);
            // The page renders the filter input whose name the row request sends back in
            // Filters[0][Name].
            Assert.Contains("name='Activity Type_filter'", page.Text());

            // Type and StartTime are marked unsearchable so the token hits only Title and UserId;
            // the filter keeps type 1, and the range from two days back to today drops delta,
            // which started ten days ago.
            var table = Table(admin, "Activity/ActivityRowJSON", token, "Title,#Type,#StartTime,UserId",
                "order[0][column]", "0", "order[0][dir]", "desc",
                "Filters[0][Name]", "Activity Type_filter", "Filters[0][Value]", "1",
                "ContextData[StartDate]", now.AddDays(-2).ToString("yyyy-MM-dd"), "ContextData[EndDate]", now.ToString("yyyy-MM-dd"));
            // The draw value the Table helper sent comes back unchanged.
            Assert.Equal(7, (int)table["draw"]);
            // Of the six rows, gamma goes to the type filter, delta to the date range, epsilon as
            // deleted and the unrelated row to the search, leaving alpha and beta.
            Assert.Equal(2, (int)table["recordsFiltered"]);
            // Column 0 is Title and the order is desc, so beta comes before alpha.
            Assert.Equal(new[] { token + " beta", token + " alpha" }, Column(table, "Title"));
            // DataTables' default: every column searchable, numbers and dates too
            Assert.Equal(2, (int)Table(admin, "Activity/ActivityRowJSON", token, "Title,Type,StartTime,Seconds,UserId",
                "Filters[0][Name]", "Activity Type_filter", "Filters[0][Value]", "1",
                "ContextData[StartDate]", now.AddDays(-2).ToString("yyyy-MM-dd"), "ContextData[EndDate]", now.ToString("yyyy-MM-dd"))["recordsFiltered"]);
        }

        [Fact]
        public void IncompleteActivitiesListsThoseWithoutSensorData()
        {
            var email = Portal.NewId("incomplete") + "@example.test";
            var user = Db.AddUser(email);
            var token = Portal.NewId("inc");
            var bare = AddActivity(user, 0, token + " bare", DateTime.UtcNow);
            var withData = AddActivity(user, 0, token + " with data", DateTime.UtcNow);
            // One sensor row is enough to keep an activity off the incomplete list, so only the
            // bare activity should be listed.
            Db.Execute("INSERT INTO BleDatas (Id, ActivityId, DateCreated) VALUES (@p0, @p1, UTC_TIMESTAMP(3))", Portal.NewId("ble"), withData);

            var admin = Portal.Admin();
            Assert.Equal(HttpStatusCode.OK, admin.Get("Troubleshooting/IncompleteActivities").StatusCode);
            var table = Table(admin, "Troubleshooting/IncompleteActivityRowJSON", token, "Title,UserEmail,#Type");
            // Rows carry Id although no Id column was requested.
            Assert.Equal(new[] { bare }, Column(table, "Id"));
            // The row shows the owning user's email, here the address the user was created with.
            Assert.Equal(email, (string)table["data"][0]["UserEmail"]);
        }

        [Fact]
        public void DeletedActivitiesAreListedAndRestored()
        {
            var user = Db.AddUser();
            var token = Portal.NewId("del");
            var deleted = AddActivity(user, 0, token + " deleted", DateTime.UtcNow, true);
            var twin = AddActivity(user, 0, token + " deleted", DateTime.UtcNow, true); // same title, same day

            var admin = Portal.Admin();
            Assert.Equal(HttpStatusCode.OK, admin.Get("Troubleshooting/DeletedActivities").StatusCode);
            // Both ids are sorted on both sides because the two rows share a title and the Title
            // sort cannot fix which comes first.
            Assert.Equal(new[] { deleted, twin }.OrderBy(id => id), Column(Table(admin, "Troubleshooting/DeletedActivityRowJSON", token, "Title,UserEmail"), "Id").OrderBy(id => id));

            admin.Get("Troubleshooting/RestoreActivity?ids=" + deleted); // a link restores nothing
            Assert.True(Convert.ToBoolean(Db.Scalar("SELECT IsDeleted FROM Activities WHERE Id = @p0", deleted)));
            // ids is sent twice, once per activity, so a single post restores both.
            var restore = JObject.Parse(admin.Post("Troubleshooting/RestoreActivity", "ids", deleted, "ids", twin).Text());
            Assert.Equal(0, (int)restore["count"]);
            Assert.False(Convert.ToBoolean(Db.Scalar("SELECT IsDeleted FROM Activities WHERE Id = @p0", deleted)));
            Assert.False(Convert.ToBoolean(Db.Scalar("SELECT IsDeleted FROM Activities WHERE Id = @p0", twin)));
            // Once restored, neither activity is listed as deleted any more.
            Assert.Empty(Table(admin, "Troubleshooting/DeletedActivityRowJSON", token, "Title,UserEmail")["data"]);
        }

        [Fact]
        public void CoachIndexCountsEachCoachsUsers()
        {
            // accessLevel 100 is the coach level.
            var coach = Db.AddUser(accessLevel: 100);
            Db.AssignCoach(coach, Db.AddUser());
            Db.AssignCoach(coach, Db.AddUser());

            var admin = Portal.Admin();
            var page = admin.Get("Coach/Index");
            Assert.Equal(HttpStatusCode.OK, page.StatusCode);
            Assert.Contains("name='Gender_filter'", page.Text());
            // Searching for the coach's id finds it because Db.AddUser's default email is the id
            // followed by @example.test, as the details page check relies on; AttachedUsers is
            // marked unsearchable.
            var table = Table(admin, "Coach/RowJSON", coach, "LastName,Email,#AttachedUsers");
            // The count comes back as the string "2", one for each assignment made above.
            Assert.Equal(new[] { "2" }, Column(table, "AttachedUsers"));
        }

        [Fact]
        public void CoachDetailsListsTheCoachsUsers()
        {
            var coach = Db.AddUser(accessLevel: 100);
            var athlete = Db.AddUser();
            Db.AssignCoach(coach, athlete);
            // An assignment to the shared coach shows that the list keeps only users of the coach
            // named in ContextData[UserId].
            Db.AssignCoach(Portal.CoachId, Db.AddUser());
            AddActivity(athlete, 0, "details run", DateTime.UtcNow);

            var admin = Portal.Admin();
            var page = admin.Get("Coach/Details/" + coach);
            Assert.Equal(HttpStatusCode.OK, page.StatusCode);
            Assert.Contains(coach + "@example.test", page.Text());
            // The search is empty; ContextData[UserId] alone picks whose users are listed.
            var table = Table(admin, "Coach/CoachAssignRowJSON", "", "FirstName,LastName,Email", "ContextData[UserId]", coach);
            Assert.Equal(new[] { athlete }, Column(table, "Id"));
            // LastActivityDate is filled from the activity added for the athlete.
            Assert.NotNull((string)table["data"][0]["LastActivityDate"]);
        }

        [Fact]
        public void UpdateCoachDetailsSavesTheCoach()
        {
            var coach = Db.AddUser(accessLevel: 100);
            var email = Portal.NewId("renamed") + "@example.test";
            var result = Portal.Admin().Post("Coach/UpdateCoachDetails", "Id", coach, "Title", "Head coach", "Description", "Hills",
                "FirstName", "Renata", "LastName", "Renamed", "Email", email);
            Assert.True((bool)JObject.Parse(result.Text())["success"]);
            // CONCAT_WS joins the four fields with single spaces; Description is not checked.
            Assert.Equal("Renata Renamed " + email + " Head coach",
                Db.Scalar("SELECT CONCAT_WS(' ', FirstName, LastName, Email, Title) FROM Users WHERE Id = @p0", coach));
        }

        [Fact]
        public void UpdateCoachDetailsRefusesAnEmptyFirstNameAndABadEmail()
        {
            var coach = Db.AddUser(accessLevel: 100);
            // A first name of only whitespace counts as missing, and a malformed email is reported
            // with the same message as a missing one.
            var result = JObject.Parse(Portal.Admin().Post("Coach/UpdateCoachDetails", "Id", coach, "FirstName", " ", "LastName", "Kept",
                "Email", "not-an-email").Text());
            Assert.False((bool)result["success"]);
            Assert.Equal(new[] { "No first name was provided.", "No email was provided." }, result["errors"].Select(e => (string)e));
            // LastName still equals the id it was created with, so none of the posted fields were
            // saved once validation failed.
            Assert.Equal(coach, Db.Scalar("SELECT LastName FROM Users WHERE Id = @p0", coach));
        }

        [Fact]
        public void UnassignUsersRemovesTheAssignment()
        {
            var coach = Db.AddUser(accessLevel: 100);
            var athlete = Db.AddUser();
            Db.AssignCoach(coach, athlete);

            var result = JObject.Parse(Portal.Admin().Post("Coach/UnassignUsers", "ids", athlete, "coachId", coach).Text());
            Assert.Equal(0, (int)result["failedUsers"]);
            // The users map is keyed by full name, which for Db.AddUser's defaults is "Test"
            // followed by the id.
            Assert.True((bool)result["users"]["Test " + athlete]);
            // COUNT(*) comes back as a 64-bit number, hence the conversion before comparing with
            // 0L.
            Assert.Equal(0L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM CoachAssigns WHERE CoachId = @p0", coach)));
        }

        [Fact]
        public void DisableAndEnableACoach()
        {
            var coach = Db.AddUser(accessLevel: 100);
            var admin = Portal.Admin();

            Assert.Equal(0, (int)JObject.Parse(admin.Post("Coach/Disable", "id", coach).Text())["failedUsers"]);
            // Disable clears isEnabled and Enable below sets it again, each reporting no failed
            // users.
            Assert.False(Convert.ToBoolean(Db.Scalar("SELECT isEnabled FROM Users WHERE Id = @p0", coach)));

            Assert.Equal(0, (int)JObject.Parse(admin.Post("Coach/Enable", "id", coach).Text())["failedUsers"]);
            Assert.True(Convert.ToBoolean(Db.Scalar("SELECT isEnabled FROM Users WHERE Id = @p0", coach)));
        }

        [Fact]
        public void SendEmailWithMarkupReachesTheCoach()
        {
            var email = Portal.NewId("mailed") + "@example.test";
            var coach = Db.AddUser(email, 100);
            var subject = Portal.NewId("subject");
            var admin = Portal.Admin();

            // The message holds HTML tags, which must reach the mail unescaped.
            var result = admin.Post("Coach/SendEmail", "coachid", coach, "subject", subject, "message", "Keep <b>going</b>");
            Assert.True((bool)JObject.Parse(result.Text())["success"]);
            Assert.Contains("Keep <b>going</b>", MailsTo(email, subject).Single());
            // The second route takes userId rather than coachid; its own subject keeps the two
            // mails apart for MailsTo.
            result = admin.Post("User/SendEmail", "userId", coach, "subject", subject + "-user", "message", "Well <i>done</i>");
            Assert.True((bool)JObject.Parse(result.Text())["success"]);
            Assert.Contains("Well <i>done</i>", MailsTo(email, subject + "-user").Single());
        }

        [Fact]
        public void RoutineExpiredCheckMailsTheCoachOfWhatEndedInTheLastDay()
        {
            var email = Portal.NewId("sched") + "@example.test";
            var coach = Db.AddUser(email, 100);
            var token = Portal.NewId("exp");
            var now = DateTime.UtcNow;
            // Makes a routine of the coach whose name is the token plus the suffix, and returns
            // its id.
            Func<string, string> routine = name =>
            {
                var id = Portal.NewId("routine");
                Db.Execute("INSERT INTO Routines (Id, CoachId, Name, DateCreated, DateModified) VALUES (@p0, @p1, @p2, UTC_TIMESTAMP(3), UTC_TIMESTAMP(3))", id, coach, token + name);
                return id;
            };
            // Adds an item that runs for three days and ends at end; its instruction is the token
            // plus the suffix.
            Action<string, string, int, DateTime> item = (routineId, instruction, type, end) =>
                Db.Execute("INSERT INTO RoutineItems (Id, RoutineId, Instruction, ActivityType, StartDate, EndDate, DateCreated, DateModified) " +
                           "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, UTC_TIMESTAMP(3), UTC_TIMESTAMP(3))", Portal.NewId("item"), routineId, token + instruction, type, end.AddDays(-3), end);
            // done's only item ended an hour ago; open has items that ended two hours and two days
            // ago and one that ends tomorrow; the reminders routine has a type 8 item that ended
            // an hour ago.
            var done = routine("-done");
            item(done, "-last", 1, now.AddHours(-1));
            var open = routine("-open");
            item(open, "-first", 2, now.AddHours(-2));
            item(open, "-old", 2, now.AddDays(-2));
            item(open, "-next", 2, now.AddDays(1));
            item(routine("-reminders"), "-remind", 8, now.AddHours(-1));

            // No one signs in for this call: the scheduler is let in by the auth form field alone.
            var response = Portal.Client().Post("Home/RoutineExpiredCheck", "auth", "local-scheduler-key");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.True((bool)JObject.Parse(response.Text())["s"]);

            // Each expected mail comes once: the items that ended within the last day get an
            // activity mail, the routine whose last item is over gets a routine mail, and the type
            // 8 item is reported under a generic reminder subject.
            Assert.Single(MailsTo(email, "Activity " + token + "-last has finished"));
            Assert.Single(MailsTo(email, "Activity " + token + "-first has finished"));
            Assert.Single(MailsTo(email, "Routine " + token + "-done has ended"));
            Assert.Single(MailsTo(email, "An exercise reminder has finished"));
            // The item that ended two days ago is outside the one-day window, and open still has
            // an item ahead, so neither is mailed.
            Assert.Empty(Portal.Mails().Where(m => m.Contains(token + "-old") || m.Contains(token + "-open has ended")));
        }

        [Fact]
        public void RoutineExpiredCheckRefusesAWrongKey()
        {
            var response = Portal.Client().Post("Home/RoutineExpiredCheck", "auth", "wrong-key");
            // A wrong key gets 400 and the reason in m.
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            Assert.Equal("Invalid Authentication Key", (string)JObject.Parse(response.Text())["m"]);
        }

        [Fact]
        public void FilesAreUploadedCheckedAndSearchedInTheAssetsContainer()
        {
            var admin = Portal.Admin();
            var stem = Portal.NewId("asset");
            // Uploads three bytes as the multipart field file under the given name and returns the
            // parsed reply.
            Func<string, JObject> upload = name =>
            {
                var content = new MultipartFormDataContent();
                content.Add(new ByteArrayContent(new byte[] { 1, 2, 3 }), "file", name);
                var response = admin.PostAsync("File/Upload", content).Result;
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                return JObject.Parse(response.Text());
            };

            upload(stem.ToUpper() + ".TXT"); // the first upload makes the container, which Check expects
            // For a name not in the container Check answers the bare text true.
            Assert.Equal("true", admin.Post("File/Check", "fileName", stem + "-other.txt").Text());
            var second = upload(stem + ".txt"); // same name in other case: replaces the first
            Assert.True((bool)second["success"]);
            // The stored blob takes the lower-case name of the second upload under the assets
            // path.
            Assert.EndsWith("/assets/" + stem + ".txt", (string)second["fileUri"]);
            // Check matches names case-insensitively: the upper-case name finds the lower-case
            // blob and answers the JSON string "File Exists".
            Assert.Equal("\"File Exists\"", admin.Post("File/Check", "fileName", stem.ToUpper() + ".txt").Text());

            // q matches case-insensitively, and fileTypes is a comma list whose entries may have
            // spaces, a leading dot or not, and any case, so "png, .TXT" still finds the .txt
            // file.
            var found = JArray.Parse(admin.Post("File/Search", "q", stem.ToUpper(), "fileTypes", "png, .TXT").Text());
            // Only one entry is listed, as the second upload replaced the upper-case first.
            Assert.Equal(new[] { stem + ".txt" }, found.Select(f => (string)f["Name"]));
            // With .png as the only type the text file is filtered out.
            Assert.Empty(JArray.Parse(admin.Post("File/Search", "q", stem, "fileTypes", ".png").Text()));
        }

        [Fact]
        public void CoachIsKeptOffTheAdminPages()
        {
            var coach = Portal.Coach();
            // Each admin page sends the coach a 302 to the User page instead of serving it.
            foreach (var page in new[] { "Troubleshooting/IncompleteActivities", "Troubleshooting/DeletedActivities", "Coach/Index", "Coach/Details/" + Portal.CoachId, "Home/Activities" })
            {
                var response = coach.Get(page);
                Assert.Equal(HttpStatusCode.Found, response.StatusCode);
                Assert.EndsWith("/User", response.Headers.Location.ToString());
            }
            // This row endpoint redirects the coach to the login page rather than to User.
            var rows = coach.Post("Activity/ActivityRowJSON", "draw", "1", "length", "10", "search[value]", "");
            Assert.Equal(HttpStatusCode.Found, rows.StatusCode);
            Assert.Contains("/Account/Login", rows.Headers.Location.ToString());
            // The troubleshooting row endpoints refuse the coach with 403.
            foreach (var table in new[] { "Troubleshooting/IncompleteActivityRowJSON", "Troubleshooting/DeletedActivityRowJSON" })
                Assert.Equal(HttpStatusCode.Forbidden, coach.Post(table, "draw", "1", "length", "10", "search[value]", "", "columns[0][data]", "Title", "order[0][column]", "0", "order[0][dir]", "asc").StatusCode);
            var deleted = AddActivity(Db.AddUser(), 0, "deleted", DateTime.UtcNow, true);
            // Restoring is refused too, and the row stays deleted.
            Assert.Equal(HttpStatusCode.Forbidden, coach.Post("Troubleshooting/RestoreActivity", "ids", deleted).StatusCode);
            Assert.True(Convert.ToBoolean(Db.Scalar("SELECT IsDeleted FROM Activities WHERE Id = @p0", deleted)));
        }
    }
}

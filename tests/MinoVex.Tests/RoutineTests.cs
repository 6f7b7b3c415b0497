/*
 * The coach's routine pages: list, create and edit with items, duplicate, delete, assign, and the
 * progress page with its tables, used as the seeded coach over HTTP.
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
    /// <summary>
    /// Each test arranges rows straight into the database with fresh ids, then drives the portal
    /// over HTTP as the seeded coach and checks both the answers and the rows left behind; fresh
    /// ids keep tests from seeing each other's data in the shared database.
    /// </summary>
    public class RoutineTests
    {
        /// <summary>A routine with one item per type (ids routineId-0, -1, ...), each open from two days ago to two days ahead.</summary>
        static string AddRoutine(string coachId, string name, int category, params int[] itemTypes)
        {
            var id = Portal.NewId("r");
            Db.Execute("INSERT INTO Routines (Id, CoachId, Name, Description, Category, DateCreated, DateModified) VALUES (@p0, @p1, @p2, 'd', @p3, UTC_TIMESTAMP(3), UTC_TIMESTAMP(3))",
                id, coachId, name, category);
            // Item i gets id routineId-i and Order i, with a date window from two days before to
            // two days after the current UTC time.
            for (int i = 0; i < itemTypes.Length; i++)
                Db.Execute("INSERT INTO RoutineItems (Id, RoutineId, Instruction, Setting, ActivityType, `Order`, StartDate, EndDate, DateCreated, DateModified) " +
                           "VALUES (@p0, @p1, @p2, 's', @p3, @p4, @p5, @p6, UTC_TIMESTAMP(3), UTC_TIMESTAMP(3))",
                    id + "-" + i, id, "step " + i, itemTypes[i], i, DateTime.UtcNow.AddDays(-2), DateTime.UtcNow.AddDays(2));
            return id;
        }

        static string Assign(string routineId, string userId)
        {
            var id = Portal.NewId("ra");
            Db.Execute("INSERT INTO RoutineAssigns (Id, RoutineId, UserId, DateCreated, DateModified) VALUES (@p0, @p1, @p2, UTC_TIMESTAMP(3), UTC_TIMESTAMP(3))", id, routineId, userId);
            return id;
        }

        static void AddActivity(string userId, string routineItemId, DateTime start)
        {
            // Each activity is of Type 0, lasts ten minutes (600 seconds) from start, and may pass
            // a null routineItemId for an activity tied to no item.
            Db.Execute("INSERT INTO Activities (Id, UserId, Type, Title, StartTime, EndTime, Seconds, RoutineItemId, DateCreated, DateModified) " +
                       "VALUES (@p0, @p1, 0, 'done', @p2, @p3, 600, @p4, UTC_TIMESTAMP(3), UTC_TIMESTAMP(3))",
                Portal.NewId("act"), userId, start, start.AddMinutes(10), routineItemId);
        }

        static long Count(string sql, params object[] args)
        {
            // COUNT(*) results come back boxed; Convert.ToInt64 unboxes them so tests compare
            // against long literals like 0L.
            return Convert.ToInt64(Db.Scalar(sql, args));
        }

        /// <summary>Posts a row-JSON request as tables.js does, sorted on the one column given.</summary>
        static JObject Rows(HttpClient client, string action, string column, params string[] extra)
        {
            // Mirrors a DataTables request: draw 1, first page of up to 50 rows, one searchable
            // column sorted ascending.
            var form = new List<string> { "draw", "1", "start", "0", "length", "50", "columns[0][data]", column, "columns[0][searchable]", "true", "order[0][column]", "0", "order[0][dir]", "asc" };
            // An empty search is added only when the caller passes none, so the form never carries
            // two search[value] fields.
            if (!extra.Contains("search[value]"))
                form.AddRange(new[] { "search[value]", "" });
            form.AddRange(extra);
            var response = client.Post("Routine/" + action, form.ToArray());
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return JObject.Parse(response.Text());
        }

        static string[] Users(HttpClient client, string action, string routineId)
        {
            // Lists one routine's users, sorted on Username, and keeps only each row's UserId.
            return Rows(client, action, "Username", "ContextData[RoutineId]", routineId)["data"].Select(r => (string)r["UserId"]).ToArray();
        }

        static string Shown(string page, string id)
        {
            // Captures the text after the element with that id up to the next '<'; on a failed
            // match Groups[1].Value is empty, so a missing element reads as "". For example, <span
            // id="users-completed">1</span> gives "1".
            return Regex.Match(page, "id=\"" + id + "\">([^<]*)<").Groups[1].Value;
        }

        static JObject Json(HttpResponseMessage response)
        {
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return JObject.Parse(response.Text());
        }

        [Fact]
        public void ListShowsTheCoachsRoutinesWithCounts()
        {
            var name = Portal.NewId("list");
            var routine = AddRoutine(Portal.CoachId, name, 0, 0, 1);
            Assign(routine, Db.AddUser());
            // A second coach's routine also matches the search on name, so the Single below proves
            // the list holds only the signed-in coach's routines.
            AddRoutine(Db.AddUser(accessLevel: 100), name + " other", 0, 0);

            var coach = Portal.Coach();
            Assert.Equal(HttpStatusCode.OK, coach.Get("Routine/Index").StatusCode);
            Assert.Contains("Routine/RowJSON", coach.Get("Routine/List").Text());
            // Two items were added and one user assigned, so the row should report 2 and 1.
            var row = Rows(coach, "RowJSON", "Name", "search[value]", name)["data"].Single();
            Assert.Equal(routine, (string)row["Id"]);
            Assert.Equal(2, (int)row["RoutineItemCount"]);
            Assert.Equal(1, (int)row["AssignedUsers"]);
        }

        [Fact]
        public void ListSearchAsThePagePostsItFindsTheRoutine()
        {
            var name = Portal.NewId("search");
            var routine = AddRoutine(Portal.CoachId, name, 0, 0);
            var coach = Portal.Coach();
            // The form is built from the list page's own markup, using the data-columns names and
            // each header's data-searchable flag, so the request carries the same column set the
            // page would send; headers[i] is paired with columns[i] by position.
            var table = Regex.Match(coach.Get("Routine/List").Text(), "<table id=\"routines\".*?</table>", RegexOptions.Singleline).Value;
            var columns = Regex.Match(table, "data-columns=\"([^\"]*)\"").Groups[1].Value.Split(',');
            var headers = Regex.Matches(table, "<th( [^>]*)?>").Cast<Match>().Select(m => m.Value).ToArray();
            var form = new List<string> { "draw", "1", "start", "0", "length", "50", "search[value]", name, "order[0][column]", "1", "order[0][dir]", "asc" };
            for (int i = 0; i < columns.Length; i++)
                form.AddRange(new[] { "columns[" + i + "][data]", columns[i], "columns[" + i + "][searchable]", headers[i].Contains("data-searchable=\"false\"") ? "false" : "true" });
            Assert.Equal(routine, (string)Json(coach.Post("Routine/RowJSON", form.ToArray()))["data"].Single()["Id"]);
        }

        [Fact]
        public void CreateSavesTheRoutineWithItsItemsInOrder()
        {
            var coach = Portal.Coach();
            Assert.Contains("action=\"/Routine/CreateUpdate\"", coach.Get("Routine/Create").Text());

            var name = Portal.NewId("create");
            // An empty Id means create; RoutineItems.Index lists keys a and b, and the asserts
            // below expect that order to become Order 0 and 1.
            var answer = Json(coach.Post("Routine/CreateUpdate", "Id", "", "Name", name, "Description", "d", "Category", "0",
                "RoutineItems.Index", "a", "RoutineItems[a].Instruction", "Run", "RoutineItems[a].Setting", "5k", "RoutineItems[a].ActivityType", "0",
                "RoutineItems[a].StartDate", "2024-01-01T10:00:00", "RoutineItems[a].EndDate", "2024-01-02T10:00:00",
                "RoutineItems.Index", "b", "RoutineItems[b].Instruction", "Walk", "RoutineItems[b].Setting", "1h", "RoutineItems[b].ActivityType", "2",
                "RoutineItems[b].StartDate", "2024-01-01T10:00:00", "RoutineItems[b].EndDate", "2024-01-02T10:00:00"));
            Assert.True((bool)answer["Success"]);
            var id = (string)answer["RoutineId"];
            Assert.Equal(Portal.CoachId, Db.Scalar("SELECT CoachId FROM Routines WHERE Id = @p0 AND Name = @p1", id, name));
            // The Walk item, posted second, must be stored with Order 1 and be the second id in
            // RoutineItemIds.
            Assert.Equal(answer["RoutineItemIds"][1].ToString(), Db.Scalar("SELECT Id FROM RoutineItems WHERE RoutineId = @p0 AND Instruction = 'Walk' AND `Order` = 1", id));

            var page = coach.Get("Routine/Details/" + id).Text();
            Assert.Contains(name, page);
            Assert.Contains("value=\"Walk\"", page);
        }

        [Fact]
        public void CreateUpdateAnswersWarningsAndSavesNothing()
        {
            var name = Portal.NewId("warn");
            // Name is empty, Description is only a space, and the item has an empty Instruction
            // with Order 4; the item's Setting carries the fresh name so the count below can prove
            // no item row was written.
            var answer = Json(Portal.Coach().Post("Routine/CreateUpdate", "Id", "", "Name", "", "Description", " ",
                "RoutineItems.Index", "a", "RoutineItems[a].Order", "4", "RoutineItems[a].Instruction", "", "RoutineItems[a].Setting", name));
            Assert.False((bool)answer["Success"]);
            // Three warnings are expected in this order, and the item warning quotes the posted
            // Order, 4.
            Assert.Equal(new[] { "No name was provided.", "No description was provided.", "No instruction was provided for activity 4." },
                answer["Warnings"].Select(w => (string)w).ToArray());
            Assert.Equal(0L, Count("SELECT COUNT(*) FROM RoutineItems WHERE Setting = @p0", name));
        }

        [Fact]
        public void UpdateChangesKeepsAddsAndRemovesItems()
        {
            var routine = AddRoutine(Portal.CoachId, "before", 0, 0, 1);
            // i0 edits item -0; i1 posts fields but is left out of RoutineItems.Index, and the
            // asserts expect item -1 deleted; "new" has no Id and is added; x names an id not on
            // the routine, which only adds a warning while the save still succeeds.
            var answer = Json(Portal.Coach().Post("Routine/CreateUpdate", "Id", routine, "Name", "after", "Description", "d2", "Category", "0", "Difficulty", "3",
                "RoutineItems.Index", "i0", "RoutineItems[i0].Id", routine + "-0", "RoutineItems[i0].Instruction", "Run far", "RoutineItems[i0].Setting", "10k",
                "RoutineItems[i0].StartDate", "2024-01-01T10:00:00", "RoutineItems[i0].EndDate", "2024-01-02T10:00:00",
                "RoutineItems[i1].Id", routine + "-1", "RoutineItems[i1].Instruction", "unticked",
                "RoutineItems.Index", "new", "RoutineItems[new].Instruction", "Walk", "RoutineItems[new].Setting", "1h", "RoutineItems[new].ActivityType", "2",
                "RoutineItems.Index", "x", "RoutineItems[x].Id", "no-such-item", "RoutineItems[x].Instruction", "x", "RoutineItems[x].Setting", "x"));
            Assert.True((bool)answer["Success"]);
            Assert.Contains("did not exist on the routine", (string)answer["Warnings"][0]);

            Assert.Equal("after|d2|3", Db.Scalar("SELECT CONCAT(Name, '|', Description, '|', Difficulty) FROM Routines WHERE Id = @p0", routine));
            Assert.Equal("Run far", Db.Scalar("SELECT Instruction FROM RoutineItems WHERE Id = @p0", routine + "-0"));
            Assert.Equal(0L, Count("SELECT COUNT(*) FROM RoutineItems WHERE Id = @p0", routine + "-1"));
            Assert.Equal(1L, Count("SELECT COUNT(*) FROM RoutineItems WHERE RoutineId = @p0 AND Instruction = 'Walk'", routine));
            // The removed item is recorded in DeletedItems with the routine as its owner.
            Assert.Equal(1L, Count("SELECT COUNT(*) FROM DeletedItems WHERE ObjectType = 'RoutineItem' AND ObjectId = @p0 AND OwnerId = @p1", routine + "-1", routine));
        }

        [Fact]
        public void DuplicateCopiesTheRoutineAndItsItemsWithoutAssignments()
        {
            var name = Portal.NewId("dup");
            // Three items and one assignment make the copy's item order and missing assignment
            // checkable.
            var routine = AddRoutine(Portal.CoachId, name, 0, 0, 1, 2);
            Assign(routine, Db.AddUser());

            Assert.Equal("true", Portal.Coach().Post("Routine/Duplicate", "id", routine).Text());
            // The copy is found by having the same name and coach but a different id; if none
            // exists, Scalar returns null and the checks below run against a null id.
            var copy = (string)Db.Scalar("SELECT Id FROM Routines WHERE Name = @p0 AND Id <> @p1 AND CoachId = @p2", name, routine, Portal.CoachId);
            Assert.Equal(0L, Count("SELECT COUNT(*) FROM RoutineAssigns WHERE RoutineId = @p0", copy));
            Assert.Equal("step 0,step 1,step 2", Db.Scalar("SELECT GROUP_CONCAT(Instruction ORDER BY `Order`) FROM RoutineItems WHERE RoutineId = @p0", copy));
        }

        [Fact]
        public void DeleteRemovesTheRoutineWithItsItemsAndAssignments()
        {
            var routine = AddRoutine(Portal.CoachId, "delete", 0, 0, 1);
            var user = Db.AddUser();
            Assign(routine, user);

            Assert.Equal("true", Portal.Coach().Post("Routine/Delete", "id", routine).Text());
            // The three counts are added, so any leftover routine, item or assignment row makes
            // the sum non-zero.
            Assert.Equal(0L, Count("SELECT (SELECT COUNT(*) FROM Routines WHERE Id = @p0) + (SELECT COUNT(*) FROM RoutineItems WHERE RoutineId = @p0) + (SELECT COUNT(*) FROM RoutineAssigns WHERE RoutineId = @p0)", routine));
            // The DeletedItems row for the routine carries the assigned user as its owner.
            Assert.Equal(1L, Count("SELECT COUNT(*) FROM DeletedItems WHERE ObjectType = 'Routine' AND ObjectId = @p0 AND OwnerId = @p1", routine, user));
        }

        [Fact]
        public void AttachmentAssignsOnlyTheCoachsUsersAndTakesBack()
        {
            var routine = AddRoutine(Portal.CoachId, "assign", 0, 0);
            var mine = Db.AddUser();
            Db.AssignCoach(Portal.CoachId, mine);
            var coach = Portal.Coach();
            // Only after AssignCoach does the details page offer this user as an option.
            Assert.Contains("value=\"" + mine + "\"", coach.Get("Routine/Details/" + routine).Text());

            var answer = Json(coach.Post("Routine/CreateRoutineAttachment", "userId", mine, "routineId", routine));
            Assert.True((bool)answer["Success"]);
            Assert.Equal(routine, Db.Scalar("SELECT RoutineId FROM RoutineAssigns WHERE Id = @p0 AND UserId = @p1", (string)answer["AssignId"], mine));
            // A fresh user never linked to this coach must be refused.
            Assert.False((bool)Json(coach.Post("Routine/CreateRoutineAttachment", "userId", Db.AddUser(), "routineId", routine))["Success"]);

            Assert.True((bool)Json(coach.Post("Routine/DeleteRoutineAttachment", "id", (string)answer["AssignId"]))["Success"]);
            Assert.Equal(0L, Count("SELECT COUNT(*) FROM RoutineAssigns WHERE RoutineId = @p0", routine));
        }

        [Fact]
        public void ActivitiesShowsCountsItemActivitiesAndUserTables()
        {
            // The done user has activities on both items, the half user only on item -1.
            var routine = AddRoutine(Portal.CoachId, "progress", 0, 0, 1);
            string done = Db.AddUser(), half = Db.AddUser();
            Assign(routine, done);
            Assign(routine, half);
            AddActivity(done, routine + "-0", DateTime.UtcNow);
            AddActivity(done, routine + "-1", DateTime.UtcNow);
            AddActivity(half, routine + "-1", DateTime.UtcNow);

            var coach = Portal.Coach();
            var page = coach.Get("Routine/Activities/" + routine).Text();
            Assert.Equal("1", Shown(page, "users-completed"));
            Assert.Equal("1", Shown(page, "users-not-completed"));

            var rows = Rows(coach, "ActivityRowJSON", "Title", "TableFilterID", routine + "-1", "ContextData[RoutineId]", routine)["data"];
            // UserName is "Test " plus the id, as AddUser stores them; both lists are sorted so
            // row order does not matter.
            Assert.Equal(new[] { done, half }.Select(u => "Test " + u).OrderBy(u => u), rows.Select(r => (string)r["UserName"]).OrderBy(u => u));
            Assert.Equal(new[] { done }, Users(coach, "CompletedUserRowJSON", routine));
            var notDone = Rows(coach, "NotCompletedUserRowJSON", "Username", "ContextData[RoutineId]", routine)["data"].Single();
            Assert.Equal(half, (string)notDone["UserId"]);
            // The half user finished one of two items, giving "50%".
            Assert.Equal("50%", (string)notDone["RoutineProgress"]);
        }

        [Fact]
        public void UserTablesLeaveOutRestItemsLikeTheCounts()
        {
            // Item types 0 and 7; the user has an activity only on the type-0 item, yet is
            // expected to count as completed both on the page and in the tables.
            var routine = AddRoutine(Portal.CoachId, "rest", 0, 0, 7);
            var user = Db.AddUser();
            Assign(routine, user);
            AddActivity(user, routine + "-0", DateTime.UtcNow);

            var coach = Portal.Coach();
            Assert.Equal("1", Shown(coach.Get("Routine/Activities/" + routine).Text(), "users-completed"));
            Assert.Equal(new[] { user }, Users(coach, "CompletedUserRowJSON", routine));
            Assert.Empty(Users(coach, "NotCompletedUserRowJSON", routine));
        }

        [Fact]
        public void ForwardRoutineCountsActivitiesInTheReminderWindow()
        {
            // Category 8 with one item of type 8; the active user has activities one day ago and
            // now, the idle user one five days ago, before the item's window opens two days ago.
            var routine = AddRoutine(Portal.CoachId, "forward", 8, 8);
            string active = Db.AddUser(), idle = Db.AddUser();
            Assign(routine, active);
            Assign(routine, idle);
            AddActivity(active, null, DateTime.UtcNow.AddDays(-1));
            AddActivity(active, null, DateTime.UtcNow);
            AddActivity(idle, null, DateTime.UtcNow.AddDays(-5));

            var coach = Portal.Coach();
            var page = coach.Get("Routine/Activities/" + routine).Text();
            // Expected: one completed user, one not, and a reminder-count of 2.
            Assert.Equal(new[] { "1", "1", "2" }, new[] { "users-completed", "users-not-completed", "reminder-count" }.Select(id => Shown(page, id)));
            // Only the active user's two activities fall inside the item's window; the idle user's
            // older one is left out.
            Assert.Equal(2, Rows(coach, "ActivityRowJSON", "Title", "TableFilterID", routine + "-0", "ContextData[RoutineId]", routine)["data"].Count());
            Assert.Equal(2, (int)Rows(coach, "CompletedUserRowJSON", "Username", "ContextData[RoutineId]", routine)["data"].Single()["ActivitiesCompleted"]);
            Assert.Equal("0%", (string)Rows(coach, "NotCompletedUserRowJSON", "Username", "ContextData[RoutineId]", routine)["data"].Single()["RoutineProgress"]);

            // Saved without items: no reminder window to count in
            var empty = AddRoutine(Portal.CoachId, "forward, no items", 8);
            // With no items the page must still load, and its only user is listed as completed
            // rather than not completed.
            Assign(empty, idle);
            Assert.Equal(HttpStatusCode.OK, coach.Get("Routine/Activities/" + empty).StatusCode);
            Assert.Equal(new[] { idle }, Users(coach, "CompletedUserRowJSON", empty));
            Assert.Empty(Users(coach, "NotCompletedUserRowJSON", empty));
        }

        [Fact]
        public void AnotherCoachsRoutineIsRefused()
        {
            // A second coach owns the routine and its assignment, so every call below must be
            // refused for the seeded coach.
            var other = Db.AddUser(accessLevel: 100);
            var routine = AddRoutine(other, "theirs", 0, 0);
            var assign = Assign(routine, Db.AddUser());
            var coach = Portal.Coach();

            Assert.Equal(HttpStatusCode.NotFound, coach.Get("Routine/Activities/" + routine).StatusCode);
            Assert.Contains("Routine not found.", coach.Get("Routine/Details/" + routine).Text());
            foreach (var action in new[] { "ActivityRowJSON", "CompletedUserRowJSON", "NotCompletedUserRowJSON" })
                Assert.Equal(HttpStatusCode.Found, coach.Post("Routine/" + action, "TableFilterID", routine + "-0", "ContextData[RoutineId]", routine).StatusCode);
            Assert.Contains("does not exist", Json(coach.Post("Routine/CreateUpdate", "Id", routine, "Name", "n", "Description", "d")).ToString());
            Assert.Equal("false", coach.Post("Routine/Duplicate", "id", routine).Text());
            Assert.Equal("false", coach.Post("Routine/Delete", "id", routine).Text());
            Assert.False((bool)Json(coach.Post("Routine/DeleteRoutineAttachment", "id", assign))["Success"]);
            // The routine keeps its name, its owner still has exactly one routine (no copy was
            // made) and the assignment still exists.
            Assert.Equal("theirs|1|1", Db.Scalar("SELECT CONCAT(Name, '|', (SELECT COUNT(*) FROM Routines WHERE CoachId = @p1), '|', (SELECT COUNT(*) FROM RoutineAssigns WHERE Id = @p2)) FROM Routines WHERE Id = @p0", routine, other, assign));
        }
    }
}

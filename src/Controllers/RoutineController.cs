/*
 * Serves a coach's routines through pages and JSON endpoints that list, create, edit, duplicate
 * and delete routines with their ordered items, assign routines to users, and report who has
 * finished them. Every action except List takes a User argument marked by AddUserParameter, and
 * most of them limit reads and writes to that user's Id as CoachId or to that user's Routines and
 * UserAssigns collections. The RowJSON-style actions build an IQueryable of a small nested view
 * class and pass it with the DTParameters to DataTableViewHelper.FetchRows, then return the result
 * as JSON. A user counts as having completed a routine when they have an activity on every
 * non-rest item. Forward routines are the exception: any activity inside the first item's date
 * window counts. Each write stamps UTC times, gives new rows fresh Guid string ids, and ends with
 * a single SaveChanges.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Shared.Model;
using MinoVex.Models;
using MinoVex.Helpers;
using MinoVex.Filters;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace MinoVex.Controllers
{
    public class RoutineController : ContextController
    {
        /// <summary>
        /// Stores the display name for the layout, then renders the same List view that the List
        /// action returns.
        /// </summary>
        [AddUserParameter("user")]
        public ActionResult Index(User user)
        {
            ViewData["UserName"] = $"{user.FirstName} {user.LastName}";

            return List();
        }

        /// <summary>
        /// Renders the List view without setting UserName, unlike Index.
        /// </summary>
        public ActionResult List()
        {
            return View("List");
        }

        [HttpPost]
        [AddUserParameter("user")]
        public ActionResult RowJSON(DTParameters dtParams,
                                    FormCollection formData,
                                    User user)
        {
            // Only routines whose CoachId is the caller's Id are shown. GroupJoin pairs each
            // routine with its RoutineAssigns rows, so AssignedUsers counts assignment rows: 0
            // when there are none, and two rows for one user count as two.
            var IQ = DBContext.Routines.Where(r => r.CoachId == user.Id)
                .GroupJoin
                (
                    DBContext.RoutineAssigns
                    , routine => routine.Id
                    , assigns => assigns.RoutineId
                    , (routine, routines) => new RoutineView
                    {
                        Id = routine.Id,
                        Name = routine.Name,
                        RoutineItemCount = routine.RoutineItems.Count,
                        AssignedUsers = routines.Count(),
                        Category = routine.Category
                    }
                );
            
            return Json(new DataTableViewHelper().FetchRows(dtParams,
                                                            IQ));
        }

        [AddUserParameter("user")]
        public ActionResult Activities(string id, User user)
        {
            ViewData["UserName"] = $"{user.FirstName} {user.LastName}";
            // The routine is looked up in the caller's own Routines collection, so an id belonging
            // to another coach gets a 404.
            var r = user.Routines.FirstOrDefault(t => t.Id == id);
            if (r == null)
            {
                return HttpNotFound();
            }

            // Rest items are left out of the required set. For example, three items with one Rest
            // give two required ids. A user with activities on both of them is completed, and a
            // user with an activity on only one is not.
            var routineItemIds = r.RoutineItems
                .Where(w => w.ActivityType != ActivityType.Rest)
                .Select(s => s.Id)
                .ToList();
            
            // Items done counted on RoutineItems: MariaDB refuses the user's correlated
            // Activities.Distinct().Count() (a derived table with an outer reference).
            var usersCompleted = DBContext.Users.Where(t =>
                t.RoutineAssigns.Any(s => s.RoutineId == id) &&
                DBContext.RoutineItems.Count(ri => routineItemIds.Contains(ri.Id) &&
                ri.Activities.Any(w => w.UserId == t.Id)) == routineItemIds.Count())
                .Count();

            // This is the same count with != instead of ==, so the two totals split the assigned
            // users between them. With no non-rest items, every assigned user matches 0 == 0 and
            // counts as completed.
            var usersNotCompleted = DBContext.Users.Where(t =>
                t.RoutineAssigns.Any(s => s.RoutineId == id) &&
                DBContext.RoutineItems.Count(ri => routineItemIds.Contains(ri.Id) &&
                ri.Activities.Any(w => w.UserId == t.Id)) != routineItemIds.Count())
                .Count();

            // Stays 0 unless the Forward branch below runs.
            var remindersCompleted = 0;

            // For Forward routines only the first item in the RoutineItems enumeration defines a
            // window. The comparisons are strict, so an activity that starts exactly at StartDate
            // or ends exactly at EndDate falls outside it.
            if (r.Category == (int)RoutineCategory.Forward && r.RoutineItems.Any())
            {
                var routineItem = r.RoutineItems.FirstOrDefault();
                // Counts activities, not users: every activity by any assigned user inside the
                // window, whether or not it is linked to a routine item.
                remindersCompleted = DBContext.Activities
                    .Where(w => w.StartTime > routineItem.StartDate && w.EndTime < routineItem.EndDate && w.User.RoutineAssigns.Any(a => a.RoutineId == id))
                    .Count();
                // Replaces the item-based count. An assigned user is completed if they have at
                // least one activity inside the window.
                usersCompleted = DBContext.Users.Where(t =>
                    t.RoutineAssigns.Any(s => s.RoutineId == id) &&
                    t.Activities.Any(w => w.StartTime > routineItem.StartDate && w.EndTime < routineItem.EndDate))
                    .Count();
                // The negation of the filter above, so the two Forward counts still split the
                // assigned users.
                usersNotCompleted = DBContext.Users.Where(t =>
                    t.RoutineAssigns.Any(s => s.RoutineId == id) &&
                    !t.Activities.Any(w => w.StartTime > routineItem.StartDate && w.EndTime < routineItem.EndDate))
                    .Count();
            }

            if (r != null)
            {
                // Bundles the routine and the three counts for the Activities view.
                var ovm = new RoutineDetails()
                {
                    Routine = r,
                    UsersCompletedCount = usersCompleted,
                    UsersNotCompletedCount = usersNotCompleted,
                    ReminderCount = remindersCompleted
                };
                return View("Activities", ovm);
            }
            return HttpNotFound();
        }

        [HttpPost]
        [AddUserParameter("user")]
        public ActionResult ActivityRowJSON(DTParameters dtParams,
                                    FormCollection formData,
                                    User user)
        {
            // The routine id comes from the table's posted context data under this exact form key.
            // A missing or unknown routine, or one coached by someone else, returns 401.
            var RoutineId = formData["ContextData[RoutineId]"];
            var routine = DBContext.Routines.FirstOrDefault(t => t.Id == RoutineId);
            if (routine == null || routine.CoachId != user.Id)
            {
                return new HttpUnauthorizedResult();
            }

            // By default the rows are the activities whose RoutineItemId equals the table's filter
            // id. UserId is filled only when the activity's user has a CoachAssign to the caller
            // and is an empty string otherwise.
            var IQ = DBContext.Activities.Where(t => t.RoutineItemId == dtParams.TableFilterID)
                .Select(t => new RoutineActivityView
                {
                    Id = t.Id,
                    ActivityDate = t.StartTime.Value,
                    Title = t.Title,
                    Seconds = t.Seconds,
                    UserName = t.User.FirstName + " " + t.User.LastName,
                    UserId = t.User.CoachAssigns.Any(x => x.CoachId == user.Id) ? t.UserId : "",
                    HasBleData = t.BleDatas.Any()
                });
            // The filtered item must belong to the routine that was just checked, so a filter id
            // from a routine the caller does not coach returns 401 instead of rows.
            var routineItem = DBContext.RoutineItems
                .FirstOrDefault(w => w.Id == dtParams.TableFilterID && w.RoutineId == routine.Id);
            if (routineItem == null)
            {
                return new HttpUnauthorizedResult();
            }
            // Ids of every user assigned to the item's routine, loaded into a list so the query
            // below can send them as an IN set.
            var userIds = routineItem.Routine.RoutineAssigns.Select(s => s.UserId).ToList();
            
            // For Reminder items, the rows become the assigned users' activities that fall
            // strictly inside the item's date window, regardless of which item, if any, they are
            // linked to.
            if (routineItem.ActivityType == ActivityType.Reminder)
            {
                IQ = DBContext.Activities.Where(t => userIds.Contains(t.UserId) &&
                                t.StartTime > routineItem.StartDate && t.EndTime < routineItem.EndDate)
                    .Select(t => new RoutineActivityView
                    {
                        Id = t.Id,
                        ActivityDate = t.StartTime.Value,
                        Title = t.Title,
                        Seconds = t.Seconds,
                        UserName = t.User.FirstName + " " + t.User.LastName,
                        UserId = t.User.CoachAssigns.Any(x => x.CoachId == user.Id) ? t.UserId : "",
                        HasBleData = t.BleDatas.Any()
                    });
            }
            return Json(new DataTableViewHelper().FetchRows(dtParams,
                                                            IQ));
        }

        [HttpPost]
        [AddUserParameter("user")]
        public ActionResult CompletedUserRowJSON(DTParameters dtParams,
                                    FormCollection formData,
                                    User user)
        {
            // Uses the same form key and ownership check as ActivityRowJSON.
            var RoutineId = formData["ContextData[RoutineId]"];
            var routine = DBContext.Routines.FirstOrDefault(t => t.Id == RoutineId);
            if (routine == null || routine.CoachId != user.Id)
            {
                return new HttpUnauthorizedResult();
            }

            // Builds the same non-rest required set as Activities, so this table lists the users
            // counted in UsersCompletedCount.
            var routineItemIds = routine.RoutineItems
                .Where(w => w.ActivityType != ActivityType.Rest)
                .Select(s => s.Id)
                .ToList();

            // ActivitiesCompleted counts every activity the user has on required items, so repeats
            // add up. Two activities on one item plus one on another gives 3, even though only two
            // items are covered.
            var IQ = DBContext.Users.Where(t =>
                t.RoutineAssigns.Any(s => s.RoutineId == RoutineId) &&
                DBContext.RoutineItems.Count(ri => routineItemIds.Contains(ri.Id) &&
                ri.Activities.Any(w => w.UserId == t.Id)) == routineItemIds.Count())
                .Select(t => new UserOverviewView
                {
                    UserId = t.Id,
                    Username = t.FirstName + " " + t.LastName,
                    ActivitiesCompleted = t.Activities.Count(w => routineItemIds.Contains(w.RoutineItemId))
                });

            // For Forward routines the rows are the assigned users with any activity inside the
            // first item's window, and the count covers only those windowed activities.
            if (routine.Category == (int)RoutineCategory.Forward && routine.RoutineItems.Any())
            {
                var routineItem = routine.RoutineItems.FirstOrDefault();
                IQ = DBContext.Users.Where(t =>
                    t.RoutineAssigns.Any(s => s.RoutineId == RoutineId) &&
                    t.Activities.Any(w => w.StartTime > routineItem.StartDate && w.EndTime < routineItem.EndDate))
                    .Select(t => new UserOverviewView
                    {
                        UserId = t.Id,
                        Username = t.FirstName + " " + t.LastName,
                        ActivitiesCompleted = t.Activities.Count(w => w.StartTime > routineItem.StartDate && w.EndTime < routineItem.EndDate)
                    });
            }
            return Json(new DataTableViewHelper().FetchRows(dtParams,
                                                            IQ));
        }

        [HttpPost]
        [AddUserParameter("user")]
        public ActionResult NotCompletedUserRowJSON(DTParameters dtParams,
                                    FormCollection formData,
                                    User user)
        {
            // Uses the same form key and ownership check as the other table endpoints.
            var RoutineId = formData["ContextData[RoutineId]"];
            var routine = DBContext.Routines.FirstOrDefault(t => t.Id == RoutineId);
            if (routine == null || routine.CoachId != user.Id)
            {
                return new HttpUnauthorizedResult();
            }

            var routineItemIds = routine.RoutineItems
                .Where(w => w.ActivityType != ActivityType.Rest)
                .Select(s => s.Id)
                .ToList();

            // RoutineProgress is the share of required items covered, rounded to a whole percent.
            // For example, 2 of 3 items gives 2 / 3 × 100 = 66.67, which becomes "67%". The
            // decimal cast keeps the division from truncating to 0.
            var IQ = DBContext.Users.Where(t =>
                t.RoutineAssigns.Any(s => s.RoutineId == RoutineId) &&
                DBContext.RoutineItems.Count(ri => routineItemIds.Contains(ri.Id) &&
                ri.Activities.Any(w => w.UserId == t.Id)) != routineItemIds.Count())
                .Select(t => new UserOverviewView
                {
                    UserId = t.Id,
                    Username = t.FirstName + " " + t.LastName,
                    RoutineProgress = Math.Round(DBContext.RoutineItems.Count(ri => routineItemIds.Contains(ri.Id) &&
                    ri.Activities.Any(w => w.UserId == t.Id)) / (decimal)routineItemIds.Count() * 100) + "%",
                    ActivitiesCompleted = t.Activities.Count(w => routineItemIds.Contains(w.RoutineItemId))
                });

            if (routine.Category == (int)RoutineCategory.Forward && routine.RoutineItems.Any())
            {
                var routineItem = routine.RoutineItems.FirstOrDefault();
                // The filter keeps only users with no activity in the window, so for these rows
                // the conditional always yields "0%" and ActivitiesCompleted is 0.
                IQ = DBContext.Users.Where(t =>
                    t.RoutineAssigns.Any(s => s.RoutineId == RoutineId) &&
                    !t.Activities.Any(w => w.StartTime > routineItem.StartDate && w.EndTime < routineItem.EndDate))
                    .Select(t => new UserOverviewView
                    {
                        UserId = t.Id,
                        Username = t.FirstName + " " + t.LastName,
                        RoutineProgress = t.Activities.Any(w => w.StartTime > routineItem.StartDate && w.EndTime < routineItem.EndDate) ? "100%" : "0%",
                        ActivitiesCompleted = t.Activities.Count(w => w.StartTime > routineItem.StartDate && w.EndTime < routineItem.EndDate)
                    });
            }
            return Json(new DataTableViewHelper().FetchRows(dtParams,
                                                            IQ));
        }

        [AddUserParameter("user")]
        public ActionResult Create(User user)
        {
            // A null id makes Details render an empty Routine as the form model.
            return Details(null, user);
        }

        [AddUserParameter("user")]
        public ActionResult Details(string id, User user)
        {
            ViewData["UserName"] = $"{user.FirstName} {user.LastName}";
            // The users offered for assignment are the users reached through the caller's
            // UserAssigns.
            ViewBag.AssignedUsers = user.UserAssigns.Select(t => t.User);

            if (id != null && id != "")
            {
                // The model is null when no routine with this id is coached by the caller.
                // SingleOrDefault throws if more than one row matches.
                return View("Details", DBContext.Routines.SingleOrDefault(t => t.Id == id && t.CoachId == user.Id));
            }
            else
            {
                return View("Details", new Routine());
            }
        }

        [AddUserParameter("user")]
        public ActionResult CreateUpdate(Routine routine, User user)
        {
            try
            {
                // All validation messages are gathered first. If there are any, the method returns
                // Success false before anything touches the database.
                var warnings = new List<string>();

                if (String.IsNullOrWhiteSpace(routine.Name))
                {
                    warnings.Add("No name was provided.");
                }
                if (String.IsNullOrWhiteSpace(routine.Description))
                {
                    warnings.Add("No description was provided.");
                }

                // Model binding can leave the item list null when none are posted, so it is
                // replaced with an empty list before the loops.
                routine.RoutineItems = routine.RoutineItems ?? new List<RoutineItem>();

                foreach (var i in routine.RoutineItems)
                {
                    if (String.IsNullOrWhiteSpace(i.Instruction))
                    {
                        // The message quotes the Order value the client posted, not a position
                        // computed here.
                        warnings.Add($"No instruction was provided for activity {i.Order}.");
                    }
                    if (String.IsNullOrWhiteSpace(i.Setting))
                    {
                        warnings.Add($"No setting was provided for activity {i.Order}.");
                    }
                }
                if (warnings.Count > 0)
                {
                    return Json(new { Success = false, Warnings = warnings });
                }

                // One timestamp is shared by the routine and all its items in this save.
                var time = DateTime.UtcNow;
                // A blank Id means a new routine, so it is inserted.
                if (String.IsNullOrWhiteSpace(routine.Id))
                {
                    // Do the INSERT.
                    routine.Id = Guid.NewGuid().ToString(); routine.DateModified = routine.DateCreated = time;
                    // Nulling Coach and clearing RoutineAssigns and each item's Activities keeps
                    // Add from also inserting any posted related rows. Only the routine and its
                    // items are added.
                    routine.CoachId = user.Id; routine.Coach = null; routine.RoutineAssigns.Clear();
                    // Orders are renumbered 0, 1, 2… in the posted sequence, and any posted Order
                    // values are ignored.
                    var order = 0;
                    foreach (var i in routine.RoutineItems)
                    {
                        i.Id = Guid.NewGuid().ToString(); i.DateModified = i.DateCreated = time;
                        i.RoutineId = routine.Id; i.Order = order++; i.Routine = null; i.Activities.Clear();
                    }
                    DBContext.Routines.Add(routine);
                    DBContext.SaveChanges();

                    // The ids are returned sorted by Order, so the client can pair each of its
                    // rows with the id the server assigned.
                    return Json(new
                    {
                        Success = true,
                        Warnings = warnings,
                        RoutineId = routine.Id,
                        RoutineItemIds = routine.RoutineItems
                        .OrderBy(t => t.Order)
                        .Select(t => t.Id)
                    });
                }

                // The existing routine must be in the caller's Routines collection. Otherwise the
                // method falls through to the permission warning below.
                var routineIn = user.Routines.FirstOrDefault(t => t.Id == routine.Id);
                if (routineIn != null)
                {
                    routineIn.Name = routine.Name;
                    routineIn.Description = routine.Description;
                    routineIn.Category = routine.Category;
                    routineIn.Difficulty = routine.Difficulty;
                    // Duration is reset to 0 on every update.
                    routineIn.Duration = 0;
                    routineIn.DateModified = time;
                    // i counts every posted item and names its position in warnings, while ord
                    // counts only the items that are kept. For example, posting new, A, unknown X,
                    // B gives Orders 0, 1, 2 to new, A and B, and the warning names activity 2.
                    var i = 0; var ord = 0;
                    foreach (var item in routine.RoutineItems)
                    {
                        if (string.IsNullOrWhiteSpace(item.Id))
                        {
                            item.Id = Guid.NewGuid().ToString();
                            item.DateModified = item.DateCreated = time;
                            // New items take routine.Id, which equals routineIn.Id because of the
                            // lookup above. They get the next ord value and are attached to the
                            // tracked routine's collection.
                            item.RoutineId = routine.Id; item.Order = ord++; item.Routine = null; item.Activities.Clear();
                            routineIn.RoutineItems.Add(item);
                        }
                        else
                        {
                            var routineItem = routineIn.RoutineItems.FirstOrDefault(t => t.Id == item.Id);

                            if (routineItem != null)
                            {
                                routineItem.ActivityType = item.ActivityType;
                                routineItem.Instruction = item.Instruction;
                                routineItem.Setting = item.Setting;
                                routineItem.StartDate = item.StartDate;
                                routineItem.EndDate = item.EndDate;
                                routineItem.Order = ord++;
                                routineItem.DateModified = time;
                            }
                            else
                            {
                                // The item is skipped and the save still goes ahead. The warning
                                // is returned together with Success true.
                                warnings.Add($"An Id was provided for activity {i}, but the activity did not exist on the routine. Item has been skipped.");
                            }
                        }
                        i++;
                    }
                    // itemIds is evaluated lazily inside the Where clause after the loop, so it
                    // already holds the Guids given to new items. Stored items absent from the
                    // post are deleted: stored A, B, C with A, C posted deletes B. ToList takes a
                    // snapshot of the matches before any Delete call runs.
                    var itemIds = routine.RoutineItems.Select(t => t.Id);
                    routineIn.RoutineItems.Where(t => !itemIds.Contains(t.Id)).ToList().ForEach(t => t.Delete(DBContext));

                    DBContext.SaveChanges();

                    return Json(new
                    {
                        Success = true,
                        Warnings = warnings,
                        RoutineId = routine.Id,
                        RoutineItemIds = routine.RoutineItems
                        .OrderBy(t => t.Order)
                        .Select(t => t.Id)
                    });
                }

                warnings.Add("Routine does not exist or you do not have permission to access it.");
                return Json(new { Success = false, Warnings = warnings });
            }
            catch (Exception)
            {
                // Any exception ends in Success false with no Warnings property, and no
                // SaveChanges has completed in that case.
                return Json(new { Success = false });
            }
        }

        [AddUserParameter("user")]
        public ActionResult Duplicate(string id, User user)
        {
            if (!string.IsNullOrWhiteSpace(id))
            {
                // AsNoTracking loads a copy the context does not track, so after its ids are
                // changed, Add inserts it as a new routine instead of updating the original. Only
                // the caller's own routines can be copied.
                Routine r = DBContext.Routines.AsNoTracking().FirstOrDefault(t => t.CoachId == user.Id && t.Id == id);
                
                if (r != null)
                {
                    var time = DateTime.UtcNow;
                    var newId = Guid.NewGuid().ToString();
                    
                    r.DateCreated = r.DateModified = time;
                    // Removing the assignment and activity collections means the copy starts with
                    // no assigned users and no activity history. Name, Description and the item
                    // settings are kept as they were.
                    r.Coach = null; r.RoutineAssigns = null;
                    foreach(var i in r.RoutineItems)
                    {
                        i.Id = Guid.NewGuid().ToString();
                        i.DateCreated = i.DateModified = time;
                        i.Activities = null;
                        i.RoutineId = newId;
                    }

                    // The new id is set after the items already point to it through RoutineId.
                    r.Id = newId;
                    DBContext.Routines.Add(r);
                    DBContext.SaveChanges();
                    return Json(true);
                }
            }
            return Json(false);
        }

        [AddUserParameter("user")]
        public ActionResult Delete(string id, User user)
        {
            if (!string.IsNullOrWhiteSpace(id))
            {
                // Looking the routine up in the caller's Routines collection limits deletion to
                // the caller's own routines. Other ids, and blank ids, return false.
                var r = user.Routines.FirstOrDefault(t => t.Id == id);
                if (r != null)
                {
                    r.Delete(DBContext);
                    DBContext.SaveChanges();

                    return Json(true);
                }
            }
            return Json(false);
        }

        // ROUTINE ASSIGNMENTS

        [AddUserParameter("user")]
        public async Task<ActionResult> CreateRoutineAttachment(string userId, string routineId, User user)
        {
            // The target user must be one of the users reached through the caller's UserAssigns,
            // and the routine must be in the caller's Routines collection. If either is missing,
            // the result is Success false.
            User it = user.UserAssigns.Select(t => t.User).FirstOrDefault(t => t.Id == userId);
            if (it != null)
            {
                Routine routine = user.Routines.FirstOrDefault(t => t.Id == routineId);
                if (routine != null)
                {
                    var time = DateTime.UtcNow;
                    // Each call adds a new assignment row with a fresh Id, and nothing here checks
                    // for an existing assignment of the same pair. The new Id is returned so the
                    // client can delete this assignment later.
                    RoutineAssign assign = new RoutineAssign
                    {
                        Id = Guid.NewGuid().ToString(),
                        DateCreated = time,
                        DateModified = time,
                        RoutineId = routine.Id,
                        UserId = it.Id
                    };
                    DBContext.RoutineAssigns.Add(assign);
                    DBContext.SaveChanges();

                    return Json(new { Success = true, AssignId = assign.Id });
                }
            }
            return Json(new { Success = false });
        }

        [AddUserParameter("user")]
        public ActionResult DeleteRoutineAttachment(string id, User user)
        {
            if (id != null)
            {
                var assign = DBContext.RoutineAssigns.FirstOrDefault(t => t.Id == id);
                // Ownership is checked through the assignment's routine: only the coach of that
                // routine can remove it.
                if (assign != null && assign.Routine.CoachId == user.Id)
                {
                    assign.Delete(DBContext);
                    DBContext.SaveChanges();

                    return Json(new { Success = true });
                }
            }
            return Json(new { Success = false });
        }

        /* CLASSES */

        public class RoutineDetails : TableBase
        {
            /// <summary>
            /// Filled by Activities. ReminderCount is 0 unless the routine is a Forward one with
            /// items.
            /// </summary>
            public Routine Routine { get; set; }
            public int UsersCompletedCount { get; set; }
            public int UsersNotCompletedCount { get; set; }
            public int ReminderCount { get; set; }
        }

        /// <summary>
        /// Row shape for RowJSON. Category holds the integer value that is compared elsewhere
        /// against RoutineCategory.
        /// </summary>
        class RoutineView : TableBase
        {
            public string Name { get; set; }
            public int RoutineItemCount { get; set; }
            public int AssignedUsers { get; set; }
            public int Category { get; set; }
        }

        /// <summary>
        /// Row shape for ActivityRowJSON. ActivityDate comes from StartTime.Value, and UserId is an
        /// empty string when the caller does not coach the activity's user.
        /// </summary>
        class RoutineActivityView : TableBase
        {
            public DateTime ActivityDate { get; set; }
            public string Title { get; set; }
            public string UserName { get; set; }
            public string UserId { get; set; }
            public int Seconds { get; set; }
            public bool HasBleData { get; set; }
        }

        /// <summary>
        /// Row shape for both completion tables. RoutineProgress is set only by the not-completed
        /// queries and is left null in the completed ones.
        /// </summary>
        class UserOverviewView : TableBase
        {
            public string Username { get; set; }
            public string RoutineProgress { get; set; }
            public int ActivitiesCompleted { get; set; }
            public string UserId { get; set; }
        }
    }
}

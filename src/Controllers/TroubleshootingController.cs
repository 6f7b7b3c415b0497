/*
 * Gives admins two diagnostic tables and a way to undo deletions: one table lists activities with
 * no BLE data rows, the other lists activities flagged as deleted. Each page action only checks
 * access and renders its view. The matching POST action is guarded by the admin filter attribute,
 * group-joins activities to users into row objects and lets the table helper page and serialize
 * them. RestoreActivity changes tracked entities and writes them with a single SaveChanges.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MinoVex.Filters;
using MinoVex.Helpers;
using MinoVex.Models;
using Shared.Models;
using Shared.Model;
using Microsoft.AspNet.Identity.Owin;

namespace MinoVex.Controllers
{
    public class TroubleshootingController : ContextController
    {
        [AddUserParameter("user")]
        public ActionResult IncompleteActivities(User user)
        {
            // To access this page, must be super admin
            if (!user.AccessLevel.MatchesPermission(UserPermissions.ADMIN_PERMISSION))
            {
                // A user without admin rights is sent back to the user list rather than given an
                // unauthorized result.
                return RedirectToAction("Index", "User");
            }

            ViewData["UserName"] = $"{user.FirstName} {user.LastName}";

            return View();
        }

        [AddUserParameter("user")]
        public ActionResult DeletedActivities(User user)
        {
            // To access this page, must be super admin
            if (!user.AccessLevel.MatchesPermission(UserPermissions.ADMIN_PERMISSION))
            {
                return RedirectToAction("Index", "User");
            }

            ViewData["UserName"] = $"{user.FirstName} {user.LastName}";

            return View();
        }

        [HttpPost]
        [AccessPrivilegesFilter(UserPermissions.ADMIN_PERMISSION)]
        public ActionResult IncompleteActivityRowJSON(DTParameters dtParams, FormCollection formData)
        {
            // An activity with no BleDatas entries counts as incomplete.
            var activitiesIQueryable = DBContext.Activities.Where(w => w.BleDatas.Any() == false);
                //To understand the why we are doing this 
                //check https://stackoverflow.com/questions/25931859/what-is-the-difference-between-dbset-include-and-join-in-entity-framework-6

            var usersData = DBContext.Users;
            // GroupJoin gives each activity the users whose Id equals its UserId. The email comes
            // from the first of those users, and StartTime is read through Value into a
            // non-nullable field.
            var result =
                activitiesIQueryable.GroupJoin(usersData, activity => activity.UserId, user => user.Id,
                    (activity, users) => new IncompleteActivitiesObject
                    {
                        Id = activity.Id,
                        Title = activity.Title,
                        Type = activity.Type,
                        Seconds = activity.Seconds,
                        UserEmail = users.FirstOrDefault(x => x.Id == activity.UserId).Email,
                        StartTime = activity.StartTime.Value,
                    });


            return Json(tableModel.FetchRows(dtParams, result));
        }

        [HttpPost]
        [AccessPrivilegesFilter(UserPermissions.ADMIN_PERMISSION)]
        public ActionResult DeletedActivityRowJSON(DTParameters dtParams, FormCollection formData)
        {
            var activitiesIQueryable = DBContext.Activities.Where(w => w.IsDeleted == true);

            var usersData = DBContext.Users;
            // Uses the same join as the incomplete list, adding UserId and DateModified so the
            // table can show the owner and the time of the last change.
            var result =
                activitiesIQueryable.GroupJoin(usersData, activity => activity.UserId, user => user.Id,
                    (activity, users) => new DeletedActivitiesObject
                    {
                        Id = activity.Id,
                        Title = activity.Title,
                        Type = activity.Type,
                        Seconds = activity.Seconds,
                        UserEmail = users.FirstOrDefault(x => x.Id == activity.UserId).Email,
                        UserId = users.FirstOrDefault(x => x.Id == activity.UserId).Id,
                        StartTime = activity.StartTime.Value,
                        DateModified = activity.DateModified,
                    });


            return Json(tableModel.FetchRows(dtParams, result));
        }

        /// <summary>
        /// Both row actions share this helper, and no filters are added to it in this controller.
        /// </summary>
        private DataTableViewHelper tableModel = new DataTableViewHelper();
        
        /// <summary>
        /// Row shape for the incomplete list, filled by the query projection and serialized as
        /// JSON.
        /// </summary>
        private class IncompleteActivitiesObject : TableBase
        {
            public override string Id { get; set; }

            public string Title { get; set; }

            public int Type { get; set; }

            public int Seconds { get; set; }

            public string UserEmail { get; set; }

            public DateTime StartTime { get; set; }
        }

        private class DeletedActivitiesObject : TableBase
        {
            public override string Id { get; set; }
            public string Title { get; set; }
            public int Type { get; set; }

            public int Seconds { get; set; }
            public string UserEmail { get; set; }

            public string UserId { get; set; }
            public DateTime StartTime { get; set; }
            public DateTime DateModified { get; set; }
        }
        
        [HttpPost]
        [AccessPrivilegesFilter(UserPermissions.ADMIN_PERMISSION)]
        public ActionResult RestoreActivity(string[] ids)
        {
            // Maps a readable label for each id to whether that activity was found and restored.
            var resultDictionary = new Dictionary<string, bool>();
            if (ids != null && ids.Length > 0)
            {
                foreach (string id in ids)
                {
                    try
                    {
                        Activity activity =   DBContext.Activities.FirstOrDefault(t => t.Id == id);

                        if (activity != null)
                        {
                            activity.IsDeleted = false;
                            // These changes are only tracked here and reach the database in the
                            // single SaveChanges after the loop, so none are written if an
                            // exception escapes first.
                            activity.DateModified = DateTime.UtcNow;
                        }

                        // A found activity is keyed as "Title - dd/MM/yyyy" of its start time, and
                        // a missing one by the raw id (an empty string for a null id). Two found
                        // activities with the same title and day share one key, and the later one
                        // overwrites the earlier.
                        resultDictionary[activity != null ? $"{activity.Title} - {activity.StartTime.Value.ToString("dd/MM/yyyy")}" : id ?? string.Empty] = activity != null;
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                }
                // This runs only for a non-empty array; a null or empty ids returns count 0 and no
                // messages.
                DBContext.SaveChanges();
            }

            // count is the number of entries that were not found; for example, ids a and b where
            // only a exists gives count 1 with two messages.
            return Json(new { count = resultDictionary.Where(t => !t.Value).Count(), messages = resultDictionary });
        }
    }

}

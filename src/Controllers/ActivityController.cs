/*
 * Serves the activity list page and the JSON rows behind its data table, limited to activities
 * that are not deleted and fall in an optional date range. Both actions rebuild the activity type
 * filter on the table helper first, so the filter HTML and the row fetch use the same filter set.
 */
using System;
using System.Linq;
using System.Web.Mvc;
using MinoVex.Filters;
using MinoVex.Helpers;
using MinoVex.Models;
using Shared.Models;
using Shared.Model;
using Truncon.Collections;

namespace MinoVex.Controllers
{
    public class ActivityController : ContextController
    {
        private DataTableViewHelper tableModel = new DataTableViewHelper();
        /// <summary>
        /// Maps each type code, as a string, to the label shown in the filter; the keys must match
        /// the Type.ToString() values in the filter records.
        /// </summary>
        private static OrderedDictionary<string, string> activityTypes;

        static ActivityController()
        {
            activityTypes = new OrderedDictionary<string, string>();

            activityTypes.Add("0", "Run");
            activityTypes.Add("1", "Cycling");
            activityTypes.Add("2", "Walk");
            activityTypes.Add("3", "Cross Fit");
            activityTypes.Add("4", "Gym");
            activityTypes.Add("5", "Running Heart Fitness Test");
            activityTypes.Add("6", "Heart and Mind (HRV)");
        }

        [AddUserParameter("user")]
        public ActionResult Index(User user, DateTime? date)
        {
            ViewData["UserName"] = $"{user.FirstName} {user.LastName}";
            ViewData["UserDate"] = date;

            SetupActivityTableFilters();

            ViewBag.FilterHTML = tableModel.GetFilterHTML();

            return View();
        }
        
        [HttpPost]
        [AddUserParameter("user")]
        public ActionResult ActivityRowJSON(DTParameters dtParams, FormCollection formData, User user)
        {
            if (!user.AccessLevel.MatchesPermission(UserPermissions.ACTIVITY_LIST_PERMISSION))
            {
                return new HttpUnauthorizedResult();
            }

            SetupActivityTableFilters();

            DateTime? StartDate = null;
            DateTime? EndDate = null;
            IQueryable<Activity> result;

            // A blank start means no lower bound; a given start is cut to midnight, and text
            // DateTime.Parse cannot read throws.
            StartDate = string.IsNullOrWhiteSpace(formData["ContextData[StartDate]"]) ? DateTime.MinValue : DateTime.Parse(formData["ContextData[StartDate]"]).Date;
            // A given end moves to midnight of the following day so activities later on the end
            // day still match; for example, an end of any day at 15:30 becomes 00:00 of the next
            // day.
            EndDate = string.IsNullOrWhiteSpace(formData["ContextData[EndDate]"]) ? DateTime.MaxValue : DateTime.Parse(formData["ContextData[EndDate]"]).Date.AddDays(1);

            // Plain entities, as lazy-loading proxies make the Json serializer loop through the navigations
            DBContext.Configuration.ProxyCreationEnabled = false;
            result = DBContext.Activities
                .Where(t => t.StartTime >= StartDate && t.StartTime <= EndDate && t.IsDeleted == false);
            
            return Json(tableModel.FetchRows(dtParams, result));
        }

        private void SetupActivityTableFilters()
        {
            // Clearing first means each call starts from an empty filter set, so the type filter
            // is never added twice.
            tableModel.ClearFilters();

            // Each non-deleted activity becomes a record pairing its Id with its type code, which
            // the helper links to the labels in activityTypes.
            tableModel.AddFilter("Activity Type", DBContext.Activities.Where(t => t.IsDeleted == false).Select(t => new FilterRecord { TableID = t.Id, FilterID = t.Type.ToString() }).AsQueryable(), activityTypes);

            return;
        }
    }
}

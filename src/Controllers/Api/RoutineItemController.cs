/*
 * Returns the items of one routine that changed after a client timestamp, together with deletion
 * entries from CreateDeletedItemsQuery, sorted together by DateCreated text. Live items carry
 * their own StartDate and EndDate, while deletion entries get one fixed early date for both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using MinoVex.Filters;
using MinoVex.Models;
using Shared.Model;

namespace MinoVex.Controllers.Api {
    [InProcKeyAuthorize]
    [RequireHttps]
    [RoutePrefix("api/RoutineItem")]
    public class RoutineItemController : ApiController {
        private MinoVexEntities dbContext = new MinoVexEntities();

        protected override void Dispose(bool disposing) {
            if (disposing)
                dbContext.Dispose();
            base.Dispose(disposing);
        }
        
        // GET api/<controller>
        public IEnumerable<APIRoutineItem> Get(string routineId, string dateModified) {
            var format = "yyyy-MM-dd HH:mm:ss.fffffff";
            // Used for both StartDate and EndDate of deletion entries and formatted like every
            // other date, so clients always receive a parseable value.
            var dtMin = new DateTime(1970, 1, 1);
            var since = DateTime.Parse(dateModified);
            // Matches the exact routineId and a DateModified strictly later than since;
            // DateTime.Parse throws on an unparseable dateModified.
            var query = dbContext.RoutineItems.Where(w => w.RoutineId == routineId && w.DateModified > since);
            var result = query.ToList().Select(s => new APIRoutineItem {
                Id = s.Id,
                Instruction = s.Instruction,
                Setting = s.Setting,
                RoutineId = s.RoutineId,
                ActivityType = s.ActivityType,
                Order = s.Order,
                DateCreated = s.DateCreated.ToString(format),
                DateModified = s.DateModified.ToString(format),
                StartDate = s.StartDate.ToString(format),
                EndDate = s.EndDate.ToString(format),
            }).ToList();
            // Deletion entries get an empty RoutineId and zero ActivityType and Order; DateCreated
            // takes the item's DateModified, so they sort among live items by that time.
            result.AddRange(query.CreateDeletedItemsQuery(routineId, dateModified, true).Select(s => new APIRoutineItem {
                Id = s.ObjectId,
                Instruction = "Deleted",
                Setting = "Deleted",
                RoutineId = "",
                ActivityType = 0,
                Order = 0,
                DateCreated = s.DateModified.ToString(format),
                DateModified = s.DateModified.ToString(format),
                StartDate = dtMin.ToString(format),
                EndDate = dtMin.ToString(format),
            }));
            // The sort is deferred and runs when the result is serialized, so it covers both live
            // items and deletion entries.
            return result.OrderBy(o => o.DateCreated);
        }
    }
}

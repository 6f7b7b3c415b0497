/*
 * Returns routines assigned to a user that changed after a client timestamp, together with
 * deletion entries from CreateDeletedItemsQuery, as one list sorted by DateCreated text. Dates use
 * a fixed-width, year-first format, so string order is chronological.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Mail;
using System.Web;
using System.Web.Configuration;
using System.Web.Http;
using MinoVex.Filters;
using MinoVex.Helpers;
using MinoVex.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Shared.Model;

namespace MinoVex.Controllers.Api {
    [InProcKeyAuthorize]
    [RequireHttps]
    [RoutePrefix("api/Routine")]
    public class RoutineController : ApiController {
        private MinoVexEntities dbContext = new MinoVexEntities();

        protected override void Dispose(bool disposing) {
            if (disposing)
                dbContext.Dispose();
            base.Dispose(disposing);
        }
        
        // GET api/<controller>
        public IEnumerable<APIRoutine> Get(string userId, string dateModified) {
            var format = "yyyy-MM-dd HH:mm:ss.fffffff";
            var since = DateTime.Parse(dateModified);
            // A routine qualifies when any RoutineAssigns row names userId and its DateModified is
            // strictly later than since; DateTime.Parse throws on an unparseable dateModified.
            var query = dbContext.Routines.Where(w => w.RoutineAssigns.Any(a => a.UserId == userId) && w.DateModified > since);
            var result = query.ToList().Select(s => new APIRoutine{
                Id = s.Id,
                Name = s.Name,
                Description = s.Description,
                Category = s.Category.ToString(),
                Difficulty = s.Difficulty.ToString(),
                IsReminder = s.IsReminder,
                CoachId = s.CoachId,
                DateCreated = s.DateCreated.ToString(format),
                DateModified = s.DateModified.ToString(format),
            }).ToList();
            // Deletion entries keep only the id and fixed empty values; their DateCreated is the
            // item's DateModified, so the final sort interleaves them with live routines by that
            // time.
            result.AddRange(query.CreateDeletedItemsQuery(userId, dateModified, true).Select(s => new APIRoutine {
                Id = s.ObjectId,
                Name = "Deleted",
                Description = "",
                Category = "",
                Difficulty = "",
                IsReminder = false,
                DateCreated = s.DateModified.ToString(format),
                DateModified = s.DateModified.ToString(format),
            }));
            // OrderBy is deferred, so the sort runs when the framework enumerates the result to
            // serialize it.
            return result.OrderBy(o => o.DateCreated);
        }
    }
}

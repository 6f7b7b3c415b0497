/*
 * Serves incremental sync of coach users: each query returns coaches whose DateModified is later
 * than the client's timestamp, followed by deletion entries built from CreateDeletedItemsQuery.
 * Get covers all coaches, and GetYour narrows this to coaches with a UserAssigns row for the given
 * user. Dates go out in a fixed-width, year-first text format, so they sort correctly as strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Http;
using MinoVex.Filters;
using MinoVex.Models;
using Shared.Model;


namespace MinoVex.Controllers.Api {
    [InProcKeyAuthorize]
    [RequireHttps]
    [RoutePrefix("api/Coach")]
    public class CoachController : ApiController {
        private MinoVexEntities dbContext = new MinoVexEntities();

        protected override void Dispose(bool disposing) {
            if (disposing)
                dbContext.Dispose();
            base.Dispose(disposing);
        }

        [HttpGet]
        [Route("")]
        public IHttpActionResult Get(string dateModified) {
            // Seven fractional digits keep full tick precision, so a value returned here parses
            // back to the same instant when the client sends it as the next dateModified, and the
            // strict greater-than filter then skips it.
            var format = "yyyy-MM-dd HH:mm:ss.fffffff";
            var since = DateTime.Parse(dateModified);
            var query = dbContext.Users.Where(w => w.IsCoach && w.DateModified > since);
            // ToList runs the query before the projection because the date formatting happens in
            // memory; sorting the formatted DateCreated text gives chronological order because the
            // format is fixed width.
            var result = query.ToList().Select(s => new APICoach {
                Id = s.Id,
                FirstName = s.FirstName,
                LastName = s.LastName,
                Email = s.Email,
                Title = s.Title,
                Description = s.Description,
                DateCreated = s.DateCreated.ToString(format),
                DateModified = s.DateModified.ToString(format),
            }).ToList().OrderBy(o => o.DateCreated).ToList();

            // Deletion entries are appended after the sort, so they always follow the live
            // coaches; their name fields hold fixed filler text, and both dates take the returned
            // item's DateModified.
            result.AddRange(query.CreateDeletedItemsQuery(dateModified, true).Select(s => new APICoach {
                Id = s.ObjectId,
                FirstName = "Deleted",
                LastName = "DeletedFirstName",
                Email = "DeletedEmail",
                Title = "DeletedTitil",
                Description = "Description",
                DateCreated = s.DateModified.ToString(format),
                DateModified = s.DateModified.ToString(format),
            }));

            return Json(result);
        }

        [HttpGet]
        [Route("Your")]
        public IHttpActionResult GetYour(string userId, string dateModified) {
            var format = "yyyy-MM-dd HH:mm:ss.fffffff";
            var since = DateTime.Parse(dateModified);

            // A coach qualifies only if one of its UserAssigns belongs to userId and it changed
            // after since.
            var query = dbContext.Users.Where(w => w.IsCoach && w.UserAssigns.Any(a => a.UserId == userId) && w.DateModified > since);
            var result = query.ToList().Select(s => new APICoach {
                Id = s.Id,
                FirstName = s.FirstName,
                LastName = s.LastName,
                Email = s.Email,
                Title = s.Title,
                Description = s.Description,
                DateCreated = s.DateCreated.ToString(format),
                DateModified = s.DateModified.ToString(format),
            }).ToList().OrderBy(o => o.DateCreated).ToList();

            // Same deletion-entry shape as Get, with userId also passed to
            // CreateDeletedItemsQuery.
            result.AddRange(query.CreateDeletedItemsQuery(userId, dateModified, true).Select(s => new APICoach {
                Id = s.ObjectId,
                FirstName = "Deleted",
                LastName = "DeletedFirstName",
                Email = "DeletedEmail",
                Title = "DeletedTitle",
                Description = "Description",
                DateCreated = s.DateModified.ToString(format),
                DateModified = s.DateModified.ToString(format),
            }));

            return Json(result);
        }
    }
}

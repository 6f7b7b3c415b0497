/*
 * Returns the published firmware entries whose SourceNumber equals the version the caller reports,
 * with dates formatted as fixed-width text. The filter runs in the database and the projection
 * runs in memory after ToList, because the date formatting is done in .NET.
 */
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using Shared.Model;
using MinoVex.Models;
using System.Data.Entity;
using MinoVex.Filters;

namespace MinoVex.Controllers.Api {
    [RoutePrefix("api/Firmware")]
    [InProcKeyAuthorize]
    [RequireHttps]
    public class FirmwareController : ApiController {
        private MinoVexEntities dbContext = new MinoVexEntities();

        protected override void Dispose(bool disposing) {
            if (disposing)
                dbContext.Dispose();
            base.Dispose(disposing);
        }

        [HttpGet]
        [Route("")]
        public IHttpActionResult Get(int versionNumber) {
            var format = "yyyy-MM-dd HH:mm:ss.fffffff";
            var result = from s in dbContext.Firmwares.Where(w => w.SourceNumber == versionNumber && w.IsPublished).ToList()
                         orderby s.SourceNumber
                         select new APIFirmware {
                             Id = s.Id,
                             FirmwareURL = s.FirmwareURL,
                             IsPublished = s.IsPublished,
                             Name = s.Name,
                             SourceNumber = s.SourceNumber,
                             TargetNumber = s.TargetNumber,
                             DateCreated = s.DateCreated.ToString(format),
                             DateModified = s.DateModified.ToString(format),
                         };
            // The query expression is deferred and is enumerated when Json serializes it; when
            // nothing matches, the result is an empty JSON array.
            return Json(result);
        }


    }
}

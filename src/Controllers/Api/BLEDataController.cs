/*
 * Bulk-stores sensor samples posted by the client and then updates the activities they belong to.
 * Post maps each incoming item onto a BleData row and saves the batch. Then the two update helpers
 * fill in missing activity coordinates from the samples and set HasBleData, and a second
 * SaveChanges commits those edits. The helpers only change tracked entities on the shared context
 * and never save on their own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using Shared.Model;
using MinoVex.Models;
using System.Data.Entity;
using MinoVex.Filters;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MinoVex.Controllers.Api {
    [RoutePrefix("api/BLEData")]
    [InProcKeyAuthorize]
    [RequireHttps]
    public class BLEDataController : ApiController {
        private MinoVexEntities dbContext = new MinoVexEntities();

        protected override void Dispose(bool disposing) {
            if (disposing)
                dbContext.Dispose();
            base.Dispose(disposing);
        }

        [HttpPost]
        [Route("")]
        public async Task<HttpResponseMessage> Post() {
            dynamic data = await Request.Content.ReadAsAsync<JObject>();
            string json = data.data.ToString();
            var items = JsonConvert.DeserializeObject<List<APIBLEData>>(json);
            var bleDatas = new List<BleData>();
            // A single timestamp taken once, so creation times in the batch differ only by the
            // offsets below.
            var now = DateTime.UtcNow;

            foreach (var item in items) {
                // DateCreated is now plus the item's index in milliseconds; for example, three
                // items get now, now+1 ms and now+2 ms, so creation time keeps the posted order.
                var bleData = new BleData {
                    Id = item.Id,
                    ActivityId = item.ActivityId,
                    BPM = item.BPM,
                    Cadence = item.Cadence,
                    Calr = item.Calr,
                    Cals = item.Cals,
                    Dist = item.Dist,
                    Elegain = item.Elegain,
                    Elevation = item.Elevation,
                    Seconds = item.Seconds,
                    GPSPM = item.GPSPM,
                    Lat = item.Lat,
                    Long = item.Long,
                    MPH = item.MPH,
                    Pace = item.Pace,
                    Score = item.Score,
                    Signal = item.Signal,
                    SPM = item.SPM,
                    HRV = item.HRV,
                    MHRV = item.MHRV,
                    RRI = item.RRI,
                    Steps = item.Steps,
                    DateCreated = now.AddMilliseconds(bleDatas.Count),
                };
                dbContext.BleDatas.Add(bleData);
                bleDatas.Add(bleData);
            }
            // The samples are saved before the activity updates, so a failure in those updates
            // leaves the samples stored.
            dbContext.SaveChanges();
            UpdateActivityLatLong(bleDatas);
            UpdateActivityHasBLEData(bleDatas);
            dbContext.SaveChanges();
            return Request.CreateResponse(HttpStatusCode.OK, "");
        }

        /// <summary>
        /// Fills Lat and Long only on activities whose coordinates are null or zero, using the
        /// first sample for that activity in posted order; whatever that sample carries, null or
        /// zero included, is copied.
        /// </summary>
        public async void UpdateActivityLatLong(List<BleData> data) {
            var activityIds = data.Select(s => s.ActivityId).Distinct().ToList();
            var activities = dbContext.Activities.Where(w => activityIds.Contains(w.Id) && (w.Lat == null || w.Lat == 0 || w.Long == null || w.Long == 0));
            foreach (var activity in activities) {
                var bleData = data.FirstOrDefault(w => w.ActivityId == activity.Id);
                activity.Lat = bleData.Lat;
                activity.Long = bleData.Long;
            }
        }

        /// <summary>
        /// Sets HasBleData on each referenced activity that lacks it; ids with no matching activity
        /// produce no row and are skipped.
        /// </summary>
        public async void UpdateActivityHasBLEData(List<BleData> data) {
            var activityIds = data.Select(s => s.ActivityId).Distinct().ToList();
            var activities = dbContext.Activities.Where(w => activityIds.Contains(w.Id) && !w.HasBleData);
            foreach (var activity in activities) {
                activity.HasBleData = true;
            }
        }

    }
}

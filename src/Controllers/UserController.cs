/*
 * Serves the coach and administrator side of a fitness portal: pages and JSON endpoints for one
 * activity's charts, splits and map; data-table rows of users, activities and pending invitations;
 * invitation and reminder workflows that write rows and then send HTML mail over SMTP; and edits
 * to user details, images and routine assignments. Most actions get the signed-in account as an
 * attribute-injected User and gate access the same way: administrators reach any record, others
 * only users linked to them through coach assignments. The tableModel field is shared state, so
 * each table action first rebuilds its filters through SetupActivityTableFilters or
 * SetupUserTableFilters. The bulk chart endpoints load the BLE samples once and pass them to the
 * per-property actions.
 */
using MinoVex.Filters;
using MinoVex.Models;
using Shared.Model;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;
using Truncon.Collections;
using System.Threading.Tasks;
using Shared.Models;
using MinoVex.Helpers;

namespace MinoVex.Controllers
{
    /// <summary>
    /// Inherits DBContext from ContextController, and every query here goes through it. Permission
    /// checks cast AccessLevel to UserPermissions and call MatchesPermission, then widen or narrow
    /// the query with an admin flag.
    /// </summary>
    public class UserController : ContextController
    {
        /// <summary>
        /// Activity types for which ActivityMapData keeps only the first located point, so the map
        /// shows a single marker instead of a route.
        /// </summary>
        private static readonly int[] pointTypes = { ActivityType.CrossFit, ActivityType.Gym };
        /// <summary>
        /// Factor that GetFitnessScore multiplies the user's Weight by, to get the pound figure its
        /// formula needs.
        /// </summary>
        private const double kPoundPerKilo = 2.20462;
       
        /// <summary>
        /// Per-instance table helper shared by every table action on this controller. Its filters
        /// are cleared and rebuilt by the Setup*TableFilters methods, so an action that fetches
        /// rows or filter HTML must call one of them first, or it would use whatever filters were
        /// set last.
        /// </summary>
        private DataTableViewHelper tableModel = new DataTableViewHelper();

        /// <summary>
        /// Filter choices for the Gender column, with each key used as its own label; the static
        /// constructor fills them once.
        /// </summary>
        private static OrderedDictionary<string, string> genders
            = new OrderedDictionary<string, string>();

        /// <summary>
        /// Maps each ActivityType code, as its ToString text, to the label users see. Both the
        /// Activity Type table filter and the ViewBag.ActivityType lookup in Activity use it, so a
        /// new type needs an entry here to be labelled in either place.
        /// </summary>
        private static OrderedDictionary<string, string> activityTypes
            = new OrderedDictionary<string, string>
            {
                {
                    ActivityType.Run.ToString(),
                    "Run"
                },
                {
                    ActivityType.Cycle.ToString(),
                    "Cycling"
                },
                {
                    ActivityType.Walk.ToString(),
                    "Walk"
                },
                {
                    ActivityType.CrossFit.ToString(),
                    "Cross Fit"
                },
                {
                    ActivityType.Gym.ToString(),
                    "Gym"
                },
                {
                    ActivityType.TraineRun.ToString(),
                    "Running Heart Fitness Test"
                },
                {
                    ActivityType.Hrv.ToString(),
                    "Heart and Mind (HRV)"
                }
            };

        /// <summary>
        /// Runs once before the class is first used, so the gender options exist before any filter
        /// is built from them.
        /// </summary>
        static UserController()
        {
            genders.Add("Male", "Male");
            genders.Add("Female", "Female");
        }

        /// <summary>
        /// One split produced by GetSplitData. Key is the split's end boundary in minutes or whole
        /// distance units (group number times the split modifier). Distance (display units) and
        /// Time (seconds) cover only that split. BPM and Steps are rounded averages over its
        /// samples.
        /// </summary>
        private class SplitData
        {
            public int Key { get; set; }
            public double Distance { get; set; }
            public int Time { get; set; }
            public int BPM { get; set; }
            public int Steps { get; set; }
        }

        /// <summary>
        /// One point of a time-series or category chart returned by ActivityChartData. Key holds a
        /// time label, a zone name or an epoch-seconds string.
        /// </summary>
        private class ChartDataPoint
        {
            public ChartDataPoint()
            {
            }

            public string Key { get; set; }
            public double Value { get; set; }
        }

        /// <summary>
        /// One split bar. Value is speed or pace. Key labels the split. Stat is the other measure
        /// shown beside it: distance for time splits, elapsed time for distance splits.
        /// </summary>
        private class SplitDataPoint
        {
            public string Key { get; set; }
            public double Value { get; set; }
            public double BPM { get; set; }
            public double Steps { get; set; }
            public string Stat { get; set; }
        }

        // Note: This is a projection model. It doesn't actually correspond to a table.
        private class AdminViewUser : TableBase
        {
            public string FirstName { get; set; }
            public string LastName { get; set; }
            public string Email { get; set; }
            /// <summary>
            /// Counts only the user's routine assignments whose routine belongs to the requesting
            /// account, not all of the user's routines.
            /// </summary>
            public int RoutinesAssigned { get; set; }
            public string Gender { get; set; }
            /// <summary>
            /// True only when AccessLevel equals the Coach value exactly.
            /// </summary>
            public bool IsCoach { get; set; }
            public bool AutoEmail { get; set; }
            public DateTime DOB { get; set; }
            /// <summary>
            /// Latest StartTime among the user's non-deleted activities inside the requested date
            /// range; null when none fall in it.
            /// </summary>
            public DateTime? LastActivityDate { get; set; }
            public DateTime DateCreated { get; internal set; }
        }
        // Note: This is a projection model. It doesn't actually correspond to a table.
        private class PendingViewUser : TableBase
        {
            public string FirstName { get; set; }
            public string LastName { get; set; }
            public string Email { get; set; }
            /// <summary>
            /// True for rows built from coach invitations, false for user invitations, with or
            /// without an account.
            /// </summary>
            public bool HasBeenInvited { get; set; }
            /// <summary>
            /// Raw FriendRequestStatus value of the invitation behind the row.
            /// </summary>
            public int Status { get; set; }
        }

        // Note: This is a projection model. It doesn't actually correspond to a table.
        public class EmailInfo : TableBase
        {
            /// <summary>
            /// Id of the recipient; SendEmail only resolves it when the sender is an administrator
            /// or coaches that user.
            /// </summary>
            public string userId { get; set; }
            /// <summary>
            /// Lets the posted message carry HTML markup past request validation; SendEmail sends
            /// it as the HTML body.
            /// </summary>
            [AllowHtml]
            public string message { get; set; }
            public string subject { get; set; }
        }

        /// <summary>
        /// Renders one activity for a reviewer. The activity is found only when the caller is an
        /// administrator or coaches its owner. Missing, soft-deleted and BLE-less activities each
        /// get their own 404 message. Heart fitness tests add a rounded score and the previous
        /// test's score. HRV sessions switch to the HMActivity view with long-term averages. Every
        /// other type gets the fastest one-unit distance split as BestSplit.
        /// </summary>
        [AddUserParameter("user")]
        [AddDisplayUnitParameter("displayUnit")]
        public ActionResult Activity(string id, User user, DisplayUnit displayUnit)
        {
            ViewData["UserName"] = string.Format("{0} {1}", user.FirstName, user.LastName);
            ViewBag.DisplayUnit = displayUnit;
            // Administrators skip the coach-assignment test in the lookup below; everyone else
            // needs a CoachAssign row linking them to the activity's owner.
            var IsAdmin = ((UserPermissions)user.AccessLevel).MatchesPermission(UserPermissions.UserAdmin);

            var activity =
                DBContext.Activities.FirstOrDefault(t => t.Id == id && (IsAdmin || t.User.CoachAssigns.Any(x => x.CoachId == user.Id)));

            if(activity == null)
            {
                return HttpNotFound("An activity does not exist with the given id.");
            }

            if(activity.IsDeleted)
            {
                return HttpNotFound("The activity requested has been deleted.");
            }

            // Checked last, so the view and the split calculation below can assume the activity
            // has samples.
            if(!activity.HasBleData)
            {
                return HttpNotFound("The activity requested does not have any BLE data attached to it.");
            }

            // Heading label, looked up by the type's string code, which is how activityTypes is
            // keyed.
            ViewBag.ActivityType = activityTypes[activity.Type.ToString()];

            switch (activity.Type)
            {
                case ActivityType.TraineRun:

                    // The score is rounded to a whole number for display; GetFitnessScore holds
                    // the formula and a worked value.
                    ViewBag.FitnessScore = Math.Round(GetFitnessScore(activity)).ToString();

                    // The previous test is the same user's newest TraineRun with an earlier
                    // DateCreated. When there is none, the view shows a dash.
                    var prevActivity = activity.User.Activities
                        .Where(t => t.Type == ActivityType.TraineRun
                                    && t.DateCreated < activity.DateCreated)
                        .OrderByDescending(t => t.DateCreated)
                        .FirstOrDefault();

                    ViewBag.PreviousScore =
                        prevActivity == null
                        ? "-"
                        : Math.Round(GetFitnessScore(prevActivity)).ToString();

                    break;

                case ActivityType.Hrv:

                    // For each HRV activity of the same user, the join yields that activity's
                    // group of BLE samples. The averages below are taken per group and then across
                    // groups, so each session counts once however many samples it has.
                    var hrvData = DBContext.Activities
                        .Where(a => a.Type == ActivityType.Hrv && a.UserId == activity.User.Id)
                        .GroupJoin(DBContext.BleDatas,
                            activities => activities.Id,
                            data => data.ActivityId,
                            (activities, bleData) => bleData);

                    // Long-term heart rate is the mean BPM within each session, then the mean of
                    // those session means, rounded to an int.
                    ViewBag.LongTermHR = (int)Math.Round(hrvData.Average(t => t.Average(b => b.BPM)));
                    // Takes the HRV of each session's newest sample by DateCreated and averages
                    // those across sessions; the next line does the same for MHRV.
                    ViewBag.LongTermHRV = (int)Math.Round(hrvData.Average(t => t.OrderByDescending(b => b.DateCreated).FirstOrDefault().HRV).Value);
                    ViewBag.LongTermHRVRank = (int)Math.Round(hrvData.Average(t => t.OrderByDescending(b => b.DateCreated).FirstOrDefault().MHRV).Value);

                    // HRV sessions return here, so they never reach the split calculation below.
                    return View("HMActivity", activity);
            }

            // Splits the activity into one-unit distance splits (km or mi per displayUnit) and
            // keeps the highest speed, where speed is distance over hours. For example, 1 km in
            // 300 s gives 1 / (300 / 3600) = 12. Splits with zero time count as 0.
            ViewBag.BestSplit =
                GetSplitData("distance", activity.BleDatas.ToList(), displayUnit, 1)
                    .Max(t => (t.Time == 0) ? 0 : t.Distance / (t.Time / 60.0 / 60.0));

            return View(activity);
        }

        /// <summary>
        /// Estimates a fitness score with a linear formula in sex, weight and test duration, after
        /// converting weight to pounds and seconds to minutes. Example: a male of 70 kg finishing
        /// in 900 s gives weightPound 154.32 and timeMinutes 15, so the score is 88.02 + 3.716 −
        /// 0.0753 × 154.32 − 2.767 × 15 ≈ 38.61, shown as 39. Any Gender other than exactly Male
        /// counts as 0.
        /// </summary>
        private double GetFitnessScore(Activity activity)
        {
            var user = activity.User;

            int male = user.Gender == "Male" ? 1 : 0;
            double weightPound = user.Weight * kPoundPerKilo;
            double timeMinutes = activity.Seconds / 60.0;

            return 88.02
                   + 3.716 * male
                   - 0.0753 * weightPound
                   - 2.767 * timeMinutes;
        }

        /// <summary>
        /// Supplies data-table rows for one user's activities. Only administrators and coaches pass
        /// the first check, and coaches also need an assignment to the user named in
        /// ContextData[UserId]. Rows are limited to that user's non-deleted activities whose
        /// StartTime falls in the optional date range. FetchRows then receives them together with
        /// the posted table parameters.
        /// </summary>
        [HttpPost]
        [AddUserParameter("user")]
        public ActionResult ActivityRowJSON(DTParameters dtParams, FormCollection formData, User user)
        {

            if (!(((UserPermissions)user.AccessLevel).MatchesPermission(UserPermissions.UserAdmin) ||
                 ((UserPermissions)user.AccessLevel).MatchesPermission(UserPermissions.UserCoach)))
            {
                return new HttpUnauthorizedResult();
            }

            // Filters are rebuilt here because tableModel is shared by every table action on this
            // controller instance.
            SetupActivityTableFilters();
            string UserId = formData["ContextData[UserId]"];
            if (!((UserPermissions)user.AccessLevel).MatchesPermission(UserPermissions.UserAdmin)
                && !DBContext.CoachAssigns.Any(t => t.UserId == UserId && t.CoachId == user.Id))
            {
                return new HttpUnauthorizedResult();
            }

            // Custom, because we are given string data. We need to compile a proper datetime.
            IQueryable<Activity> query;
            // A blank start leaves the range open at MinValue. A given start is cut to midnight,
            // so the whole first day counts. DateTime.Parse throws on text it cannot read.
            DateTime StartDate = String.IsNullOrWhiteSpace(formData["ContextData[StartDate]"])
                                 ? DateTime.MinValue
                                 : DateTime.Parse(formData["ContextData[StartDate]"]).Date;
            // A blank end stays open at MaxValue. A given end day moves to the following midnight,
            // so an activity starting late on that day still passes StartTime <= EndDate.
            DateTime EndDate = String.IsNullOrWhiteSpace(formData["ContextData[EndDate]"])
                               ? DateTime.MaxValue
                               : DateTime.Parse(formData["ContextData[EndDate]"]).Date.AddDays(1);

            // Plain entities, as lazy-loading proxies make the Json serializer loop through the navigations
            DBContext.Configuration.ProxyCreationEnabled = false;
            // The query is only composed here; it runs inside FetchRows.
            query = DBContext.Activities
                             .Where(t => t.StartTime >= StartDate
                                         && t.StartTime <= EndDate
                                         && t.UserId == UserId
                                         && !(t.IsDeleted));


            var results = tableModel.FetchRows(dtParams, query);
            return Json(results);
        }

        /// <summary>
        /// Returns table rows of a user's non-deleted activities for the routine view. Access
        /// depends only on the caller coaching the target user, and a missing user or a missing
        /// assignment both yield 401. Unlike ActivityRowJSON, this action applies no filters and no
        /// date range.
        /// </summary>
        [HttpPost]
        [AddUserParameter("user")]
        public ActionResult RoutineRowJSON(DTParameters dtParams, FormCollection formData, User user)
        {
            string UserId = formData["ContextData[UserId]"];

            var targetUser = DBContext.Users
                                      .FirstOrDefault(t => t.Id == UserId);

            if (targetUser == null
                || !targetUser.CoachAssigns.Any(t => t.CoachId == user.Id))
            {
                return new HttpUnauthorizedResult();
            }

            IQueryable<Activity> query;

            // Plain, untracked entities: proxies, or the user already loaded above, would make the
            // Json serializer loop through the navigations
            DBContext.Configuration.ProxyCreationEnabled = false;
            query = DBContext.Activities.AsNoTracking().Where(t => t.UserId == UserId
                                                    && !(t.IsDeleted));


            var results = tableModel.FetchRows(dtParams, query);
            return Json(results);
        }

        #region Activity charts

        /// <summary>
        /// Rebuilds the activity table's only filter. Each non-deleted activity's Id is paired with
        /// its type code, and activityTypes supplies the choices and their labels.
        /// </summary>
        private void SetupActivityTableFilters()
        {
            tableModel.ClearFilters();

            tableModel.AddFilter("Activity Type",
                                DBContext.Activities
                                    .Where(t => !(t.IsDeleted))
                                    .Select(t => new FilterRecord
                                    {
                                        TableID = t.Id,
                                        FilterID = t.Type.ToString()
                                    })
                                    .AsQueryable(),
                activityTypes);
        }

        /// <summary>
        /// Soft-deletes the given activities by setting IsDeleted and DateModified, looking each id
        /// up with the same admin-or-coach rule as Activity. Ids that match nothing, or that the
        /// caller may not reach, are recorded as false under the raw id. Activities found are
        /// recorded as true under their title and start date. A null or empty ids array saves
        /// nothing.
        /// </summary>
        [AddUserParameter("user")]
        public ActionResult DeleteActivity(string[] ids, User user)
        {
            var results = new Dictionary<string, bool>();
            var IsAdmin = ((UserPermissions)user.AccessLevel).MatchesPermission(UserPermissions.UserAdmin);

            if (ids != null && ids.Length > 0)
            {
                foreach (var id in ids)
                {
                    try
                    {
                        var activity =
                        DBContext.Activities.FirstOrDefault(t => t.Id == id && (IsAdmin || t.User.CoachAssigns.Any(x => x.CoachId == user.Id)));
                        if (activity != null)
                        {
                            activity.IsDeleted = true;
                            activity.DateModified = DateTime.UtcNow;
                        }

                        // Found activities are keyed by title and start day (dd/MM/yyyy), so the
                        // client can show readable names instead of ids.
                        results[activity != null
                            ? $"{activity.Title} - {activity.StartTime.Value.ToString("dd/MM/yyyy")}"
                            : id] = activity != null;

                    }
                    catch (Exception)
                    {
                        throw;
                    }
                }

                // One save commits every flagged activity at once. An exception inside the loop
                // propagates before this point, so none of them are saved.
                DBContext.SaveChanges();

            }

            return Json(new
            {
                success = results.Where(t => !t.Value).Count(),
                data = results
            });
        }

        /// <summary>
        /// Permanently removes the given activities and their BLE samples, using the same access
        /// rule and result keys as DeleteActivity. Each activity is committed on its own, so
        /// activities already handled stay removed if a later one throws. In that case the response
        /// carries success = 1 and only the results gathered so far.
        /// </summary>
        [AddUserParameter("user")]
        public ActionResult PermDeleteActivity(string[] ids, User user)
        {
            var results = new Dictionary<string, bool>();
            var IsAdmin = ((UserPermissions)user.AccessLevel).MatchesPermission(UserPermissions.UserAdmin);

            if (ids != null && ids.Length > 0)
            {
                foreach (var id in ids)
                {
                    try
                    {
                        var activity =
                            DBContext.Activities.FirstOrDefault(t => t.Id == id && (IsAdmin || t.User.CoachAssigns.Any(x => x.CoachId == user.Id)));
                        if (activity != null)
                        {
                            // Remove ble data
                            var bleData = activity.BleDatas;
                            // BLE rows are removed and saved before the activity itself, so no
                            // sample still points at the activity when it goes.
                            DBContext.BleDatas.RemoveRange(bleData);
                            DBContext.SaveChanges();

                            // Now remove activity
                            DBContext.Activities.Remove(activity);
                            DBContext.SaveChanges();
                        }

                        // Title and StartTime are still readable after removal because the
                        // activity object stays in memory.
                        results[activity != null
                            ? $"{activity.Title} - {activity.StartTime.Value.ToString("dd/MM/yyyy")}"
                            : id] = activity != null;
                    }
                    catch (Exception)
                    {
                        return Json(new
                        {
                            success = 1,
                            data = results
                        });
                    }
                }
            }

            return Json(new
            {
                success = results.Where(t => !t.Value).Count(),
                data = results
            });
        }

        // This function returns the chart data for multiple properties at once
        public ActionResult ActivityChartDataBulk(string Id, string[] Properties)
        {
            // Collects one chart response per requested property. The BLE samples are loaded once
            // and handed to ActivityChartData, which would otherwise reload them for every
            // property. Each entry in data is the JsonResult for one property, in request order.
            // When the activity does not exist, bleData is null and each entry carries the
            // not-found message.
            var results = new List<ActionResult>();

            var bleData = DBContext.Activities.FirstOrDefault(t => t.Id == Id)?.BleDatas.ToList();

            foreach (var property in Properties)
            {
                var propResult = ActivityChartData(Id, property, bleData);
                results.Add(propResult);
            }

            return Json(new
            {
                success = true,
                data = results,
            });
        }

        /// <summary>
        /// Builds one chart series for an activity, chosen by Property. Speed, Pace, BPM, Cadence
        /// and Elevation average the samples that share a Seconds value and label each point mm:ss
        /// or h:mm:ss. BPMZones counts samples per heart-rate band. HRHistory and HRVHistory cover
        /// the user's ten latest HRV sessions. A BleData list passed in is used as is; otherwise
        /// the samples are loaded from the activity.
        /// </summary>
        public ActionResult ActivityChartData(string Id, string Property, List<BleData> BleData = null)
        {
            var activity =
                DBContext.Activities.FirstOrDefault(t => t.Id == Id);


            if (!string.IsNullOrWhiteSpace(Property)
                && activity != null)
            {
                if (BleData == null)
                {
                    BleData = activity.BleDatas.ToList();
                }

                if (Property == "Speed" || Property == "Pace")
                {
                    // Samples are grouped by whole Seconds and ordered by it, so each chart point
                    // stands for one second of the activity even when several samples fall in it.
                    var bleGroupedBySeconds =
                        from b in BleData
                        group b by b.Seconds
                        into g
                        orderby g.Key
                        select g;

                    List<ChartDataPoint> points;

                    // For walks and runs the per-sample MPH values are rescaled so that their mean
                    // matches the activity's overall distance over time.
                    if (activity.Type == ActivityType.Walk || activity.Type == ActivityType.Run)
                    {
                        var avg = BleData.Average(t => t.MPH);
                        // factor is the relative gap between the overall speed (greatest Dist over
                        // greatest Seconds, times 3.6) and the mean MPH. For example, 5000 / 1500
                        // × 3.6 = 12 against a mean of 10 gives factor 0.2, so every sample is
                        // multiplied by 1.2 and the series mean becomes 12.
                        var factor = (BleData.Max(t => t.Dist) /
                                      BleData.Max(t => t.Seconds) * 3.6 - avg) / avg;


                        points = bleGroupedBySeconds.Select(t => new ChartDataPoint
                        {
                            Key = secondsToTimeString(t.Key),
                            Value = t.Average(x => x.MPH * (1 + factor))
                        }).ToList();
                    }
                    else
                    {
                        // Other types use MPH indoors and GPSPM outdoors, with no rescaling.
                        points = bleGroupedBySeconds.Select(t => new ChartDataPoint
                        {
                            Key = secondsToTimeString(t.Key),
                            Value = t.Average(x => activity.Indoor ? x.MPH : x.GPSPM)
                        }).ToList();
                    }

                    if (Property == "Pace")
                    {
                        // Pace is 60 divided by speed, capped at 20 so stops don't spike the
                        // chart. Speed 12 gives 5, speed 2 would give 30 and is shown as 20, and
                        // speed 0 is shown as 20.
                        points.ForEach(t => t.Value = (t.Value == 0 || 60.0 / t.Value > 20) ? 20 : 60.0 / t.Value);
                    }

                    return Json(new
                    {
                        success = true,
                        data = points,
                    });
                }

                if (Property == "BPM")
                {
                    var bleGroupedBySeconds =
                        from b in BleData
                        group b by b.Seconds
                        into g
                        orderby g.Key
                        select g;

                    // One point per second: the mean BPM of that second's samples.
                    var points = bleGroupedBySeconds.Select(t => new ChartDataPoint
                    {
                        Key = secondsToTimeString(t.Key),
                        Value = t.Average(x => x.BPM)
                    }).ToList();

                    return Json(new
                    {
                        success = true,
                        data = points,
                    });
                }

                if (Property == "BPMZones")
                {
                    // Counts samples per fixed heart-rate band, not seconds or a share of the
                    // total. The bands are the same for every user.
                    var points = new List<ChartDataPoint>()
                    {
                        new ChartDataPoint
                        {
                            Key = "Light",
                            Value = BleData.Where(t => t.BPM <=121).Count()
                        },
                        new ChartDataPoint
                        {
                            Key = "Fat Burn",
                            Value = BleData.Where(t => t.BPM >= 122 && t.BPM <= 140).Count()
                        },
                        new ChartDataPoint
                        {
                            Key = "Aerobic",
                            Value = BleData.Where(t => t.BPM >= 141 && t.BPM <= 158).Count()
                        },
                        new ChartDataPoint
                        {
                            Key = "Threshold",
                            Value = BleData.Where(t => t.BPM >= 159 && t.BPM <= 172).Count()
                        },
                        new ChartDataPoint
                        {
                            Key = "Maximal",
                            Value = BleData.Where(t => t.BPM >= 173).Count()
                        }
                    };

                    return Json(new
                    {
                        success = true,
                        data = points,
                    });
                }

                if (Property == "Cadence")
                {
                    var bleGroupedBySeconds =
                        from b in BleData
                        group b by b.Seconds
                        into g
                        orderby g.Key
                        select g;

                    // Same per-second grouping as BPM, averaging Cadence instead.
                    var points = bleGroupedBySeconds.Select(t => new ChartDataPoint
                    {
                        Key = secondsToTimeString(t.Key),
                        Value = t.Average(x => x.Cadence)
                    }).ToList();

                    return Json(new
                    {
                        success = true,
                        data = points,
                    });
                }

                if (Property == "Elevation")
                {
                    var bleGroupedBySeconds =
                        from b in BleData
                        group b by b.Seconds
                        into g
                        orderby g.Key
                        select g;

                    // Same per-second grouping, averaging Elevation.
                    var points = bleGroupedBySeconds.Select(t => new ChartDataPoint
                    {
                        Key = secondsToTimeString(t.Key),
                        Value = t.Average(x => x.Elevation)
                    }).ToList();

                    return Json(new
                    {
                        success = true,
                        data = points,
                    });
                }

                if (Property == "HRHistory")
                {
                    var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                    // Takes the same user's ten most recent HRV sessions that have samples, newest
                    // first. Each Key is the session's StartTime in seconds since the Unix epoch,
                    // computed in SQL by DbFunctions.DiffSeconds and turned into a string. Each
                    // Value is the session's mean BPM. The query stays unexecuted until the Json
                    // result is written.
                    var Points =
                        DBContext.Activities.Where(a => a.Type == ActivityType.Hrv && a.UserId == activity.User.Id && a.BleDatas.Count() > 0)
                                             .OrderByDescending(t => t.StartTime).Take(10)
                                             .GroupJoin(DBContext.BleDatas,
                                                 activities => activities.Id,
                                                 data => data.ActivityId,
                                                 (activities, bleData) =>
                                                     new ChartDataPoint
                                                     {
                                                         Key = DbFunctions.DiffSeconds(epoch, activities.StartTime.Value).ToString(),
                                                         Value = bleData.Average(t => t.BPM)
                                                     });
                    return Json(new
                    {
                        success = true,
                        data = Points
                    });
                }

                if (Property == "HRVHistory")
                {
                    var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                    // Same session selection and keys as HRHistory, but Value is the HRV of each
                    // session's newest sample by DateCreated.
                    var Points =
                        DBContext.Activities.Where(a => a.Type == ActivityType.Hrv && a.UserId == activity.User.Id && a.BleDatas.Count() > 0)
                                             .OrderByDescending(t => t.StartTime).Take(10)
                                             .GroupJoin(DBContext.BleDatas,
                                                 activities => activities.Id,
                                                 data => data.ActivityId,
                                                 (activities, bleData) =>
                                                     new ChartDataPoint
                                                     {
                                                         Key = DbFunctions.DiffSeconds(epoch, activities.StartTime.Value).ToString(),
                                                         Value = bleData.OrderByDescending(t => t.DateCreated).FirstOrDefault().HRV.Value
                                                     });
                    return Json(new
                    {
                        success = true,
                        data = Points
                    });
                }

                // Reached when Property matches none of the names above; the comparisons are
                // case-sensitive.
                return Json(new
                {
                    success = false,
                    message = "Invalid attribute provided."
                });
            }

            return Json(new
            {
                success = false,
                message = "Activity does not exist or attribute not provided."
            });
        }
        #endregion

        /// <summary>
        /// Split counterpart of ActivityChartDataBulk. The samples are loaded once, and each
        /// property goes through ActivitySplitData with the default split size of one minute or one
        /// distance unit.
        /// </summary>
        [AddDisplayUnitParameter("displayUnit")]
        public ActionResult ActivitySplitDataBulk(string Id, string[] Properties, DisplayUnit displayUnit)
        {
            var results = new List<ActionResult>();

            var bleData = DBContext.Activities.FirstOrDefault(t => t.Id == Id)?.BleDatas.ToList();

            foreach (var property in Properties)
            {
                var propResult = ActivitySplitData(Id, property, displayUnit, bleData);
                results.Add(propResult);
            }

            return Json(new
            {
                success = true,
                data = results,
            });
        }

        #region Activity split charts
        /// <summary>
        /// Turns an activity's samples into split bars. SpeedTime and PaceTime split by elapsed
        /// minutes; SpeedDistance and PaceDistance split by kilometres or miles, per displayUnit.
        /// SplitModifier widens each split, so 2 gives two-minute or two-unit splits. Speed is
        /// split distance per hour and pace is minutes per distance unit. Each branch orders the
        /// splits by Key and relabels the last, possibly partial, split with where it actually
        /// ends.
        /// </summary>
        [AddDisplayUnitParameter("displayUnit")]
        public ActionResult ActivitySplitData(string Id, string Property, DisplayUnit displayUnit,
            List<BleData> BleData = null, int SplitModifier = 1)
        {
            var activity =
                DBContext.Activities.FirstOrDefault(t => t.Id == Id);


            if (!string.IsNullOrWhiteSpace(Property)
                && activity != null)
            {
                if (BleData == null)
                {
                    BleData = activity.BleDatas.ToList();
                }

                // Unit suffix for distance labels, matching the divisor GetSplitData picks for the
                // same displayUnit.
                var distUnit = displayUnit == DisplayUnit.METRIC ? "km" : "mi";

                if (Property == "SpeedTime")
                {
                    var result = GetSplitData("time", BleData, displayUnit, SplitModifier);

                    var orderedResult =
                        result.OrderBy(t => t.Key);

                    // The highest key marks the last split, the one that may be partial.
                    int lastKey = orderedResult.Max(t => t.Key);

                    // Time labels show where each split ends. Full splits end at Key × 60 seconds,
                    // and the last ends at its start plus its own Time. For example, with modifier
                    // 1, a last key of 26 and Time 40 give 25 × 60 + 40 = 1540 s, labelled 25:40.
                    var points = orderedResult
                        .Select(t => new SplitDataPoint
                        {
                            Key = secondsToTimeString((t.Key == lastKey)
                                ? ((t.Key - SplitModifier) * 60 + t.Time)
                                : (t.Key * 60)),
                            Value = (t.Time == 0) ? 0 : t.Distance / (t.Time / 60.0 / 60.0),
                            BPM = t.BPM,
                            Steps = t.Steps,
                            Stat = Math.Round(t.Distance, 2).ToString("F"),
                        }).ToList();

                    return Json(new
                    {
                        success = true,
                        data = points,
                    });
                }

                if (Property == "SpeedDistance")
                {
                    var result = GetSplitData("distance", BleData, displayUnit, SplitModifier);

                    var orderedResult =
                        result.OrderBy(t => t.Key);

                    int lastKey = orderedResult.Max(t => t.Key);

                    // Distance labels: full splits show their whole-unit end, and the last shows
                    // its start plus its own distance. For example, key 6 with modifier 1 and 0.42
                    // km gives 5.42 km. Stat carries the split's time instead.
                    var points = orderedResult
                        .Select(t => new SplitDataPoint
                        {
                            Key = ((t.Key == lastKey)
                                ? Math.Round((t.Key - SplitModifier) + t.Distance, 2).ToString()
                                : t.Key.ToString()) + " " + distUnit,
                            Value = (t.Time == 0) ? 0 : t.Distance / (t.Time / 60.0 / 60.0),
                            BPM = t.BPM,
                            Steps = t.Steps,
                            Stat = secondsToTimeString(t.Time),
                        }).ToList();

                    return Json(new
                    {
                        success = true,
                        data = points,
                    });
                }

                if (Property == "PaceTime")
                {
                    var result = GetSplitData("time", BleData, displayUnit, SplitModifier);

                    var orderedResult =
                        result.OrderBy(t => t.Key);

                    int lastKey = orderedResult.Max(t => t.Key);

                    // Pace is minutes per distance unit, so 300 s over 1 km gives 5.0. Splits with
                    // no distance get 0.
                    var points = orderedResult
                        .Select(t => new SplitDataPoint
                        {
                            Key = secondsToTimeString((t.Key == lastKey)
                                ? ((t.Key - SplitModifier) * 60 + t.Time)
                                : (t.Key * 60)),
                            Value = (t.Distance == 0) ? 0 : (t.Time / 60.0) / t.Distance,
                            BPM = t.BPM,
                            Steps = t.Steps,
                            Stat = Math.Round(t.Distance, 2).ToString("F"),
                        }).ToList();

                    return Json(new
                    {
                        success = true,
                        data = points,
                    });
                }

                if (Property == "PaceDistance")
                {
                    var result = GetSplitData("distance", BleData, displayUnit, SplitModifier);

                    var orderedResult =
                        result.OrderBy(t => t.Key);

                    int lastKey = orderedResult.Max(t => t.Key);

                    // Same labels and Stat as SpeedDistance, with pace values as in PaceTime.
                    var points = orderedResult
                        .Select(t => new SplitDataPoint
                        {
                            Key = ((t.Key == lastKey)
                                ? Math.Round((t.Key - SplitModifier) + t.Distance, 2).ToString()
                                : t.Key.ToString()) + " " + distUnit,
                            Value = (t.Distance == 0) ? 0 : (t.Time / 60.0) / t.Distance,
                            BPM = t.BPM,
                            Steps = t.Steps,
                            Stat = secondsToTimeString(t.Time)
                        }).ToList();

                    return Json(new
                    {
                        success = true,
                        data = points,
                    });
                }

                return Json(new
                {
                    success = false,
                    message = "Invalid attribute provided."
                });
            }

            return Json(new
            {
                success = false,
                message = "Activity does not exist or attribute not provided."
            });
        }

        /// <summary>
        /// Formats a count of seconds as mm:ss, or as h:mm:ss from one hour up. Minutes and seconds
        /// are zero-padded but hours are not: 125 gives 02:05 and 3725 gives 1:02:05.
        /// </summary>
        private string secondsToTimeString(int seconds)
        {
            double minTotal = Math.Floor(seconds / 60.0);
            seconds %= 60;

            if (minTotal > 59)
            {
                double hoursTotal = Math.Floor(minTotal / 60);
                minTotal %= 60;
                return hoursTotal + ":" + ((minTotal < 10) ? "0" : "") + minTotal +
                       ":" + ((seconds < 10) ? "0" : "") + seconds;
            }
            else
            {
                return ((minTotal < 10) ? "0" : "") + minTotal + 
                    ":" + ((seconds < 10) ? "0" : "") + seconds;
            }
        }

        /// <summary>
        /// Cuts samples into consecutive splits and measures each split on its own. For time,
        /// samples are grouped by the ceiling of Seconds over 60 × SplitModifier; for distance, by
        /// the ceiling of Dist over the metre length of a kilometre or mile times SplitModifier.
        /// Each group's Dist and Seconds are then made relative to the previous group's maxima,
        /// which relies on both growing through the activity. Any other splitBy returns null.
        /// </summary>
        private List<SplitData> GetSplitData(string splitBy, List<BleData> BleData, DisplayUnit displayUnit, int SplitModifier)
        {
            // Metres in one display unit: 1000 for kilometres, 1609.34 for miles.
            double distDivide = (displayUnit == DisplayUnit.METRIC) ? 1000 : 1609.34;
            // The grouping loop below overwrites Dist and Seconds on the samples it holds, and it
            // works on the list returned by CloneList rather than the one passed in.
            BleData = BleData.CloneList();

            IEnumerable<IGrouping<int, BleData>> bleGrouped;

            if (splitBy == "time")
            {
                // Split number for time. With modifier 1, seconds 1–60 fall in split 1 and 61–120
                // in split 2. A sample at exactly 0 goes to split 1 rather than a split 0.
                bleGrouped = from BleData b in BleData
                             group b by b.Seconds == 0 ? 1 : (int)Math.Ceiling(b.Seconds / (60.0 * SplitModifier)) into g
                             orderby g.Key
                             select g;
            }
            else if (splitBy == "distance")
            {
                // Split number for distance. With kilometres and modifier 1, anything above 0 up
                // to 1000 m falls in split 1 and anything above 1000 up to 2000 m in split 2. A
                // sample at 0 m goes to split 1.
                bleGrouped = from BleData b in BleData
                             group b by b.Dist == 0 ? 1 : (int)Math.Ceiling(b.Dist / (distDivide * SplitModifier)) into g
                             orderby g.Key
                             select g;
            }
            else
            {
                return null;
            }

            var processedBleData = new Dictionary<int, List<BleData>>();

            double lastDist = 0;
            int lastTime = 0;

            // Walks the groups in ascending key order, carrying the previous group's greatest Dist
            // and Seconds in lastDist and lastTime. The maxima are read before the subtraction, so
            // they stay absolute. For example, if split 1 ends at 980 m and 300 s, a split-2
            // sample at 1500 m and 450 s becomes 520 m and 150 s.
            bleGrouped.ToList().ForEach(g =>
            {
                var maxDist = g.Max(t => t.Dist);
                var maxTime = g.Max(t => t.Seconds);
                var newGroup = g.ToList();
                newGroup.ForEach(b => { b.Dist = b.Dist - lastDist; b.Seconds = b.Seconds - lastTime; });

                lastDist = maxDist;
                lastTime = maxTime;

                processedBleData.Add(g.Key, newGroup);
            });

            // Key is scaled back by SplitModifier so it names the split's end; group 3 with
            // modifier 2 becomes 6. Distance is the split's greatest relative Dist in display
            // units, and Time is its greatest relative Seconds. Callers sort by Key instead of
            // relying on dictionary order.
            return processedBleData.Select(b => new SplitData
            {
                Key = b.Key * SplitModifier,
                Distance = b.Value.Max(t => t.Dist / distDivide),
                Time = b.Value.Max(t => t.Seconds),
                BPM = (int)Math.Round(b.Value.Average(t => t.BPM)),
                Steps = (int)Math.Round(b.Value.Average(t => t.Steps))
            }).ToList();
        }
        #endregion

        #region Activity map (RUN ONLY)
        /// <summary>
        /// Returns an activity's sample coordinates in creation order for the map, leaving out
        /// samples with a zero latitude or longitude. For CrossFit and Gym only the first located
        /// point is kept, so start and end are the same point. With no located samples, data is
        /// empty and start and end are null.
        /// </summary>
        public ActionResult ActivityMapData(string Id)
        {
            var activity =
                DBContext.Activities.FirstOrDefault(t => t.Id == Id);

            if (activity != null)
            {
                var bleData = activity.BleDatas.OrderBy(t => t.DateCreated).ToList();

                var latlongPoints = new List<double[]>();

                foreach (var point in bleData)
                {
                    // This is fine since it doesn't take into account location
                    // and so will remain static once pressed.

                    if (point.Lat != 0 && point.Long != 0)
                    {
                        latlongPoints.Add(new double[] { point.Lat, point.Long });

                        if (pointTypes.Contains(activity.Type))
                        {
                            break;
                        }
                    }
                }

                // Displays an end point for activities. 
                // But doesn't if its a flat track run (only start point).
                // This completes the image.

                return Json(new
                {
                    success = true,
                    data = latlongPoints.ToArray(),
                    start = latlongPoints.FirstOrDefault(),
                    end = latlongPoints.LastOrDefault()
                });
            }

            return Json(new
            {
                success = false,
                message = "Activity does not exist."
            });
        }
        #endregion

        // This is for the admin view
        [AddUserParameter("user")]
        public ActionResult Index(User user, DateTime? date)
        {
            // Admin user list page. It prepares the Gender filter HTML for the table and passes
            // date through to the view.
            ViewData["UserName"] = string.Format("{0} {1}", user.FirstName, user.LastName);
            ViewData["UserDate"] = date;
            SetupUserTableFilters();
            ViewBag.FilterHTML = tableModel.GetFilterHTML();
            ViewBag.IsCoach = false;
            return View();
        }

        [AddUserParameter("user")]
        public ActionResult CoachIndex(User user, DateTime? date)
        {
            ViewData["UserName"] = string.Format("{0} {1}", user.FirstName, user.LastName);
            ViewData["UserDate"] = date;
            SetupUserTableFilters();
            ViewBag.FilterHTML = tableModel.GetFilterHTML();
            ViewBag.IsCoach = true;

            // The coach view gets the users assigned to this coach as its model.
            var users = DBContext.CoachAssigns.Where(w => w.CoachId == user.Id).Select(s => s.User).ToList();

            var userView = new UserListView
            {
                Users = users
            };
            return View(userView);
        }

        [AddUserParameter("user")]
        public ActionResult Search(User user, string SearchText)
        {
            // Search text is only handed to the view; no query is run here.
            ViewData["UserName"] = string.Format("{0} {1}", user.FirstName, user.LastName);
            ViewData["Search"] = SearchText;
            SetupUserTableFilters();
            ViewBag.FilterHTML = tableModel.GetFilterHTML();
            ViewBag.IsCoach = false;

            // If user is not admin then redirect to coach index
            if (((UserPermissions)user.AccessLevel).MatchesPermission(UserPermissions.UserCoach))
            {
                ViewBag.IsCoach = true;
                return View("CoachIndex");
            }

            return View("Index");
        }

        /// <summary>
        /// Admin-only table rows of all users. Two optional ranges apply: one on the user's
        /// DateCreated and one on activity StartTime. Each row carries the user's latest
        /// non-deleted activity start inside the activity range. Both ranges parse as in
        /// ActivityRowJSON, with each end day pushed to the next midnight.
        /// </summary>
        [HttpPost]
        [AddUserParameter("user")]
        public ActionResult RowJSON(DTParameters dtParams, FormCollection formData, User user)
        {
            if (!((UserPermissions)user.AccessLevel).MatchesPermission(UserPermissions.UserAdmin))
            {
                return new HttpUnauthorizedResult();
            }

            SetupUserTableFilters();

            // Custom, because we are given string data. We need to compile a proper datetime.

            DateTime StartDate = String.IsNullOrWhiteSpace(formData["ContextData[StartDate]"])
                               ? DateTime.MinValue
                               : DateTime.Parse(formData["ContextData[StartDate]"]).Date;
            DateTime EndDate = String.IsNullOrWhiteSpace(formData["ContextData[EndDate]"])
                               ? DateTime.MaxValue
                               : DateTime.Parse(formData["ContextData[EndDate]"]).Date.AddDays(1);

            // Second, independent range, applied to when the user account was created rather than
            // to activities.
            DateTime StartDateUser = String.IsNullOrWhiteSpace(formData["ContextData[StartDateUser]"])
                               ? DateTime.MinValue
                               : DateTime.Parse(formData["ContextData[StartDateUser]"]).Date;
            DateTime EndDateUser = String.IsNullOrWhiteSpace(formData["ContextData[EndDateUser]"])
                               ? DateTime.MaxValue
                               : DateTime.Parse(formData["ContextData[EndDateUser]"]).Date.AddDays(1);

            // Create a joined projection of all users and their last activity.
            var query =
                DBContext.Users
                    .Where(w => (w.DateCreated >= StartDateUser) && (w.DateCreated <= EndDateUser))
                    .GroupJoin(DBContext.Activities.Where(a => a.StartTime >= StartDate && a.StartTime <= EndDate && !(a.IsDeleted)),
                               selectedUser => selectedUser.Id,
                               activity => activity.UserId,
                               (selectedUser, activites) =>
                                   new AdminViewUser
                                   {
                                       Id = selectedUser.Id,
                                       FirstName = selectedUser.FirstName,
                                       LastName = selectedUser.LastName,
                                       RoutinesAssigned = selectedUser.RoutineAssigns.Count(t => t.Routine.CoachId == user.Id),
                                       Email = selectedUser.Email,
                                       Gender = selectedUser.Gender,
                                       DOB = selectedUser.DOB,
                                       IsCoach = selectedUser.AccessLevel == (int)UserPermissions.Coach,
                                       AutoEmail = false,
                                       LastActivityDate = activites.Max(t => t.StartTime),
                                       DateCreated = selectedUser.DateCreated
                                   });

            // When either activity bound is set, users with no activity in that range are dropped.
            // With no activity bounds, every user in the creation range is listed, including users
            // who never logged an activity.
            if (StartDate != DateTime.MinValue || EndDate != DateTime.MaxValue)
            {
                query = query.Where(t => t.LastActivityDate != null);
            }

            var results = tableModel.FetchRows(dtParams, query);
            return Json(results);
        }

        /// <summary>
        /// Coach version of RowJSON, with the same ranges and projection. Only users linked to the
        /// caller by a CoachAssign are included, and that link is the only permission check.
        /// </summary>
        [HttpPost]
        [AddUserParameter("user")]
        public ActionResult CoachRowJSON(DTParameters dtParams, FormCollection formData, User user)
        {
            SetupUserTableFilters();

            // Custom, because we are given string data. We need to compile a proper datetime.

            DateTime StartDate = String.IsNullOrWhiteSpace(formData["ContextData[StartDate]"])
                               ? DateTime.MinValue
                               : DateTime.Parse(formData["ContextData[StartDate]"]).Date;
            DateTime EndDate = String.IsNullOrWhiteSpace(formData["ContextData[EndDate]"])
                               ? DateTime.MaxValue
                               : DateTime.Parse(formData["ContextData[EndDate]"]).Date.AddDays(1);

            DateTime StartDateUser = String.IsNullOrWhiteSpace(formData["ContextData[StartDateUser]"])
                               ? DateTime.MinValue
                               : DateTime.Parse(formData["ContextData[StartDateUser]"]).Date;
            DateTime EndDateUser = String.IsNullOrWhiteSpace(formData["ContextData[EndDateUser]"])
                               ? DateTime.MaxValue
                               : DateTime.Parse(formData["ContextData[EndDateUser]"]).Date.AddDays(1);

            // Ids of the users assigned to this coach, used as the membership test in the user
            // query below.
            var coachAssigns = DBContext.CoachAssigns.Where(w => w.CoachId == user.Id).Select(s => s.UserId).AsEnumerable();

            // Create a joined projection of all users and their last activity.
            var query =
                DBContext.Users
                    .Where(w => (w.DateCreated >= StartDateUser) && (w.DateCreated <= EndDateUser) && coachAssigns.Contains(w.Id))
                    .GroupJoin(DBContext.Activities.Where(a => a.StartTime >= StartDate && a.StartTime <= EndDate && !(a.IsDeleted)),
                               selectedUser => selectedUser.Id,
                               activity => activity.UserId,
                               (selectedUser, activites) =>
                                   new AdminViewUser
                                   {
                                       Id = selectedUser.Id,
                                       FirstName = selectedUser.FirstName,
                                       LastName = selectedUser.LastName,
                                       RoutinesAssigned = selectedUser.RoutineAssigns.Count(t => t.Routine.CoachId == user.Id),
                                       Email = selectedUser.Email,
                                       Gender = selectedUser.Gender,
                                       DOB = selectedUser.DOB,
                                       IsCoach = selectedUser.AccessLevel == (int)UserPermissions.Coach,
                                       AutoEmail = false,
                                       LastActivityDate = activites.Max(t => t.StartTime),
                                       DateCreated = selectedUser.DateCreated
                                   });

            if (StartDate != DateTime.MinValue || EndDate != DateTime.MaxValue)
            {
                query = query.Where(t => t.LastActivityDate != null);
            }

            var results = tableModel.FetchRows(dtParams, query);
            return Json(results);
        }

        /// <summary>
        /// Rebuilds the user table's only filter, pairing each user's Id with their Gender and
        /// offering the Male and Female choices from genders.
        /// </summary>
        private void SetupUserTableFilters()
        {
            tableModel.ClearFilters();

            tableModel.AddFilter("Gender",
                DBContext.Users
                    .Select(t => new FilterRecord
                    {
                        TableID = t.Id,
                        FilterID = t.Gender
                    })
                    .AsQueryable(),
                genders);
        }

        /// <summary>
        /// Invites someone by email to be coached by the caller. An address that fails server-side
        /// validation returns salert = true. The invite is refused with plain success = false when
        /// the caller already coaches that user or has a pending user or coach invitation for them.
        /// Otherwise a PendingUserInvited row is saved and one of two HTML emails is sent,
        /// depending on whether an account with that email exists.
        /// </summary>
        [AddUserParameter("user")]
        [HttpPost]
        public ActionResult Invite(string email, string firstname, string lastname, User user)
        {
            try
            {
                var validEmail = Validation.IsValidEmail(email);

                // If email fails server side validtion, then proceed no further

                if (!validEmail)
                {
                    return Json(new
                    {
                        success = false,
                        salert = true
                    });
                }

                // invitee is null for an email with no account; the duplicate checks that need a
                // user Id are skipped then.
                User invitee = DBContext.Users.FirstOrDefault(w => w.Email == email);
                bool exist = false;

                if (invitee != null)
                {
                    if (DBContext.CoachAssigns.Any(w => w.UserId == invitee.Id && w.CoachId == user.Id))
                    {
                        exist = true;
                    }
                }

                if (invitee != null)
                {
                    if (DBContext.PendingUserInviteds.Any(w => w.UserId == invitee.Id && w.CoachId == user.Id))
                    {
                        exist = true;
                    }
                }
                // Matches pending user invitations by address too, so an email with no account
                // cannot be invited twice by the same coach.
                if (DBContext.PendingUserInviteds.Any(w => w.UserEmail == email && w.CoachId == user.Id))
                {
                    exist = true;
                }

                if (invitee != null)
                {
                    if (DBContext.PendingCoachInviteds.Any(w => w.UserId == invitee.Id && w.CoachId == user.Id))
                    {
                        exist = true;
                    }
                }

                if (!exist)
                {

                    // The new invitation's Id becomes the Code in the accept and decline links, so
                    // it is saved before the links are built and the mail goes out. If sending
                    // then fails, the saved invitation remains and the response is success =
                    // false.
                    var pendingUserInvited = new PendingUserInvited
                    {
                        Id = Guid.NewGuid().ToString(),
                        CoachId = user.Id,
                        UserId = invitee != null ? invitee.Id : null,
                        UserEmail = email,
                        FirstName = firstname,
                        LastName = lastname,
                        Status = (int)FriendRequestStatus.PendingUserResponse,
                        DateCreated = DateTime.UtcNow,
                        DateModified = DateTime.UtcNow
                    };

                    DBContext.PendingUserInviteds.Add(pendingUserInvited);
                    DBContext.SaveChanges();

                    // The setting is joined to the route with no separator, so it must end in a
                    // slash for the links to resolve.
                    var baseUrl = WebConfigurationManager.AppSettings["BaseLinkUrl"];
                    string acceptlink = baseUrl + "Account/Accept?Code=" + pendingUserInvited.Id;
                    string declinelink = baseUrl + "Account/Decline?Code=" + pendingUserInvited.Id;

                    MailMessage mail = new MailMessage();
                    mail.To.Add(new MailAddress(email, ""));
                    mail.From = new MailAddress("support@fitnessportal.example", "MinoVex");
                    mail.Subject = user.FirstName + " " + user.LastName + " has invited you on MinoVex";

                    string Body = "";

                    if (invitee != null)
                    {
                        Body = EmailHelper.CreateUserExistsInviteEmail(invitee, user, acceptlink, declinelink);
                    }
                    else
                    {

                        // Someone without an account gets the app download link and the names the
                        // coach typed, instead of accept and decline links.
                        string appdownloadlink = "https://apps.fitnessportal.example/sports-app";
                        Body = EmailHelper.CreateUserNotExistsInviteEmail(user, firstname, lastname, appdownloadlink);
                    }


                    mail.AlternateViews.Add(AlternateView.CreateAlternateViewFromString(Body, null, "text/html"));
                    // Host and port come from app settings. A non-numeric port makes
                    // Convert.ToInt32 throw, and the catch turns that into success = false.
                    SmtpClient smtp = new SmtpClient(System.Configuration.ConfigurationManager.AppSettings["SmtpHost"], Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["SmtpPort"]));
                    NetworkCredential NetworkCred = new NetworkCredential("SMTP_USERNAME", "SMTP_PASSWORD");
                    smtp.Credentials = NetworkCred;

                    // Both the message and the client are disposed once Send returns or throws.
                    using (mail) using (smtp) smtp.Send(mail);

                    return Json(new
                    {
                        success = true,
                    });


                }

                return Json(new
                {
                    success = false,
                });
            }
            catch (Exception)
            {
                return Json(new
                {
                    success = false,
                });
            }

        }

        /// <summary>
        /// Resends an invitation whose Id may belong to either a coach invitation or a user
        /// invitation; a coach invitation with that Id takes precedence. The matching row's status
        /// is reset to InvitePending and saved before the mail is built, and the same Id is reused
        /// as the Code in the links. An existing account gets accept and decline links. Otherwise
        /// the download-link email goes to the stored address, with names filled in only from a
        /// user invitation.
        /// </summary>
        [AddUserParameter("user")]
        [HttpPost]
        public ActionResult Reinvite(string Id, User user)
        {
            try
            {
                var coachInvite = DBContext.PendingCoachInviteds.FirstOrDefault(w => w.Id == Id);
                var userInvite = DBContext.PendingUserInviteds.FirstOrDefault(w => w.Id == Id);

                User invitee;
                // Only the user-invitation branch sets this address; it is used when no account
                // matches the invitation.
                string userEmail = "";

                if (coachInvite != null)
                {
                    coachInvite.Status = (int)FriendRequestStatus.InvitePending;
                    DBContext.SaveChanges();
                    invitee = DBContext.Users.FirstOrDefault(w => w.Id == coachInvite.UserId);
                }
                else
                {
                    userInvite.Status = (int)FriendRequestStatus.InvitePending;
                    DBContext.SaveChanges();
                    userEmail = userInvite.UserEmail;
                    invitee = DBContext.Users.FirstOrDefault(w => w.Id == userInvite.UserId);
                }

                var baseUrl = WebConfigurationManager.AppSettings["BaseLinkUrl"];
                string acceptlink = baseUrl + "Account/Accept?Code=" + Id;
                string declinelink = baseUrl + "Account/Decline?Code=" + Id;

                MailMessage mail = new MailMessage();

                mail.From = new MailAddress("support@fitnessportal.example", "MinoVex");
                mail.Subject = user.FirstName + " " + user.LastName + " has invited you on MinoVex";

                string Body = "";

                if (invitee != null)
                {
                    mail.To.Add(new MailAddress(invitee.Email, ""));
                    Body = EmailHelper.CreateUserExistsInviteEmail(invitee, user, acceptlink, declinelink);
                }
                else
                {
                    mail.To.Add(new MailAddress(userEmail, ""));
                    string appdownloadlink = "https://apps.fitnessportal.example/sports-app";

                    if (coachInvite != null)
                    {
                        Body = EmailHelper.CreateUserNotExistsInviteEmail(user, "", "", appdownloadlink);
                    }
                    else
                    {
                        Body = EmailHelper.CreateUserNotExistsInviteEmail(user, userInvite.FirstName, userInvite.LastName, appdownloadlink);
                    }
                }

                mail.AlternateViews.Add(AlternateView.CreateAlternateViewFromString(Body, null, "text/html"));
                SmtpClient smtp = new SmtpClient(System.Configuration.ConfigurationManager.AppSettings["SmtpHost"], Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["SmtpPort"]));
                NetworkCredential NetworkCred = new NetworkCredential("SMTP_USERNAME", "SMTP_PASSWORD");
                smtp.Credentials = NetworkCred;

                using (mail) using (smtp) smtp.Send(mail);

                return Json(new
                {
                    success = true,
                });


            }
            catch (Exception)
            {
                return Json(new
                {
                    success = false,
                });
            }

        }

        /// <summary>
        /// Accepts a coach invitation. It adds a CoachAssign linking the invitation's coach and
        /// user, deletes the invitation, saves, and then mails the invited user. An Id that matches
        /// no coach invitation returns success = false. If only the mail fails, the assignment is
        /// already saved and the response is still false.
        /// </summary>
        [AddUserParameter("user")]
        [HttpPost]
        public ActionResult Accept(string Id, User user)
        {
            try
            {
                var coachInvite = DBContext.PendingCoachInviteds.FirstOrDefault(w => w.Id == Id);

                if (coachInvite != null)
                {
                    // The assignment copies the coach and user from the invitation, not from the
                    // caller, so the link matches what was originally offered.
                    DBContext.CoachAssigns.Add(new CoachAssign
                    {
                        Id = Guid.NewGuid().ToString(),
                        CoachId = coachInvite.CoachId,
                        UserId = coachInvite.UserId,
                        DateCreated = DateTime.UtcNow,
                        DateModified = DateTime.UtcNow
                    });

                    User invitee = DBContext.Users.FirstOrDefault(w => w.Id == coachInvite.UserId);

                    coachInvite.Delete(DBContext);
                    DBContext.SaveChanges();

                    MailMessage mail = new MailMessage();
                    mail.To.Add(new MailAddress(invitee.Email, ""));
                    mail.From = new MailAddress("support@fitnessportal.example", "MinoVex");
                    mail.Subject = user.FirstName + " " + user.LastName + " has accepted you invited to MinoVex";

                    string Body = EmailHelper.CreateAcceptedInviteEmail(invitee, user);

                    mail.AlternateViews.Add(AlternateView.CreateAlternateViewFromString(Body, null, "text/html"));
                    SmtpClient smtp = new SmtpClient(System.Configuration.ConfigurationManager.AppSettings["SmtpHost"], Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["SmtpPort"]));
                    NetworkCredential NetworkCred = new NetworkCredential("SMTP_USERNAME", "SMTP_PASSWORD");
                    smtp.Credentials = NetworkCred;

                    using (mail) using (smtp) smtp.Send(mail);

                    return Json(new
                    {
                        success = true,
                    });


                }

                return Json(new
                {
                    success = false,
                });
            }
            catch (Exception)
            {
                return Json(new
                {
                    success = false,
                });
            }

        }

        /// <summary>
        /// Marks a coach invitation InviteDeclined with a fresh DateModified instead of deleting
        /// it, saves, and mails the invited user. Ids that match no coach invitation return success
        /// = false.
        /// </summary>
        [AddUserParameter("user")]
        [HttpPost]
        public ActionResult Decline(string Id, User user)
        {
            try
            {
                var coachInvite = DBContext.PendingCoachInviteds.FirstOrDefault(w => w.Id == Id);

                if (coachInvite != null)
                {
                    coachInvite.Status = (int)FriendRequestStatus.InviteDeclined;
                    coachInvite.DateModified = DateTime.UtcNow;
                    User invitee = DBContext.Users.FirstOrDefault(w => w.Id == coachInvite.UserId);

                    DBContext.SaveChanges();

                    MailMessage mail = new MailMessage();
                    mail.To.Add(new MailAddress(invitee.Email, ""));
                    mail.From = new MailAddress("support@fitnessportal.example", "MinoVex");
                    mail.Subject = user.FirstName + " " + user.LastName + " has declined your invitation to MinoVex";

                    string Body = EmailHelper.CreateDeclinedInviteEmail(invitee, user);

                    mail.AlternateViews.Add(AlternateView.CreateAlternateViewFromString(Body, null, "text/html"));
                    SmtpClient smtp = new SmtpClient(System.Configuration.ConfigurationManager.AppSettings["SmtpHost"], Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["SmtpPort"]));
                    NetworkCredential NetworkCred = new NetworkCredential("SMTP_USERNAME", "SMTP_PASSWORD");
                    smtp.Credentials = NetworkCred;

                    using (mail) using (smtp) smtp.Send(mail);

                    return Json(new
                    {
                        success = true,
                    });


                }

                return Json(new
                {
                    success = false,
                });
            }
            catch (Exception)
            {
                return Json(new
                {
                    success = false,
                });
            }

        }

        /// <summary>
        /// Withdraws a user invitation by marking it InviteDeclined, the same status Decline uses,
        /// and mails the stored address. The body names the account holder when the invitation's
        /// UserId matches a user; otherwise it uses the names typed at invite time.
        /// </summary>
        [AddUserParameter("user")]
        [HttpPost]
        public ActionResult Cancel(string Id, User user)
        {
            try
            {
                var userInvite = DBContext.PendingUserInviteds.FirstOrDefault(w => w.Id == Id);

                if (userInvite != null)
                {
                    userInvite.Status = (int)FriendRequestStatus.InviteDeclined;
                    userInvite.DateModified = DateTime.UtcNow;
                    DBContext.SaveChanges();

                    MailMessage mail = new MailMessage();
                    mail.To.Add(new MailAddress(userInvite.UserEmail, ""));
                    mail.From = new MailAddress("support@fitnessportal.example", "MinoVex");
                    var invitee = DBContext.Users.FirstOrDefault(w => w.Id == userInvite.UserId);
                    mail.Subject = user.FirstName + " " + user.LastName + " has canceled your invite on MinoVex";

                    string Body = EmailHelper.CreateCanceledInviteEmailNoUser(user, userInvite.FirstName, userInvite.LastName);

                    if (invitee != null)
                    {
                        Body = EmailHelper.CreateCanceledInviteEmail(user, invitee);
                    }

                    mail.AlternateViews.Add(AlternateView.CreateAlternateViewFromString(Body, null, "text/html"));
                    SmtpClient smtp = new SmtpClient(System.Configuration.ConfigurationManager.AppSettings["SmtpHost"], Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["SmtpPort"]));
                    NetworkCredential NetworkCred = new NetworkCredential("SMTP_USERNAME", "SMTP_PASSWORD");
                    smtp.Credentials = NetworkCred;

                    using (mail) using (smtp) smtp.Send(mail);

                    return Json(new
                    {
                        success = true,
                    });


                }

                return Json(new
                {
                    success = false,
                });
            }
            catch (Exception)
            {
                return Json(new
                {
                    success = false,
                });
            }

        }

        /// <summary>
        /// Creates one reminder routine with a single Reminder item running from now until EndDate.
        /// It assigns the routine to each listed user the caller may reach: any user for
        /// administrators, otherwise only users in the caller's UserAssigns. Routine, item and
        /// assignments are saved together by one SaveChanges. The routine is still created when no
        /// listed user qualifies.
        /// </summary>
        [AddUserParameter("user")]
        [HttpPost]
        public async Task<ActionResult> SendReminder(User user, string[] UserIds, DateTime EndDate)
        {
            try
            {
                // Create Routine
                var routine = new Routine
                {
                    Id = Guid.NewGuid().ToString(),
                    CoachId = user.Id,
                    DateCreated = DateTime.UtcNow,
                    DateModified = DateTime.UtcNow,
                    IsReminder = true,
                    Category = (int)RoutineCategory.Forward, //Category 8 is excercise reminders
                    Description = "Completed any activity within before the due date",
                    Name = "Exercise Reminder",
                    Difficulty = 0
                };

                // Create routine Item
                var routineItem = new RoutineItem
                {
                    Id = Guid.NewGuid().ToString(),
                    ActivityType = ActivityType.Reminder,
                    DateCreated = DateTime.UtcNow,
                    DateModified = DateTime.UtcNow,
                    EndDate = EndDate,
                    Order = 0,
                    Instruction = "Complete any activity before the due date",
                    Setting = "Complete 1 activity",
                    RoutineId = routine.Id,
                    StartDate = DateTime.UtcNow
                };

                DBContext.Routines.Add(routine);
                DBContext.RoutineItems.Add(routineItem);

                // Add Routine to activity
                var activityList = new List<RoutineAssign>();
                var IsAdmin = ((UserPermissions)user.AccessLevel).MatchesPermission(UserPermissions.UserAdmin);

                // The reach test runs per id in memory against the caller's UserAssigns
                // collection.
                foreach (var id in UserIds.Where(u => IsAdmin || user.UserAssigns.Any(x => x.UserId == u)))
                {
                    var activity = new RoutineAssign
                    {
                        Id = Guid.NewGuid().ToString(),
                        RoutineId = routine.Id,
                        UserId = id,
                        DateCreated = DateTime.UtcNow,
                        DateModified = DateTime.UtcNow
                    };
                    activityList.Add(activity);
                }

                DBContext.RoutineAssigns.AddRange(activityList);
                DBContext.SaveChanges();

                return Json(new
                {
                    success = true,
                });
            }
            catch (Exception)
            {
                return Json(new
                {
                    success = false,
                });
            }

        }

        /// <summary>
        /// Mails the caller a report of the listed users' activities whose EndTime falls within the
        /// last seven days (UTC), keeping only activities the caller may see. With no such
        /// activity, no mail is sent and success is false.
        /// </summary>
        [AddUserParameter("user")]
        [HttpPost]
        public async Task<ActionResult> SendReport(User user, string[] UserIds)
        {
            try
            {
                var date = DateTime.UtcNow.AddDays(-7);
                var IsAdmin = ((UserPermissions)user.AccessLevel).MatchesPermission(UserPermissions.UserAdmin);
                // The query is run at once with ToList, so the email helper receives loaded
                // activities.
                var Activities = DBContext.Activities.Where(w => UserIds.Contains(w.UserId) && w.EndTime > date
                    && (IsAdmin || w.User.CoachAssigns.Any(x => x.CoachId == user.Id))).ToList();

                if (Activities.Count() > 0)
                {
                    MailMessage mail = new MailMessage();
                    mail.To.Add(new MailAddress(user.Email, ""));
                    mail.From = new MailAddress("support@fitnessportal.example", "MinoVex");
                    mail.Subject = "MinoVex Activity Report";

                    string Body = EmailHelper.CreateActivityReport(Activities, user);

                    mail.AlternateViews.Add(AlternateView.CreateAlternateViewFromString(Body, null, "text/html"));
                    SmtpClient smtp = new SmtpClient(System.Configuration.ConfigurationManager.AppSettings["SmtpHost"], Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["SmtpPort"]));
                    NetworkCredential NetworkCred = new NetworkCredential("SMTP_USERNAME", "SMTP_PASSWORD");
                    smtp.Credentials = NetworkCred;

                    using (mail) using (smtp) smtp.Send(mail);

                    return Json(new
                    {
                        success = true,
                    });
                }

                return Json(new
                {
                    success = false,
                });
            }
            catch (Exception)
            {
                return Json(new
                {
                    success = false,
                });
            }

        }

        /// <summary>
        /// Shows one user's detail page. Administrators can open any user; others only users
        /// reached through their own UserAssigns. Anyone else gets a 404 with the same message as a
        /// missing user. The activity filters are prepared for the page's activity table, and
        /// startDate, endDate and isCoach go to the view unchanged.
        /// </summary>
        [AddUserParameter("user")]
        [AddDisplayUnitParameter("displayUnit")]
        public ActionResult Details(string id, DateTime? startDate, DateTime? endDate, User user, DisplayUnit displayUnit, bool isCoach = false)
        {
            ViewData["UserName"] = string.Format("{0} {1}", user.FirstName, user.LastName);
            ViewBag.User = user;
            ViewBag.DisplayUnit = displayUnit;
            ViewBag.IsCoach = isCoach;

            var IsAdmin = ((UserPermissions)user.AccessLevel).MatchesPermission(UserPermissions.UserAdmin);
            ViewBag.IsAdmin = IsAdmin;

            User eventUser;

            if (IsAdmin)
            {
                eventUser = DBContext.Users.FirstOrDefault(t => t.Id == id);
            }
            else
            {
                eventUser = user.UserAssigns.Select(t => t.User).FirstOrDefault(t => t.Id == id);
            }

            ViewBag.StartDate = startDate;
            ViewBag.EndDate = endDate;

            SetupActivityTableFilters();
            ViewBag.FilterHTML = tableModel.GetFilterHTML();

            if (eventUser == null)
            {
                return HttpNotFound("A user with the given id does not exist, or you do not have permission to access them.");
            }
            return View(eventUser);
        }

        /// <summary>
        /// Updates a user's profile from the posted model. Administrators may edit anyone; others
        /// only themselves. Each field is checked in turn and every problem is collected, so the
        /// client gets the full list at once. Changes are saved only when no error was recorded,
        /// though valid fields have already been copied onto the loaded user by then.
        /// </summary>
        [AddUserParameter("accessor")]
        [AddDisplayUnitParameter("displayUnit")]
        public ActionResult UpdateUserDetails(UserUpdateModel userDetails, User accessor, DisplayUnit displayUnit)
        {
            // Imperial heights arrive in inches and are stored in centimetres: 70 in × 2.54 =
            // 177.8, rounded to 178. The conversion runs before the height check below.
            if (displayUnit == DisplayUnit.IMPERIAL)
            {
                userDetails.Height = (int)Math.Round(userDetails.Height * 2.54);
            }

            var errors = new List<string>();

            if (userDetails != null && !string.IsNullOrWhiteSpace(userDetails.Id))
            {
                var IsAdmin = ((UserPermissions)accessor.AccessLevel).MatchesPermission(UserPermissions.UserAdmin);

                var targetUser = DBContext.Users
                    .FirstOrDefault(t => t.Id == userDetails.Id && (IsAdmin || t.Id == accessor.Id));

                if (targetUser != null)
                {
                    if (!string.IsNullOrWhiteSpace(userDetails.FirstName))
                    {
                        targetUser.FirstName = userDetails.FirstName;
                    }
                    else
                    {
                        errors.Add("No first name was provided.");
                    }

                    if (!string.IsNullOrWhiteSpace(userDetails.LastName))
                    {
                        targetUser.LastName = userDetails.LastName;
                    }
                    else
                    {
                        errors.Add("No last name was provided.");
                    }

                    if (!string.IsNullOrWhiteSpace(userDetails.Email))
                    {
                        targetUser.Email = userDetails.Email;
                    }
                    else
                    {
                        errors.Add("No email was provided.");
                    }

                    // Accepts Other as well as the two values in the gender filter. Anything else,
                    // including different casing, is an error.
                    if (userDetails.Gender == "Male" || userDetails.Gender == "Female" || userDetails.Gender == "Other")
                    {
                        targetUser.Gender = userDetails.Gender;
                    }
                    else
                    {
                        errors.Add("A valid gender was not specified.");
                    }

                    // A DOB left at its default, DateTime.MinValue, is rejected; a valid one is
                    // stored converted to UTC.
                    if (userDetails.DOB != DateTime.MinValue)
                    {
                        targetUser.DOB = userDetails.DOB.ToUniversalTime();
                    }
                    else
                    {
                        errors.Add("The provided date of birth was invalid.");
                    }

                    if (userDetails.Height > 0)
                    {
                        targetUser.Height = userDetails.Height;
                    }
                    else
                    {
                        errors.Add("Height must be greater than 0.");
                    }

                    // A single save commits every changed field together.
                    if (errors.Count == 0)
                    {
                        DBContext.SaveChanges();

                        return Json(new
                        {
                            success = true,
                        });
                    }
                }
                else
                {
                    errors.Add("No user with the given ID was found, or you do not have permission to access them. (Was the user deleted?)");
                }
            }
            else
            {
                errors.Add("No user ID was received. Try refreshing the page.");
            }

            return Json(new
            {
                success = false,
                errors = errors
            });
        }

        /// <summary>
        /// Stores the posted string as the user's Pic unchanged, with no decoding or checking.
        /// Administrators may change any user, others only themselves. Returns true only when a
        /// user was updated.
        /// </summary>
        [AddUserParameter("accessor")]
        public ActionResult UpdateUserImage(string userId, string file64, User accessor)
        {
            if (!string.IsNullOrWhiteSpace(userId) && !string.IsNullOrWhiteSpace(file64))
            {
                var IsAdmin = ((UserPermissions)accessor.AccessLevel).MatchesPermission(UserPermissions.UserAdmin);

                var targetUser = DBContext.Users
                    .FirstOrDefault(t => t.Id == userId && (IsAdmin || t.Id == accessor.Id));

                if (targetUser != null)
                {
                    targetUser.Pic = file64;
                    targetUser.DateModified = DateTime.UtcNow;
                    DBContext.SaveChanges();

                    return Json(true);
                }
            }

            return Json(false);
        }

        /// <summary>
        /// Removes a coach assignment by its own Id. Administrators may remove any; others only
        /// assignments in their UserAssigns. Returns false for a null Id or no match.
        /// </summary>
        [AddUserParameter("user")]
        public ActionResult DeleteCoachAttachment(string id, User user)
        {
            if (id != null)
            {
                var coachAssign = ((UserPermissions)user.AccessLevel).MatchesPermission(UserPermissions.UserAdmin)
                    ? DBContext.CoachAssigns.FirstOrDefault(t => t.Id == id)
                    : user.UserAssigns.FirstOrDefault(t => t.Id == id);

                if (coachAssign != null)
                {
                    coachAssign.Delete(DBContext);
                    DBContext.SaveChanges();

                    return Json(true);
                }
            }

            return Json(false);
        }

        /// <summary>
        /// Assigns one of the caller's own routines to a user the caller may reach: any user for
        /// administrators, coached users otherwise. Each call adds a new RoutineAssign row. Returns
        /// false when the user or the routine is not found for the caller.
        /// </summary>
        [AddUserParameter("user")]
        public ActionResult CreateRoutineAttachment(string userId, string routineId, User user)
        {
            var IsAdmin = ((UserPermissions)user.AccessLevel).MatchesPermission(UserPermissions.UserAdmin);

            var targetUser = DBContext.Users
                .FirstOrDefault(t => t.Id == userId && (IsAdmin || t.CoachAssigns.Any(x => x.CoachId == user.Id)));

            if (targetUser != null)
            {
                // Only routines in the caller's own Routines collection can be assigned,
                // administrators included.
                var routine = user.Routines.FirstOrDefault(t => t.Id == routineId);

                if (routine != null)
                {
                    var now = DateTime.UtcNow;

                    var routineAssign = new RoutineAssign
                    {
                        Id = Guid.NewGuid().ToString(),
                        DateCreated = now,
                        DateModified = now,
                        RoutineId = routine.Id,
                        UserId = targetUser.Id
                    };

                    DBContext.RoutineAssigns.Add(routineAssign);
                    DBContext.SaveChanges();

                    return Json(true);
                }
            }

            return Json(false);
        }

        /// <summary>
        /// Removes a routine assignment by Id when the caller is an administrator or owns the
        /// routine. Otherwise, or for a null or unknown Id, it returns false.
        /// </summary>
        [AddUserParameter("user")]
        public ActionResult DeleteRoutineAttachment(string id, User user)
        {
            if (id != null)
            {
                var IsAdmin = ((UserPermissions)user.AccessLevel).MatchesPermission(UserPermissions.UserAdmin);

                var routineAssign = DBContext.RoutineAssigns.FirstOrDefault(t => t.Id == id);

                if (routineAssign != null)
                {
                    if (IsAdmin || routineAssign.Routine.CoachId == user.Id)
                    {
                        routineAssign.Delete(DBContext);
                        DBContext.SaveChanges();

                        return Json(true);
                    }
                }
            }

            return Json(false);
        }

        /// <summary>
        /// Sends the posted subject and HTML message to one user the caller may reach. For
        /// administrators the message is wrapped by CreateAdminEmail and sent from the support
        /// address. For coaches it goes out unchanged, from their own address and name. An unknown
        /// or unreachable recipient ends in the catch and returns success = false.
        /// </summary>
        [AddUserParameter("user")]
        [HttpPost]
        [ValidateInput(false)]
        public ActionResult SendEmail(EmailInfo emailInfo, User user)
        {
            try
            {
                var IsAdmin = ((UserPermissions)user.AccessLevel).MatchesPermission(UserPermissions.UserAdmin);
                var recipient = DBContext.Users.FirstOrDefault(w => w.Id == emailInfo.userId && (IsAdmin || w.CoachAssigns.Any(x => x.CoachId == user.Id)));

                MailMessage mail = new MailMessage();
                mail.To.Add(new MailAddress(recipient.Email, ""));
                mail.From = new MailAddress(user.Email, user.FirstName + " " + user.LastName);
                mail.Subject = emailInfo.subject;

                string Body = emailInfo.message;

                if (IsAdmin)
                {
                    Body = EmailHelper.CreateAdminEmail(emailInfo.message);
                    mail.From = new MailAddress("support@fitnessportal.example", "MinoVex");
                }

                mail.AlternateViews.Add(AlternateView.CreateAlternateViewFromString(Body, null, "text/html"));
                SmtpClient smtp = new SmtpClient(System.Configuration.ConfigurationManager.AppSettings["SmtpHost"], Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["SmtpPort"]));
                NetworkCredential NetworkCred = new NetworkCredential("SMTP_USERNAME", "SMTP_PASSWORD");
                smtp.Credentials = NetworkCred;

                using (mail) using (smtp) smtp.Send(mail);

                return Json(new
                {
                    success = true,
                });
            }
            catch (Exception)
            {
                return Json(new
                {
                    success = false,
                });
            }
        }

        /// <summary>
        /// Builds the pending-invitations table for the caller from three sources: existing users
        /// with a coach invitation (HasBeenInvited true), existing users with a user invitation,
        /// and user invitations whose email has no account. Each row's Id is the invitation Id,
        /// which the invitation actions take as their Id.
        /// </summary>
        [HttpPost]
        [AddUserParameter("user")]
        public ActionResult PendingRowJSON(DTParameters dtParams, FormCollection formData, User user)
        {
            SetupUserTableFilters();

            var pendingCoachInvite = DBContext.PendingCoachInviteds.Where(w => w.CoachId == user.Id).Select(s => s.UserId).AsEnumerable();

            var pendingUserInvite = DBContext.PendingUserInviteds.Where(w => w.CoachId == user.Id && w.UserId != null).Select(s => s.UserId).AsEnumerable();

            var queryNoUserAccount = DBContext.PendingUserInviteds.Where(w => w.CoachId == user.Id && w.UserId == null);

            // The group join pairs each user with this coach's coach invitations for them; Id and
            // Status come from the first invitation in the group.
            var query1 =
                DBContext.Users.Where(w => pendingCoachInvite.Contains(w.Id))
                    .GroupJoin(DBContext.PendingCoachInviteds.Where(a => a.CoachId == user.Id),
                               selectedUser => selectedUser.Id,
                               coachInvited => coachInvited.UserId,
                               (selectedUser, coachInvited) =>
                                   new PendingViewUser
                                   {
                                       Id = coachInvited.FirstOrDefault().Id,
                                       FirstName = selectedUser.FirstName,
                                       LastName = selectedUser.LastName,
                                       Email = selectedUser.Email,
                                       HasBeenInvited = true,
                                       Status = coachInvited.FirstOrDefault().Status
                                   });

            // Same shape as query1, built from user invitations that reference an existing
            // account.
            var query2 =
                DBContext.Users.Where(w => pendingUserInvite.Contains(w.Id))
                    .GroupJoin(DBContext.PendingUserInviteds.Where(a => a.CoachId == user.Id),
                               selectedUser => selectedUser.Id,
                               userInvited => userInvited.UserId,
                               (selectedUser, userInvited) =>
                                   new PendingViewUser
                                   {
                                       Id = userInvited.FirstOrDefault().Id,
                                       FirstName = selectedUser.FirstName,
                                       LastName = selectedUser.LastName,
                                       Email = selectedUser.Email,
                                       HasBeenInvited = false,
                                       Status = userInvited.FirstOrDefault().Status
                                   });

            IQueryable<PendingUserInvited> query3 = queryNoUserAccount;

            // Invitations without an account are joined back to this coach's invitations by email,
            // so names and status come from the first invitation with that address.
            var query4 =
                query3
                    .GroupJoin(DBContext.PendingUserInviteds.Where(a => a.CoachId == user.Id),
                               selectedUser => selectedUser.UserEmail,
                               userInvited => userInvited.UserEmail,
                               (selectedUser, userInvited) =>
                                   new PendingViewUser
                                   {
                                       Id = userInvited.FirstOrDefault().Id,
                                       FirstName = userInvited.FirstOrDefault().FirstName,
                                       LastName = userInvited.FirstOrDefault().LastName,
                                       Email = selectedUser.UserEmail,
                                       HasBeenInvited = false,
                                       Status = userInvited.FirstOrDefault().Status
                                   });

            // Union combines the three sets and drops identical rows, so repeated email-only
            // invitations with the same first match show once.
            var query = query1.Union(query2).Union(query4);

            var results = tableModel.FetchRows(dtParams, query);
            return Json(results);
        }
    }
}

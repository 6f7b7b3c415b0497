/*
 * Deleting what the app syncs, and telling the app of it. Delete removes an entity and records a
 * DeletedItem for the sync that must hear of it: a deleted routine item reaches its routine's
 * sync, a deleted or unassigned routine its users' sync, and a removed coach assignment the
 * user's coach sync. CreateDeletedItemsQuery reads those records back, in memory, for the synced
 * type T since the app's last sync. CreateToken gives the app a token signed with the TokenKey
 * setting.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Shared.Model
{
    public static class EntityExtensions
    {
        public static void Delete(this Routine routine, MinoVexEntities db)
        {
            foreach (var item in routine.RoutineItems.ToList())
                item.Delete(db);
            foreach (var assign in routine.RoutineAssigns.ToList())
                assign.Delete(db);
            db.Routines.Remove(routine);
        }

        public static void Delete(this RoutineItem item, MinoVexEntities db)
        {
            Record(db, typeof(RoutineItem), item.Id, item.RoutineId);
            db.RoutineItems.Remove(item);
        }

        public static void Delete(this RoutineAssign assign, MinoVexEntities db)
        {
            Record(db, typeof(Routine), assign.RoutineId, assign.UserId);
            db.RoutineAssigns.Remove(assign);
        }

        public static void Delete(this CoachAssign assign, MinoVexEntities db)
        {
            Record(db, typeof(User), assign.CoachId, assign.UserId);
            db.CoachAssigns.Remove(assign);
        }

        public static void Delete(this PendingCoachInvited invite, MinoVexEntities db)
        {
            db.PendingCoachInviteds.Remove(invite);
        }

        static void Record(MinoVexEntities db, Type type, string objectId, string ownerId)
        {
            db.DeletedItems.Add(new DeletedItem
            {
                Id = Guid.NewGuid().ToString(),
                ObjectType = type.Name,
                ObjectId = objectId,
                OwnerId = ownerId,
                DateModified = DateTime.UtcNow
            });
        }

        /// <summary>
        /// Deletions of T recorded for no particular owner after dateModified.
        /// </summary>
        public static List<DeletedItem> CreateDeletedItemsQuery<T>(this IQueryable<T> query, string dateModified, bool latestOnly)
        {
            return CreateDeletedItemsQuery(query, null, dateModified, latestOnly);
        }

        /// <summary>
        /// Deletions of T recorded for ownerId after dateModified; with latestOnly, one record per
        /// deleted object, its latest.
        /// </summary>
        public static List<DeletedItem> CreateDeletedItemsQuery<T>(this IQueryable<T> query, string ownerId, string dateModified, bool latestOnly)
        {
            var since = DateTime.Parse(dateModified, CultureInfo.InvariantCulture);
            var type = typeof(T).Name;
            using (var db = new MinoVexEntities())
            {
                var items = db.DeletedItems
                    .Where(d => d.ObjectType == type && d.OwnerId == ownerId && d.DateModified > since)
                    .OrderBy(d => d.DateModified)
                    .ToList();
                if (latestOnly)
                    items = items.GroupBy(d => d.ObjectId).Select(g => g.Last()).ToList();
                return items;
            }
        }

        /// <summary>
        /// The user's Id and an expiry a month ahead, signed with HMACSHA256 under the TokenKey
        /// setting: "base64(id|expiry ticks).base64(signature)".
        /// </summary>
        public static string CreateToken(this User user)
        {
            var payload = Encoding.UTF8.GetBytes(user.Id + "|" + DateTime.UtcNow.AddDays(30).Ticks);
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(ConfigurationManager.AppSettings["TokenKey"])))
            {
                return Convert.ToBase64String(payload) + "." + Convert.ToBase64String(hmac.ComputeHash(payload));
            }
        }
    }
}

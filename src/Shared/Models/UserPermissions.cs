/*
 * Access levels stored in User.AccessLevel (app sign-ups 0, coaches 100, admins 1000) and the
 * permissions the portal asks for. MatchesPermission passes when the level grants any one of the
 * permissions asked for: Assistant, Viewer and Admin are granted to coaches and admins (the portal
 * filter every controller inherits), Coach and UserCoach to coaches only, and UserAdmin,
 * ADMIN_PERMISSION and ACTIVITY_LIST_PERMISSION to admins only.
 */
using System.Linq;

namespace Shared.Models
{
    public enum UserPermissions
    {
        Viewer = 1,
        Assistant = 2,
        Coach = 100,
        UserCoach = 101,
        Admin = 1000,
        UserAdmin = 1001,
        ADMIN_PERMISSION = 1002,
        ACTIVITY_LIST_PERMISSION = 1003
    }

    public static class UserPermissionsExtensions
    {
        public static bool MatchesPermission(this UserPermissions level, params UserPermissions[] required)
        {
            return required.Any(permission => Grants(level, permission));
        }

        public static bool MatchesPermission(this int accessLevel, params UserPermissions[] required)
        {
            return ((UserPermissions)accessLevel).MatchesPermission(required);
        }

        private static bool Grants(UserPermissions level, UserPermissions permission)
        {
            switch (permission)
            {
                case UserPermissions.Viewer:
                case UserPermissions.Assistant:
                case UserPermissions.Admin:
                    return level == UserPermissions.Coach || level == UserPermissions.Admin;
                case UserPermissions.Coach:
                case UserPermissions.UserCoach:
                    return level == UserPermissions.Coach;
                default:
                    return level == UserPermissions.Admin;
            }
        }
    }
}

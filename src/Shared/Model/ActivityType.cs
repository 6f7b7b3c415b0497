namespace Shared.Model
{
    /// <summary>
    /// The values stored in Activity.Type and RoutineItem.ActivityType.
    /// </summary>
    public static class ActivityType
    {
        public const int Run = 0;
        public const int Cycle = 1;
        public const int Walk = 2;
        public const int CrossFit = 3;
        public const int Gym = 4;
        public const int TraineRun = 5;
        public const int Hrv = 6;
        public const int Rest = 7;
        public const int Reminder = 8;

        static readonly string[] Names = { "Run", "Cycling", "Walk", "Cross Fit", "Gym", "Running Heart Fitness Test", "Heart and Mind (HRV)", "Rest", "Any" };

        public static string GetActivtyNameByType(int type)
        {
            return type >= 0 && type < Names.Length ? Names[type] : Names[Run];
        }
    }

    public enum RoutineCategory
    {
        Forward = 8
    }

    public enum FriendRequestStatus
    {
        PendingUserResponse = 0,
        InvitePending = 1,
        InviteDeclined = 2
    }
}

/*
 * Holds one process-wide Notification Hubs client, created when the class is first used; the
 * private constructor leaves Instance as the only way to reach it.
 */
using System.Web;
using Microsoft.Azure.NotificationHubs;

namespace MinoVex.Helpers
{
    public class Notifications
    {
        public static Notifications Instance = new Notifications();

        public NotificationHubClient Hub { get; set; }

            private Notifications() {
            Hub = NotificationHubClient.CreateClientFromConnectionString("<notification-hub-connection-string>",
                                                                        "<notification-hub-name>");
        }
    }
}

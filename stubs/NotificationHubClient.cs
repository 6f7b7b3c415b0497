// Stand-in for Microsoft.Azure.NotificationHubs.NotificationHubClient, which NuGet does not serve
// here. Nothing sends notifications: the client only keeps the hub it was created for.
namespace Microsoft.Azure.NotificationHubs
{
    public class NotificationHubClient
    {
        public string ConnectionString { get; private set; }
        public string HubName { get; private set; }

        public static NotificationHubClient CreateClientFromConnectionString(string connectionString, string notificationHubPath)
        {
            return new NotificationHubClient { ConnectionString = connectionString, HubName = notificationHubPath };
        }
    }
}

/*
 * Writes a message to the ServerLogs table with a new GUID id and a UTC timestamp, then commits at
 * once; that commit also saves any other pending changes on the context passed in.
 */
using Shared.Model;
using System;
using System.Web;

namespace MinoVex.Controllers.Api
{
    public static class LogHelper
    {
        public static void SaveLog(string message, MinoVexEntities dbContext)
        {
            dbContext.ServerLogs.Add(new ServerLog()
            {
                Id = Guid.NewGuid().ToString(),
                DateCreated = DateTime.UtcNow,
                Message = message
            });

            dbContext.SaveChanges();
        }
    }
}

/*
 * Creates a fresh MinoVexEntities instance on each call; nothing here keeps a reference to it.
 */
using Shared.Model;
using System.Web;
using System.Web.Mvc;

namespace MinoVex.Helpers
{
    public static class ContextHandler
    {
        public static MinoVexEntities GetNewContext()
        {
            return new MinoVexEntities();
        }
    }
}

/*
 * Adds a ToJSON extension method to every object, which returns the object's JSON text as produced
 * by JavaScriptSerializer.
 */
using System.Web;

namespace MinoVex.Controllers.Api
{
    public static class JSONHelper
    {
        public static string ToJSON(this object obj)
        {
            System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            return serializer.Serialize(obj);
        }
    }
}

/*
 * Serves three POST actions over one blob container named "assets", all through a blob client
 * built in the constructor from app settings. Check and Upload both list every blob in the
 * container and compare names case-insensitively. Check only reports whether a match exists.
 * Upload deletes a match whose casing differs, then writes the posted stream under the posted
 * name. Search filters blob file names by a substring and optional extensions, returning at most
 * ten.
 */
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using System;
using System.Configuration;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace MinoVex.Controllers
{
    public class FileController : Controller
    {
        CloudStorageAccount _account;
        CloudBlobClient _client;
        string connString = System.Web.Configuration.WebConfigurationManager.AppSettings["StorageConnectionString"];
        string storageBase = System.Web.Configuration.WebConfigurationManager.AppSettings["StorageURLBase"];

        public FileController()
        {
            // Parse throws if the connection string setting is missing or malformed, so
            // construction fails before any action runs.
            _account = CloudStorageAccount.Parse(connString);
            _client = _account.CreateCloudBlobClient();
        }

        [HttpPost]
        public ActionResult Check(string fileName)
        {
            string exception = string.Empty;

            try
            {
                if (fileName != null)
                {
                    fileName = fileName.ToLower();

                    var container = _client.GetContainerReference("assets");
                    // The flat listing includes blobs under virtual directories, so a full name
                    // such as "img/a.png" is compared against the lowercased input.
                    var blob = container.ListBlobs(null, true).OfType<CloudBlockBlob>().Select(t => t.Name).Where(b=>b.ToLower()==fileName).FirstOrDefault();

                    if (blob != null)
                    {
                        return Json("File Exists");
                    }

                }
            }
            catch (Exception e)
            {
                exception = e.ToString();
                Response.StatusCode = 500;

                return Json(exception);
            }

            // A null fileName also reaches here and is answered true, the same as no match.
            return Json(true);
        }

        [HttpPost]
        public ActionResult Upload(HttpPostedFileBase file)
        {
            string exception = string.Empty;
            string fileName = "";
            CloudBlockBlob blockBlob = null;

            try
            {
                fileName = file.FileName;

                var container = _client.GetContainerReference("assets");
                container.CreateIfNotExists();

                var existingFile = container.ListBlobs(null, true).OfType<CloudBlockBlob>().Select(t => t.Name).Where(b => b.ToLower() == fileName.ToLower()).FirstOrDefault();
                // Deletes only when the stored name differs in case: existing "Logo.PNG" with
                // upload "logo.png" is removed first, while an exact match is simply overwritten.
                if (existingFile!=null && existingFile!=fileName)
                {
                    container.GetBlockBlobReference(existingFile).Delete();
                }

                blockBlob = container.GetBlockBlobReference(fileName);
                blockBlob.UploadFromStream(file.InputStream);
            }
            catch (Exception e)
            {
                exception = e.ToString();
            }

            // A null file throws when its name is read, giving 500 with success false; fileUri is
            // empty unless the blob reference was created.
            if (exception != string.Empty)
                Response.StatusCode = 500;

            return Json(new { success = string.IsNullOrWhiteSpace(exception), fileUri = blockBlob != null ? blockBlob.Uri.AbsoluteUri : "", error= exception });
        }

        [HttpPost]
        public ActionResult Search(string q, string fileTypes)
        {
            string prefix = "";
            var client = _client.GetContainerReference("assets");
            // Only the last path segment is matched, so q "log" finds ".../img/Logo.png"; a null q
            // becomes "", which matches every blob.
            var list = client.ListBlobs(prefix, true).Where(b => b.Uri.LocalPath.Substring(b.Uri.LocalPath.LastIndexOf('/') +1).ToLower().Contains((q ?? "").ToLower()));

            if(fileTypes!=null)
            {
                var types = fileTypes.Split(',').Select(p => p.Trim().ToLower()).ToArray();
                // Types are suffixes of the whole path: "png, .jpg" becomes ["png", ".jpg"].
                list = list.Where(b => types.Any(type => b.Uri.LocalPath.ToLower().EndsWith(type)));
            }

            return Json(list.Select(b => new { Uri=b.Uri.AbsoluteUri, Name = b.Uri.LocalPath.Substring(b.Uri.LocalPath.LastIndexOf('/') + 1) }).Take(10));
        }
    }
}

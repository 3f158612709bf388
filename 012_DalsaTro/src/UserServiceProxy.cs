using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;
using SharedLibraries;

namespace DalsaTro
{
    /// <summary>
    /// Client of the data-transfer web service at settings.BaseAddressUrl
    /// (https://server/JalmetixDataService/dataTransfer). Each operation is a POST to
    /// BaseAddressUrl/Operation with its parameters as a JSON object and a JSON reply; an upload
    /// chunk goes as the raw body of DataUpload?folder=..&amp;fileName=... The session started by
    /// Login is kept in a cookie. Login throws when the server can't be reached (so the caller
    /// can try http); the other operations give a failed status or no result instead.
    /// </summary>
    public static class UserServiceProxy
    {
        private static CookieContainer cookies = new CookieContainer();

        private static JavaScriptSerializer serializer = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };

        public static ShareTypes.ServiceStatus Login(ShareTypes.AppUserCredential credential)
        {
            return Call<ShareTypes.ServiceStatus>("Login", credential);
        }

        public static ShareTypes.ActWebResult Logoff()
        {
            try { return Call<ShareTypes.ActWebResult>("Logoff", new { }); }
            catch (Exception) { return null; }
        }

        public static ShareTypes.ServiceResult<ShareTypes.AppUserCredential> GetLoginInfo()
        {
            return CallResult<ShareTypes.AppUserCredential>("GetLoginInfo", new { });
        }

        // Message holds the URL of the help page.
        public static ShareTypes.ServiceStatus GetHelpPageURL()
        {
            try { return Call<ShareTypes.ServiceStatus>("GetHelpPageURL", new { }); }
            catch (Exception ex) { return new ShareTypes.ServiceStatus { Success = false, Message = ex.Message }; }
        }

        // The sources the user may upload for; Status.Message "Expired" when the session ended.
        public static ShareTypes.ServiceResult<List<string>> GetSourcedata(string adminFolder, string userName)
        {
            return CallResult<List<string>>("GetSourcedata", new { adminFolder, userName });
        }

        public static ShareTypes.ServiceResult<string> GetMrnPrefix(string adminFolder, string userName)
        {
            return CallResult<string>("GetMrnPrefix", new { adminFolder, userName });
        }

        public static ShareTypes.ServiceResult<string> GetAccPrefix(string adminFolder, string userName)
        {
            return CallResult<string>("GetAccPrefix", new { adminFolder, userName });
        }

        public static ShareTypes.ServiceResult<ShareTypes.SourceFields> GetSourceFields(string adminFolder, string userName, string source)
        {
            return CallResult<ShareTypes.SourceFields>("GetSourceFields", new { adminFolder, userName, source });
        }

        // The server's patients that match the study's patient.
        public static ShareTypes.ServiceResult<List<ShareTypes.Patient>> GetDBdata(string mrn, string name, string dob, string sex)
        {
            return CallResult<List<ShareTypes.Patient>>("GetDBdata", new { mrn, name, dob, sex });
        }

        // Sends one chunk of the package; throws when it does not arrive.
        public static void DataUpload(string folder, string fileName, byte[] data)
        {
            string query = "?folder=" + Uri.EscapeDataString(folder) + "&fileName=" + Uri.EscapeDataString(fileName);
            Post("DataUpload" + query, data, "application/octet-stream");
        }

        // Joins the uploaded chunks of the folder; "OK" when done.
        public static string Merge(string folder)
        {
            try { return Call<string>("Merge", new { folder }); }
            catch (Exception ex) { return ex.Message; }
        }

        public static string CancelDataUpload(string folder)
        {
            try { return Call<string>("CancelDataUpload", new { folder }); }
            catch (Exception ex) { return ex.Message; }
        }

        private static ShareTypes.ServiceResult<T> CallResult<T>(string operation, object parameters)
        {
            try
            {
                return Call<ShareTypes.ServiceResult<T>>(operation, parameters);
            }
            catch (Exception ex)
            {
                return new ShareTypes.ServiceResult<T> { Status = new ShareTypes.ServiceStatus { Success = false, Message = ex.Message } };
            }
        }

        private static T Call<T>(string operation, object parameters)
        {
            byte[] body = Encoding.UTF8.GetBytes(serializer.Serialize(parameters));
            string reply = Encoding.UTF8.GetString(Post(operation, body, "application/json"));
            return serializer.Deserialize<T>(reply);
        }

        private static byte[] Post(string operationAndQuery, byte[] body, string contentType)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ShareTypes.settings.BaseAddressUrl + "/" + operationAndQuery);
            request.Method = "POST";
            request.ContentType = contentType;
            request.CookieContainer = cookies;
            request.ContentLength = body.Length;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (MemoryStream reply = new MemoryStream())
            {
                response.GetResponseStream().CopyTo(reply);
                return reply.ToArray();
            }
        }
    }
}

using System.IO;
using System.Net;
using System.Text;

namespace WebserverRequest
{
    /// <Class>
    /// Name:ServiceRequest
    /// Description:
    /// HTTP requests to the DALDARA web server. A WebException goes to the callers, which catch it.
    /// </Class>
    public class ServiceRequest
    {
        /// <Method>
        /// Name:GetData
        /// Description:
        /// GET of serverUrl + script + "?" + parameters; returns the body.
        /// </Method>
        public static string GetData(string strServerUrl, string strScript, string strParameters)
        {
            // Parameters are appended as given, so the caller has to URL-encode them.
            WebRequest objRequest = WebRequest.Create(strServerUrl + strScript + "?" + strParameters);
            return ReadResponse(objRequest);
        }

        /// <Method>
        /// Name:PostData
        /// Description:
        /// Form-urlencoded POST of postData to serverUrl + script; returns the body.
        /// </Method>
        public static string PostData(string strServerUrl, string strScript, string strPostData)
        {
            WebRequest objRequest = WebRequest.Create(strServerUrl + strScript);
            byte[] postBytes = Encoding.UTF8.GetBytes(strPostData);
            objRequest.Method = "POST";
            objRequest.ContentType = "application/x-www-form-urlencoded";
            // The length counts the UTF-8 bytes, not characters, so non-ASCII text is sent whole.
            objRequest.ContentLength = postBytes.Length;
            // The request stream must be closed before GetResponse, and the using block does that.
            using (Stream requestStream = objRequest.GetRequestStream())
            {
                requestStream.Write(postBytes, 0, postBytes.Length);
            }
            return ReadResponse(objRequest);
        }

        private static string ReadResponse(WebRequest objRequest)
        {
            // GetResponse throws a WebException for an error status such as 404, so no error body
            // is returned.
            using (WebResponse objResponse = objRequest.GetResponse())
            using (StreamReader reader = new StreamReader(objResponse.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }
    }
}

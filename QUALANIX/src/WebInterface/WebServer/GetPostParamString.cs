/*
 * Reads the full body of an HTTP listener request as text, using the request's declared encoding,
 * and returns it, or null when the body is empty.
 */
using System.Net;
using System.IO;
using System.Linq.Expressions;

namespace QUALANIX.WebInterface.WebServer
{
    public static class GetPostParamString
    {

        public static string PostParams(HttpListenerRequest request)
        {
            string[] requestBody;
            string returnValue;
            using (var reader = new StreamReader(request.InputStream, request.ContentEncoding))
            {
                requestBody = new string[] { (reader.ReadToEnd()) };
            }

            // An empty body yields null, not an empty string.
            if (requestBody[0].Length > 0)
            {
                returnValue = requestBody[0];
            }
            else
            {
                returnValue = null;
            }

            return returnValue;
        }

    

    }
}

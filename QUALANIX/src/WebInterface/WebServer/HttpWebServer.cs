/*
 * Runs an embedded HTTP server that serves static files from folders next to the entry assembly
 * and dispatches /api/ URLs to attributed service classes by reflection. HttpWebServer starts a
 * fixed pool of threads that each take requests from one shared HttpListener and hand them to
 * SimpleRouter.HandelRequest. The router picks a branch from the first URL segment, reads the file
 * or invokes the API method, and writes the bytes asynchronously, closing the response in the
 * write callback. For API calls, query-string values and the posted JSON are merged into one
 * case-insensitive dictionary, converted to the target parameter types, and matched to parameters
 * by name. SimpleWebServer is a separate listener that queues each request on the thread pool and
 * calls a caller-supplied responder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using System.Threading;
using System.Reflection;
using QUALANIX.WebInterface.WebAttribute;
using System.Collections.Specialized;
using System.Web.Script.Serialization;
using System.Web;
using QUALANIX.Business;

namespace QUALANIX.WebInterface.WebServer
{
    public class HttpWebServer
    {
        /// <summary>
        /// Also the number of requests that can be handled at once, since each thread blocks on one
        /// request at a time.
        /// </summary>
        private const int RequestDispatchThreadCount = 30;

        private readonly HttpListener _httpListener;

        private readonly Thread[] _requestThreads;


        public HttpWebServer(params string[] prefixes)
        {
            if (!HttpListener.IsSupported)
                throw new NotSupportedException("Needs Windows XP SP2, Server 2003 or later.");

            if (prefixes == null || prefixes.Length == 0)
                throw new ArgumentException("prefixes");

            // These are process-wide limits for outgoing client connections made through
            // ServicePointManager; they do not configure the listener below.
            ServicePointManager.MaxServicePointIdleTime = 2500;
            ServicePointManager.DefaultConnectionLimit = 30;

            if (_httpListener == null)
                _httpListener = new HttpListener();


            foreach (string prefix in prefixes)
                _httpListener.Prefixes.Add(prefix);

            // The listener must be started before the threads run, because each thread's loop
            // exits immediately if IsListening is false.
            _httpListener.Start();

            _requestThreads = new Thread[RequestDispatchThreadCount];
            for (int i = 0; i < _requestThreads.Length; i++)
            {
               
                // Every thread runs the same loop and calls GetContext on the shared listener, so
                // incoming requests go to whichever thread is free.
                var t = new Thread(() =>
                {
                        RequestDispatchThread();
                    
                });

                _requestThreads[i] = t;
                _requestThreads[i].Start();

                    
            }
        }

        /// <summary>
        /// Loops until the listener stops: blocks for a request, routes it, and on a routing
        /// failure writes the exception text as an HTML page so the client still gets a closed
        /// response.
        /// </summary>
        private void RequestDispatchThread()
        {
            while (_httpListener.IsListening)
            {
                try
                {
                    var ctx = _httpListener.GetContext();
                    try
                    {
                       // HandelRequest rethrows its own exceptions, so any failure in a route
                       // lands in the handler below.
                       SimpleRouter.HandelRequest(ctx);
                       
                    }
                    
                    catch (Exception ex)
                    {
                        string responseString = "<H1>Ooops</H1><br>" + ex.Message.Replace("\n", "<br>") + "<br/>" + ex.StackTrace.Replace("\r\n", "<br>");
              
                        byte[] buf = System.Text.Encoding.UTF8.GetBytes(responseString);
                        ctx.Response.ContentLength64 = buf.Length;
                        // The write is asynchronous; the response is closed in the callback only
                        // after EndWrite finishes, so the thread can go back to GetContext at
                        // once.
                        ctx.Response.OutputStream.BeginWrite(buf, 0, buf.Length, (_result) =>
                            {
                                ctx.Response.OutputStream.EndWrite(_result);
                                ctx.Response.Close();
                            }, ctx);
                    }
                }
                catch (HttpListenerException)
                {
                    // Stop makes a blocked GetContext throw HttpListenerException; breaking here
                    // lets Stop's Join calls return.
                    break;
                }
                
                catch (Exception ex)
                {
                    // Other failures, including ones raised while writing the error page, are
                    // logged and the loop keeps serving.
                    System.Console.WriteLine("Unexpected exception: {0}", ex.Message);
                }
            }
        }

        /// <summary>
        /// Stopping the listener first is what unblocks the threads; the Join loop then waits for
        /// each thread to leave its loop before clearing the slot.
        /// </summary>
        public void Stop()
        {
            if (!_httpListener.IsListening) return;
            _httpListener.Stop();

            for (int i = 0; i < _requestThreads.Length; i++)
            {
                Thread t = _requestThreads[i];
                if (t != null)
                {
                    t.Join();
                }
                _requestThreads[i] = null;
            }
        }
    }

    /// <summary>
    /// Converts a NameValueCollection into a dictionary whose key lookups ignore case.
    /// </summary>
    public static class NameValueCollectionExtension
    {
        public static Dictionary<string, object> ToDictionary(this NameValueCollection self)
        {
            // The case-insensitive comparer lets API parameter lookups later match query keys
            // regardless of case.
            Dictionary<string, object> d = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

            // The first of keys differing only in case wins; repeated values of one key arrive as
            // the collection's comma-joined string, e.g. ?a=1&a=2 gives "1,2".
            foreach (string Key in self.AllKeys)
                if (!d.ContainsKey(Key))
                    d.Add(Key, self[Key]);

            return d;

        }
    }

    public static class ReflectionExtensions
    {
        /// <summary>
        /// Calls the method with arguments taken from the dictionary by parameter name rather than
        /// by position.
        /// </summary>
        public static object InvokeWithNamedParameters(this MethodBase self, object obj, IDictionary<string, object> namedParameters)
        {
            return self.Invoke(obj, MapParameters(self, namedParameters));
        }

        /// <summary>
        /// Builds the positional argument array: each parameter's slot is found by lowercased name,
        /// filled from the dictionary if the name is present, otherwise set to Type.Missing so
        /// Invoke uses the parameter's default value.
        /// </summary>
        public static object[] MapParameters(MethodBase method, IDictionary<string, object> namedParameters)
        {
            var paramInfos = method.GetParameters();

            var paramNames = method.GetParameters().Select(p => p.Name.ToLower()).ToList();

            var values = new object[paramNames.Count];

            foreach (var paramInfo in paramInfos)
            {
                var paramName = paramInfo.Name;

                int pos = paramNames.IndexOf(paramName.ToLower());

                // The dictionaries built by GetApiParameterDict ignore case, so a query key "Id"
                // also satisfies a parameter named "id".
                if (namedParameters.ContainsKey(paramName))
                {
                    switch (paramInfos[pos].ParameterType.Name)
                    {
                        // Query values are strings, so ints and bools are converted here, e.g.
                        // "42" becomes 42 and "true" becomes true; other values are passed
                        // unchanged and must already fit the parameter type.
                        case "Int32":
                            values[pos] = Convert.ToInt32(namedParameters[paramName]);
                            break;
                        case "Boolean":
                            values[pos] = Convert.ToBoolean(namedParameters[paramName]);
                            break;
                        default:
                            values[pos] = namedParameters[paramName];
                            break;
                    }

                }
                else
                {
                    // Invoke accepts Type.Missing only for parameters that declare a default; a
                    // required parameter left out makes Invoke throw.
                    values[pos] = Type.Missing;
                }
            }

            return values;
        }
    }


    /// <summary>
    /// Maps one request to a response by URL region and writes the bytes itself; the returned
    /// string is the text body for API and not-found replies, and null for file replies.
    /// </summary>
    public static class SimpleRouter
    {
        /// <summary>
        /// Base folder for file lookups: the directory of the program's entry assembly, computed
        /// once when the class is first used.
        /// </summary>
        public static string resourcePath = Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
        public static string HandelRequest(HttpListenerContext context)
        {
            #region Inner Logic

            try
            {
                HttpListenerRequest request = context.Request;

                HttpListenerResponse response = context.Response;
                string responseString = null;
                byte[] buf = null;


                string[] pathParts = request.Url.LocalPath.ToLower().Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
                // Segments keeps the trailing slash, so for /ui/index.html Segments[1] is "ui/"
                // and region is "ui"; a bare "/" has only one segment and falls to the not-found
                // branch.
                string region = (request.Url.Segments.Length > 1) ? request.Url.Segments[1].Replace("/", "").ToLower() : "";

                switch (region)
                {
                    case "ui":
                        buf = ReadBinaryFile(System.Web.HttpUtility.UrlDecode(request.RawUrl), resourcePath);
                        context.Response.ContentType = GetContentType(request.RawUrl);
                        break;

                    case "testapp":
                        buf = ReadBinaryFile(System.Web.HttpUtility.UrlDecode(request.RawUrl), resourcePath + "\\TestFramework");
                        context.Response.ContentType = GetContentType(request.RawUrl);
                        break;
                    case "documentation":
                        buf = ReadBinaryFile(HttpUtility.UrlDecode(request.RawUrl), resourcePath);
                        context.Response.ContentType = GetContentType(request.RawUrl);
                        break;
                    case "sasui":
                        buf = ReadBinaryFile(System.Web.HttpUtility.UrlDecode(request.RawUrl), resourcePath);
                        context.Response.ContentType = GetContentType(request.RawUrl);
                        break;
                    case "api":
                        string path = request.Url.LocalPath;
                        // A trailing slash is dropped first so the last segment is the method
                        // name.
                        if (path[path.Length - 1] == '/') path = path.Substring(0, path.Length - 1);

                        // Everything before the last segment becomes the type name:
                        // /api/reports/list gives targetService "qualanix.api.reports" and
                        // targetAPI "list", so service types must live in a namespace that starts
                        // with QUALANIX.Api.
                        string targetService = "qualanix" + path.Substring(0, path.LastIndexOf("/")).Replace("/", ".");

                        string targetAPI = request.Url.Segments[request.Url.Segments.Length - 1].Replace("/", "");

                        // Only types in this assembly that carry QualanixServiceAttribute are
                        // candidates, and their full names are matched without regard to case.
                        Type type = Assembly.GetExecutingAssembly()
                            .GetTypes()
                            .Where(t => t.GetCustomAttributes(false).Any(a => a is WebAttribute.QualanixServiceAttribute) &&
                                        t.FullName.ToLower().Equals(targetService, StringComparison.OrdinalIgnoreCase)
                                   )
                            .FirstOrDefault();

                        if (type == null)
                            throw new Exception( String.Format("Service not found.\nno QualanixService implementation for : {0} ", targetService));

                        // A new service instance is created for every call, so the type needs a
                        // public parameterless constructor and keeps no state between requests.
                        object ServiceObject = Activator.CreateInstance(type);

                        // Methods are matched by name alone, so with overloads the first
                        // attributed match is used.
                        MethodInfo method = type.GetMethods()
                            .Where(m => m.GetCustomAttributes(false).Any(a => a is WebAttribute.QualanixAPIAttribute) &&
                                        m.Name.ToLower().Equals(targetAPI, StringComparison.OrdinalIgnoreCase)
                                   )
                           .FirstOrDefault();

                        if (method == null)
                            throw new Exception(String.Format("API not found.\nno QualanixAPI implementation for : {0} ", targetAPI));

                        Dictionary<string, object> paramDict = GetApiParameterDict(method, request);

                        var result = method.InvokeWithNamedParameters(ServiceObject, paramDict);

                        // The serializer's default length cap is raised to the maximum so large
                        // results are not rejected.
                        responseString = new JavaScriptSerializer(){MaxJsonLength = Int32.MaxValue}.Serialize(result);

	                    #region automation recording
	                    // This cannot be null, because the method was only selected if it carries
	                    // QualanixAPIAttribute.
	                    var attr = Attribute.GetCustomAttribute(method, typeof (QualanixAPIAttribute));
	                    QualanixAPIAttribute attrAPI = ((QualanixAPIAttribute) attr);
	                    var skip = attrAPI.SkipRecording;

	                    // Each record is a JSON-like fragment ending in a comma, with the raw
	                    // posted body written in unquoted; jsonString is always present because
	                    // GetApiParameterDict adds it.
	                    if (QUALANIX.global.isRecording || QUALANIX.global.islogging)
	                    {
                                 string targetString = path.StartsWith("/")? path.Substring(1): path;
                                if (QUALANIX.global.isRecording && !skip) 
                                {
                                    global.autmationFile.WriteLine(
                                        $@"{{
                                                ""apiurl"": ""{targetString}"",
                                                ""apiparam"":{(paramDict["jsonString"] == null ? "null" : paramDict["jsonString"])}
                                            }},");
                                    global.autmationFile.Flush();
                                }

                            // Keep-alive calls are left out of the log, but a recording still
                            // includes them unless the API opts out via SkipRecording.
                            if (QUALANIX.global.islogging && path.IndexOf("keepalive", StringComparison.OrdinalIgnoreCase) == -1)
                                {
                                    global.advLogFile.WriteLine(
                                        $@"{{
                                                ""apiurl"": ""{targetString}"",
                                                ""apiparam"":{(paramDict["jsonString"] == null ? "null" : paramDict["jsonString"])},
                                                ""timestamp"": ""{DateTime.Now}""
                                                }},");
                                    global.advLogFile.Flush();
                                
                            }
	                    }
	                    #endregion

                        context.Response.ContentType = "application/json";
                        break;

                    default:
                        responseString = "<h1>SimpleRouter</h1>";

                        responseString +=
                                        $@"
                                            <HTML>
                                            <BODY>
                                            <h2>404 Error </h2><br>
                                            URL : {WebUtility.HtmlEncode(context.Request.RawUrl)}<br>
                                            <br>
                                            {DateTime.Now}
                                            </BODY>
                                            </HTML>";
                        

                        context.Response.ContentType = "text/html";
                        break;
                }
                
                // File branches already filled buf; only API and not-found replies reach here with
                // text to encode.
                if (buf == null)
                    buf = System.Text.Encoding.UTF8.GetBytes(responseString);


                context.Response.ContentLength64 = buf.Length;
                // As in the dispatch loop, the response is closed in the write callback after
                // EndWrite.
                context.Response.OutputStream.BeginWrite(buf, 0, buf.Length, (_result) =>
                    {
                        context.Response.OutputStream.EndWrite(_result);
                        context.Response.Close();
                    }, context);


                return responseString;
            }
            catch (Exception e)
            {
                throw;

            }
            #endregion
        }

        /// <summary>
        /// Merges query-string values with the posted body into one case-insensitive dictionary,
        /// adding the body as a raw string under jsonString and as a parsed JObject under
        /// postParams, then converts values for enum parameters.
        /// </summary>
        private static Dictionary<string, object> GetApiParameterDict(MethodInfo api, HttpListenerRequest request)
        {
            Dictionary<string, object> pdict = request.QueryString.ToDictionary();
            var requestString = GetPostParamString.PostParams(request);

            // A missing body or the literal text "null" gives a null postParams; any other body is
            // parsed as a JSON object.
            var JsonRequest = (requestString == null || requestString=="null") ? null : Newtonsoft.Json.Linq.JObject.Parse(requestString);

            // Add throws if the query string already has a key named jsonString or postParams.
            pdict.Add("jsonString", requestString);
            pdict.Add("postParams", JsonRequest);

            // Iterates over a copy because entries are replaced inside the loop.
            foreach (KeyValuePair<string, object> paramEntry in pdict.ToList())
            {
                // This name match is case-sensitive, so the enum conversion only applies when the
                // query key spells the parameter exactly.
                ParameterInfo parameterInfo = api.GetParameters().FirstOrDefault(x => x.Name == paramEntry.Key);
                if (parameterInfo != null)
                {
                    if (parameterInfo.ParameterType.IsEnum)
                    {
                        string enumString = (string)paramEntry.Value;
                        // Spaces are removed before a case-insensitive parse, so "dark red"
                        // matches a member named DarkRed.
                        enumString = enumString.Replace(" ", "");
                        pdict[paramEntry.Key] = Enum.Parse(parameterInfo.ParameterType, enumString, true);
                    }
                    else
                    {
                        pdict[paramEntry.Key] = paramEntry.Value;
                    }
                }
            }
            return pdict;
        }

        /// <summary>
        /// Reads a whole file into memory after confining its path to basePath; a missing file or
        /// an escaping path surfaces as an exception to the caller.
        /// </summary>
        private static byte[] ReadBinaryFile(string path, string basePath)
        {
            string targetPath = ResolveResourcePath(path, basePath);
            FileInfo fileInfo = new FileInfo(targetPath);
            long fileLength = fileInfo.Length;
            FileStream fs = new FileStream(targetPath, FileMode.Open, FileAccess.Read);
            BinaryReader r = new BinaryReader(fs);
            // The length is cast to int, so a file is read in one call and must fit in a single
            // array.
            byte[] fileBytes = r.ReadBytes((int)fileLength);
            r.Close();
            fs.Close();
            return fileBytes;
        }
        private static byte[] ReadTextFile(string path)
        {
            // Text is read as a string and re-encoded, so the bytes sent are UTF-8 whatever the
            // file's own encoding.
            string resultString = new System.IO.StreamReader(ResolveResourcePath(path, resourcePath)).ReadToEnd();
            return System.Text.Encoding.UTF8.GetBytes(resultString);
        }

        /// <summary>
        /// Resolves path under basePath and rejects anything that normalizes outside it, e.g.
        /// "/ui/../../x" under C:\app resolves to C:\x and throws FileNotFoundException.
        /// </summary>
        private static string ResolveResourcePath(string path, string basePath)
        {
            string fullBase = Path.GetFullPath(basePath);
            // The trailing separator keeps a sibling such as C:\app2 from passing the prefix check
            // for C:\app.
            if (!fullBase.EndsWith(Path.DirectorySeparatorChar.ToString()))
                fullBase += Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(basePath + path.Replace("/", "\\"));
            if (!fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase))
                throw new FileNotFoundException("File not found.", path);
            return fullPath;
        }


        private static string GetContentType(string path)
        {
            // The extension is matched case-sensitively, so ".PNG" falls through to
            // application/octet-stream.
            switch (Path.GetExtension(path))
            {
                case ".css":
                    return "text/css";
                case ".gif":
                    return "image/gif";
                case ".htm":
                case ".html":
                    return "text/html";
                case ".jpg":
                case ".jpeg":
                    return "image/jpeg";
                case ".ico":
                    return "image/x-icon";
                case ".js":
                    return "application/x-javascript";
                case ".png":
                    return "image/png";
                case ".pdf":
                    return "application/pdf";
                case ".ppt":
                    return "application/vnd.ms-powerpoint";
                case ".zip":
                    return "application/zip";
                case ".txt":
                    return "text/plain";
                case ".json":
                    return "application/json";
                default:
                    return "application/octet-stream";
            }

        }
    }

    /// <summary>
    /// A minimal listener that hands each request to a caller-supplied function; the function
    /// writes the response itself, and its return value is ignored here.
    /// </summary>
    public class SimpleWebServer
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Func<HttpListenerContext, string> _responderMethod;


        public SimpleWebServer(string[] prefixes, Func<HttpListenerContext, string> method)
        {

            if (!HttpListener.IsSupported)
                throw new NotSupportedException(
                    "Needs Windows XP SP2, Server 2003 or later.");
            // URI prefixes are required
            if (prefixes == null || prefixes.Length == 0)
                throw new ArgumentException("prefixes");

            // A responder method is required
            if (method == null)
                throw new ArgumentException("method");

            foreach (string s in prefixes)
                _listener.Prefixes.Add(s);

            _responderMethod = method;
            // Starting in the constructor means Run only has to begin accepting requests.
            _listener.Start();
        }

        public SimpleWebServer(Func<HttpListenerContext, string> method, params string[] prefixes)
            : this(prefixes, method) { }

        /// <summary>
        /// Returns at once: one pool thread loops on GetContext and queues each received request as
        /// its own pool work item.
        /// </summary>
        public void Run()
        {
            ThreadPool.QueueUserWorkItem(o =>
            {
                try
                {
                    while (_listener.IsListening)
                    {
                        ThreadPool.QueueUserWorkItem((c) =>
                        {
                            var ctx = c as HttpListenerContext;
                            try
                            {
                                // On failure the handler writes the exception and its whole
                                // InnerException chain as HTML, then logs that same text.
                                _responderMethod(ctx);
                                
                            }
                            catch (Exception ex)
                            {
                                string responseString = "<H1>Ooops</H1><br>" + ex.Message.Replace("\n", "<br>") + "<br/>" + ex.StackTrace.Replace("\r\n", "<br>");
                                Exception innerEx = ex.InnerException;
                                while (innerEx != null)
                                {
                                    responseString += "<H1>InnerException</H1><br>" + innerEx.Message.Replace("\n", "<br>") + "<br/>" + innerEx.StackTrace.Replace("\r\n", "<br>");
                                    innerEx = innerEx.InnerException;
                                }

                                byte[] buf = System.Text.Encoding.UTF8.GetBytes(responseString);
                                ctx.Response.ContentLength64 = buf.Length;
                                ctx.Response.OutputStream.BeginWrite(buf, 0, buf.Length, (_result) =>
                                    {
                                        ctx.Response.OutputStream.EndWrite(_result);
                                        ctx.Response.Close();
                                    }, ctx);
                                Logger.Log(responseString);
                            }
                            
                        }, _listener.GetContext());
                    }
                }
                catch { } 
            });
        }


        public void Stop()
        {
            _listener.Stop();
            // Close releases the listener, so this instance cannot be started again.
            _listener.Close();
        }

    }




}

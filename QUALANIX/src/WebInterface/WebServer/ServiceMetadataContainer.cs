using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Services;
using QUALANIX.WebInterface.WebAttribute;
using System.Reflection;
using System.Net;

namespace QUALANIX.WebInterface.WebServer
{
	public class ServiceMetadataContainer
	{
		/// <summary>
		/// Keyed by full type name, compared case-insensitively, so a lowercased URL path can match
		/// a mixed-case namespace.
		/// </summary>
		private readonly Dictionary<string, ServiceMetadata> services = new Dictionary<string, ServiceMetadata>(StringComparer.InvariantCultureIgnoreCase);

		/// <summary>
		/// Initializes a new instance of the <see cref="ServiceMetadataContainer"/> class by
		/// automatically discovering all service types in the running code for this web app.
		/// </summary>
		public ServiceMetadataContainer() {
			// Only types in this assembly marked QualanixServiceAttribute are found; each is
			// instantiated at once, so one failing constructor stops the whole container.
			var serviceTypes = Assembly.GetExecutingAssembly().GetTypes().Where(t => t.GetCustomAttributes(false).OfType<QualanixServiceAttribute>().Any());

			foreach (var type in serviceTypes) {
				this.services.Add(type.FullName, new ServiceMetadata(type));
			}
		}

		public object InvokeServiceMethod(HttpListenerRequest request) {
			var path = request.Url.LocalPath;

			if (path[path.Length - 1] == '/') {
				path = path.Substring(0, path.Length - 2);
			}

			// Text before the last slash, slashes as dots, prefixed with "qualanix":
			// "/api/TestService/Test" gives "qualanix.api.TestService".
			var serviceHandlerName = "qualanix" + path.Substring(0, path.LastIndexOf("/")).Replace("/", ".");

			ServiceMetadata serviceMetadata;

			if (!this.services.TryGetValue(serviceHandlerName, out serviceMetadata)) {
				throw new NotSupportedException(string.Format("Service not found.\nNo QualanixService implementation for '{0}'", serviceHandlerName));
			}

			// The last URL segment names the method.
			var methodName = request.Url.Segments[request.Url.Segments.Length - 1].Replace("/", "");
			var methodMetadata = serviceMetadata.GetMethod(methodName);

			if (methodMetadata == null) {
				throw new NotSupportedException(string.Format("Service '{0}' does not support requested method '{1}'", serviceHandlerName, methodName));
			}

			// A repeated query key appears once, its values comma-joined by QueryString.
			var arguments = new Dictionary<string, string>(request.QueryString.Count, StringComparer.InvariantCultureIgnoreCase);

			foreach (string key in request.QueryString.Keys) {
				arguments.Add(key, request.QueryString[key]);
			}
			return methodMetadata.Invoke(serviceMetadata.Instance, arguments, request);
		}
	}
}

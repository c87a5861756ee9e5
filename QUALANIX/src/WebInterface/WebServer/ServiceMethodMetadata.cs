using System;
using System.Linq;
using System.Reflection;
using QUALANIX.WebInterface.WebAttribute;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Web;

namespace QUALANIX.WebInterface.WebServer
{
	/// <summary>
	/// Contains meta-data for a method in a service.
	/// </summary>
	public class ServiceMethodMetadata {
		private readonly MethodInfo method;
		private readonly ParameterInfo[] parameters;

		/// <summary>
		/// Initializes a new instance of the <see cref="ServiceMethodMetadata"/> class.
		/// </summary>
		/// <param name="method">The method whose meta-data is to be loaded.</param>
		public ServiceMethodMetadata(MethodInfo method) {
			this.method = method;
			this.parameters = method.GetParameters();
		}

		/// <summary>
		/// Invokes the method represented by this <see cref="ServiceMethodMetadata"/> on
		/// the provided instance of the service implementation using the provided parameters.
		/// </summary>
		/// <param name="serviceInstance">The instance of the service implementation to invoke this method on.</param>
		/// <param name="parameters">The dictionary containing the parameters to pass to the method.</param>
		/// <returns>The result returned by the method.</returns>
		public object Invoke(object serviceInstance, Dictionary<string, string> parameters, HttpListenerRequest request) {
			// Arguments are matched to parameters by name, not by position.
			object[] arguments = new object[this.parameters.Length];

			for (int i = 0; i < this.parameters.Length; i++) {
				var param = this.parameters[i];
				string val;

				// A parameter named "request" in any case always gets the HttpListenerRequest,
				// even when the query string holds that key.
				if (param.Name.Equals("request", StringComparison.InvariantCultureIgnoreCase)) {
					arguments[i] = request;
					continue;
				}

				if (parameters.TryGetValue(param.Name, out val)) {
					if (param.ParameterType.IsEnum) {
						// Spaces are removed and case ignored, so "Not Set" matches a member
						// NotSet; an unknown name throws ArgumentException.
						arguments[i] = Enum.Parse(param.ParameterType, val.Replace(" ", ""), true);
					}
					else if (param.ParameterType == typeof(string)) {
						arguments[i] = val;
					}
					else if(param.ParameterType == typeof(Int32)) {
						// Malformed or out-of-range text throws FormatException or
						// OverflowException to the caller.
						arguments[i] = Convert.ToInt32(val);
					}
					else if(param.ParameterType == typeof(Boolean)) {
						arguments[i] = Convert.ToBoolean(val);
					}
					else {
						var converter = TypeDescriptor.GetConverter(param.ParameterType);

						if (!converter.CanConvertFrom(typeof(string))) {
							throw new NotSupportedException(string.Format("Cannot convert parameter '{0}' of service method '{1}.{2}' from string to type '{3}'", param.Name, this.method.DeclaringType.FullName, this.method.Name, param.ParameterType));
						}

						// Any other type goes through its TypeConverter with invariant culture.
						arguments[i] = converter.ConvertFromInvariantString(val);
					}
				}
				else {
					// A missing key passes null; reflection turns that into the default for value
					// types, so a missing int arrives as 0 and a bool as false.
					arguments[i] = null;
				}
			}

			// Exceptions thrown inside the method arrive wrapped in TargetInvocationException.
			return this.method.Invoke(serviceInstance, arguments);
		}
	}
}

using System;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using QUALANIX.WebInterface.WebAttribute;

namespace QUALANIX.WebInterface.WebServer
{
	/// <summary>
	/// Represents a web service.
	/// </summary>
	public class ServiceMetadata {
		private readonly Type type;
		private readonly object instance;
		/// <summary>
		/// Names match case-insensitively, so overloads or two marked methods differing only in
		/// case make Add throw in the constructor.
		/// </summary>
		private readonly Dictionary<string, ServiceMethodMetadata> methods = new Dictionary<string, ServiceMethodMetadata>(StringComparer.InvariantCultureIgnoreCase);

		/// <summary>
		/// Initializes a new instance of the <see cref="ServiceMetadata"/> class.
		/// </summary>
		/// <param name="type">The type that defines the service.</param>
		public ServiceMetadata(Type type) {
			this.type = type;
			// One instance per service, made through a public parameterless constructor and shared
			// by every request.
			this.instance = Activator.CreateInstance(type);

			// Only public methods, inherited ones included, that carry QualanixAPIAttribute are
			// exposed.
			var serviceMethods = this.type.GetMethods().Where(m => m.GetCustomAttributes(false).OfType<QualanixAPIAttribute>().Any());

			foreach (var method in serviceMethods) {
				this.methods.Add(method.Name, new ServiceMethodMetadata(method));
			}
		}

		/// <summary>
		/// Gets the name of this service.
		/// </summary>
		public string Name {
			get {
				return this.type.FullName;
			}
		}

		/// <summary>
		/// Gets the instance of the service's handler class.
		/// </summary>
		public object Instance {
			get {
				return this.instance;
			}
		}

		/// <summary>
		/// Gets the <see cref="ServiceMethodMetadata"/> for the method with the provided name.
		/// If no method with the provided name could be found, <see langword="null"/> is returned.
		/// </summary>
		/// <param name="name">The name of the service method to retrieve.</param>
		/// <returns>The <see cref="ServiceMethodMetadata"/> for the method with the provided name.</returns>
		public ServiceMethodMetadata GetMethod(string name) {
			ServiceMethodMetadata method;

			// An unknown name gives null rather than an exception; the caller turns it into
			// NotSupportedException.
			if (!this.methods.TryGetValue(name, out method)) {
				return null;
			}

			return method;
		}
	}
}

/*
 * Describes the program's own service layer by reflection over the executing assembly: types
 * carrying QualanixServiceAttribute count as services, and their methods carrying
 * QualanixAPIAttribute count as APIs. Service names are compared ignoring case, and the results
 * are names or anonymous objects. GetAPIs also joins each API with its entry in the XML
 * documentation file qualanix.xml beside the entry assembly, so that call needs the file to be
 * present and loadable.
 */
#region

using QUALANIX.WebInterface.WebAttribute;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;

#endregion

namespace QUALANIX.API
{
    [QualanixService]
    public class DocumentationService
    {
        [QualanixAPI]
        public object GetService(string serviceName)
        {
            var result = new List<object>();
            // Yields the matching type names; two service types with the same name in different
            // namespaces would both appear, and an unknown name gives an empty list.
            result.AddRange(Assembly.GetExecutingAssembly()
                    .GetTypes()
                    .Where(t =>
                            t.GetCustomAttributes(false)
                             .Any(a => a is QualanixServiceAttribute) &&
                            t.Name.Equals(serviceName, StringComparison.OrdinalIgnoreCase)).Select(t => t.Name));
            return result;
        }


        [QualanixAPI]
        public object GetServices()
        {
            // Returns a lazily evaluated sequence of every service type name, not a materialised
            // list.
            return Assembly.GetExecutingAssembly()
                           .GetTypes()
                           .Where(t =>
                                          t.GetCustomAttributes(false)
                                           .Any(a => a is QualanixServiceAttribute))
                           .Select(t => t.Name);
        }

        /// <summary>
        ///     Retrieves the API list of the specified service.
        /// </summary>
        /// <param name="serviceName">Name of the service.</param>
        [QualanixAPI]
        public object GetAPIs(string serviceName)
        {
            var basedir = System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            var doc = new XmlDocument();
            // The file name is joined to the entry assembly's folder with a backslash; Load throws
            // if the file is missing, and nothing here catches it.
            doc.Load(basedir + "\\qualanix.xml");
            XmlNode docElem = doc.DocumentElement;

            var result = new List<object>();
            foreach (var t in Assembly.GetExecutingAssembly()
                                      .GetTypes()
                                      .Where(t =>
                                                     t.GetCustomAttributes(false)
                                                      .Any(a => a is QualanixServiceAttribute) &&
                                                     t.Name.Equals(serviceName, StringComparison.OrdinalIgnoreCase)))
            {
                // GetMethods returns public methods only, inherited ones included, so only public
                // methods marked QualanixAPI are listed.
                foreach (var m in t.GetMethods()
                                   .Where(m =>
                                               m.GetCustomAttributes(false)
                                                .Any(a => a is QualanixAPIAttribute)))
                {
                    // Doc member ids have the form M:Namespace.Type.Method(params), so the prefix
                    // test ignores parameters. For overloads, or for a name that begins another's
                    // (GetAPI also matches GetAPIs), the first matching node in document order is
                    // taken.
                    XmlNode docInfo = docElem.SelectSingleNode(string.Format("//member[starts-with(@name,'M:{0}.{1}')]", m.ReflectedType.FullName, m.Name));
                    // The inner XML is made displayable as HTML by turning newlines into <br> and
                    // every space into &nbsp;; a method with no doc entry gets DocInfo null.
                    result.Add(new { Namespace = t.Namespace, ClassName = t.Name, MethodName = m.Name, DocInfo = (docInfo == null ? null : docInfo.InnerXml.Replace("\n", "<br>")
                                                                                                                                                   .Replace(" ", "&nbsp;")) });
                }
            }
            return result;
        }

        /// <summary>
        ///     Retrieves the parameter list of the specified api.
        /// </summary>
        /// <param name="serviceName">Name of the service.</param>
        /// <param name="apiName">Name of the API.</param>
        /// <returns></returns>
        [QualanixAPI]
        public object GetAPI(string serviceName, string apiName)
        {
            var result = new List<object>();
            Assembly.GetExecutingAssembly()
                    .GetTypes()
                    .Where(t =>
                                   t.GetCustomAttributes(false)
                                    .Any(a => a is QualanixServiceAttribute) &&
                                   t.Name.Equals(serviceName, StringComparison.OrdinalIgnoreCase)).ToList().ForEach(t =>
                                                                                                                    {

                                                                                                                        // The method name is lower-cased and then compared
                                                                                                                        // ignoring case anyway, so GetApi finds GetAPI; the
                                                                                                                        // result holds matching method names, not their
                                                                                                                        // parameters.
                                                                                                                        result.AddRange(t.GetMethods().Where(m =>
                                                                                                                                                         m.GetCustomAttributes(false)
                                                                                                                                                          .Any(a => a is QualanixAPIAttribute) &&
                                                                                                                                                         m.Name.ToLower()
                                                                                                                                                          .Equals(apiName, StringComparison.OrdinalIgnoreCase)).Select(m => m.Name));
                                                                                                                    });
            return result;
        }
    }
}

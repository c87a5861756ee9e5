/*
 * Client proxy for an RPC-style SOAP service reached over HTTP, with a local default address.
 * Search and RoboWindow send their string arguments as one call and return the single reply as a
 * string. Each also has a Begin/End pair that makes the same call asynchronously. The End method
 * must be given the IAsyncResult returned by the matching Begin.
 */
namespace RoboEngine {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="RoboEngineServiceSoap", Namespace="urn:RoboEngineService")]
    public class RoboEngineService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public RoboEngineService() {
            // Default endpoint; set Url before calling to reach another host.
            this.Url = "http://localhost/RoboEngine/RoboEngine.dll?Handler=Default";
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("#Search", RequestNamespace="urn:RoboEngineService", ResponseNamespace="urn:RoboEngineService")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string Search(string bsProject, string bsSentence) {
            object[] results = this.Invoke("Search", new object[] {
                        bsProject,
                        bsSentence});
            // The reply carries a single value, so only results[0] is read; a null reply stays
            // null after the cast.
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginSearch(string bsProject, string bsSentence, System.AsyncCallback callback, object asyncState) {
            // Returns at once; callback receives the IAsyncResult when the call completes, and
            // asyncState travels with it.
            return this.BeginInvoke("Search", new object[] {
                        bsProject,
                        bsSentence}, callback, asyncState);
        }
        
        /// <remarks/>
        public string EndSearch(System.IAsyncResult asyncResult) {
            // Waits for the call started by BeginSearch to finish and throws any error that call
            // raised.
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("#RoboWindow", RequestNamespace="urn:RoboEngineService", ResponseNamespace="urn:RoboEngineService")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string RoboWindow(string bsType, string bsData, string bsData2) {
            object[] results = this.Invoke("RoboWindow", new object[] {
                        bsType,
                        bsData,
                        bsData2});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginRoboWindow(string bsType, string bsData, string bsData2, System.AsyncCallback callback, object asyncState) {
            // Sends the three RoboWindow arguments in the same order as the synchronous call.
            return this.BeginInvoke("RoboWindow", new object[] {
                        bsType,
                        bsData,
                        bsData2}, callback, asyncState);
        }
        
        /// <remarks/>
        public string EndRoboWindow(System.IAsyncResult asyncResult) {
            // Must be given the IAsyncResult from BeginRoboWindow; it waits for that call and
            // returns its single string reply.
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
    }
}

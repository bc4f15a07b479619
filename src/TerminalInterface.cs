/*
 * SOAP client proxy for a remote ProcessRequest web method that takes a session ID, a request type
 * and a data string and returns a string. The synchronous call and the Begin/End pair all pass the
 * same three arguments, in the same order, through the inherited Invoke, BeginInvoke and
 * EndInvoke. Each returns the first element of the result array as a string. The constructor sets
 * a fixed endpoint.
 */
using System;
using System.Diagnostics;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.ComponentModel;
using System.Xml.Serialization;

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Web.Services.WebServiceBindingAttribute(Name="TerminalInterfaceSoap", Namespace="http://www.vendor.example/LicenseServer")]
public class TerminalInterface : System.Web.Services.Protocols.SoapHttpClientProtocol {
    
    public TerminalInterface() {
        // Url is set here once; callers can overwrite it before any call to target another server.
        this.Url = "http://10.1.3.207/licenseserver/terminalinterface.asmx";
    }
    
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.vendor.example/LicenseServer/ProcessRequest", RequestNamespace="http://www.vendor.example/LicenseServer", ResponseNamespace="http://www.vendor.example/LicenseServer", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    public string ProcessRequest(string sessionID, string typeOfRequest, string dataIn) {
        // The array order must match the parameter order of the SOAP message, or the server
        // receives the values under the wrong names.
        object[] results = this.Invoke("ProcessRequest", new object[] {
                    sessionID,
                    typeOfRequest,
                    dataIn});
        return ((string)(results[0]));
    }
    
    public System.IAsyncResult BeginProcessRequest(string sessionID, string typeOfRequest, string dataIn, System.AsyncCallback callback, object asyncState) {
        return this.BeginInvoke("ProcessRequest", new object[] {
                    sessionID,
                    typeOfRequest,
                    dataIn}, callback, asyncState);
    }
    
    /// <summary>
    /// Pass the IAsyncResult returned by BeginProcessRequest; EndInvoke waits for the call to
    /// finish.
    /// </summary>
    public string EndProcessRequest(System.IAsyncResult asyncResult) {
        object[] results = this.EndInvoke(asyncResult);
        return ((string)(results[0]));
    }
}

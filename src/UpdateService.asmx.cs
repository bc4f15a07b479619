/*
 * Client proxy for a SOAP web service with two calls, GetAppList and GetCredentials. Each call
 * exists as a blocking method and as a Begin/End pair for asynchronous use. Every call passes its
 * three arguments in order to the base class's Invoke or BeginInvoke under the operation name,
 * sent as wrapped document-literal XML in the service namespace. It returns the first result
 * element as a string. The endpoint starts at a localhost address and can be changed through the
 * Url property before calling.
 */
using System.Xml.Serialization;
using System;
using System.Web.Services.Protocols;
using System.ComponentModel;
using System.Diagnostics;


[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Web.Services.WebServiceBindingAttribute(Name="UpdateServiceSoap", Namespace="http://updates.example/")]
public class UpdateService : System.Web.Services.Protocols.SoapHttpClientProtocol {
    
    public UpdateService() {
        // Default endpoint; UpdateClient overwrites Url whenever its UpdateServerUrl is set to a
        // non-empty value.
        this.Url = "http://localhost/SylevoUpdate/UpdateService.asmx";
    }
    
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://updates.example/GetAppList", RequestNamespace="http://updates.example/", ResponseNamespace="http://updates.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    public string GetAppList(string clientID, string customerID, int options) {
        // The array order must match the parameter order of the web method, since Invoke maps the
        // values to message parts by position.
        object[] results = this.Invoke("GetAppList", new object[] {
                    clientID,
                    customerID,
                    options});
        // The reply carries a single part, the string result.
        return ((string)(results[0]));
    }
    
    /// <summary>
    /// The returned IAsyncResult must be handed to EndGetAppList to get the string; callback and
    /// asyncState go to the base class unchanged.
    /// </summary>
    public System.IAsyncResult BeginGetAppList(string clientID, string customerID, int options, System.AsyncCallback callback, object asyncState) {
        return this.BeginInvoke("GetAppList", new object[] {
                    clientID,
                    customerID,
                    options}, callback, asyncState);
    }
    
    public string EndGetAppList(System.IAsyncResult asyncResult) {
        object[] results = this.EndInvoke(asyncResult);
        return ((string)(results[0]));
    }
    
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://updates.example/GetCredentials", RequestNamespace="http://updates.example/", ResponseNamespace="http://updates.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    public string GetCredentials(string clientID, string appID, string version) {
        object[] results = this.Invoke("GetCredentials", new object[] {
                    clientID,
                    appID,
                    version});
        return ((string)(results[0]));
    }
    
    public System.IAsyncResult BeginGetCredentials(string clientID, string appID, string version, System.AsyncCallback callback, object asyncState) {
        return this.BeginInvoke("GetCredentials", new object[] {
                    clientID,
                    appID,
                    version}, callback, asyncState);
    }
    
    public string EndGetCredentials(System.IAsyncResult asyncResult) {
        object[] results = this.EndInvoke(asyncResult);
        return ((string)(results[0]));
    }
}

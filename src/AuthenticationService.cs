/*
 * Client proxy for a SOAP service with one operation, Authenticate, which sends one string and
 * returns one string. Synchronous calls go through Invoke. Asynchronous calls use
 * BeginAuthenticate and EndAuthenticate, which must be paired on the same IAsyncResult.
 */
#pragma warning disable 1591

using System;
using System.Web.Services;
using System.Diagnostics;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using System.ComponentModel;


/// <remarks/>
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Web.Services.WebServiceBindingAttribute(Name="AuthenticationServiceSoap", Namespace="http://www.sylevo.at/Authentication")]
public class AuthenticationService : System.Web.Services.Protocols.SoapHttpClientProtocol {
    
    /// <remarks/>
    public AuthenticationService() {
        // Default endpoint is on the local machine; assign Url afterwards to reach another server.
        this.Url = "http://localhost/LicenseServer/AuthenticationService.asmx";
		// Timeout is in milliseconds, so 120000 allows two minutes per call before the request
		// fails.
		this.Timeout = 120000;
    }
    
    /// <remarks/>
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.sylevo.at/Authentication/Authenticate", RequestNamespace="http://www.sylevo.at/Authentication", ResponseNamespace="http://www.sylevo.at/Authentication", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    public string Authenticate(string info) {
        // The name passed to Invoke must match this method so the SoapDocumentMethod settings
        // apply; the single argument becomes the wrapped request parameter.
        object[] results = this.Invoke("Authenticate", new object[] {
                    info});
        // The wrapped response carries one return value, so the first element is the result
        // string.
        return ((string)(results[0]));
    }
    
    /// <remarks/>
    public System.IAsyncResult BeginAuthenticate(string info, System.AsyncCallback callback, object asyncState) {
        return this.BeginInvoke("Authenticate", new object[] {
                    info}, callback, asyncState);
    }
    
    /// <remarks/>
    public string EndAuthenticate(System.IAsyncResult asyncResult) {
        // Must receive the IAsyncResult returned by BeginAuthenticate for the same call.
        object[] results = this.EndInvoke(asyncResult);
        return ((string)(results[0]));
    }
}

#pragma warning restore 1591

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Web.Services.WebServiceBindingAttribute(Name="BM5ServerSoap", Namespace="http://sylevo.at/")]
public class BM5Server : System.Web.Services.Protocols.SoapHttpClientProtocol {
    
    private System.Threading.SendOrPostCallback ClientRequestOperationCompleted;
    
    private System.Threading.SendOrPostCallback ServerRequestOperationCompleted;
    
    private System.Threading.SendOrPostCallback MemoRequestOperationCompleted;
    
    public BM5Server() {
        this.Url = "http://localhost/BM5Server_2010/BM5Server.asmx";
    }
    
    public event ClientRequestCompletedEventHandler ClientRequestCompleted;
    
    public event ServerRequestCompletedEventHandler ServerRequestCompleted;
    
    public event MemoRequestCompletedEventHandler MemoRequestCompleted;
    
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sylevo.at/ClientRequest", RequestNamespace="http://sylevo.at/", ResponseNamespace="http://sylevo.at/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    public string ClientRequest(string sid, string data) {
        object[] results = this.Invoke("ClientRequest", new object[] {
                    sid,
                    data});
        return ((string)(results[0]));
    }
    
    public System.IAsyncResult BeginClientRequest(string sid, string data, System.AsyncCallback callback, object asyncState) {
        return this.BeginInvoke("ClientRequest", new object[] {
                    sid,
                    data}, callback, asyncState);
    }
    
    public string EndClientRequest(System.IAsyncResult asyncResult) {
        object[] results = this.EndInvoke(asyncResult);
        return ((string)(results[0]));
    }
    
    public void ClientRequestAsync(string sid, string data) {
        this.ClientRequestAsync(sid, data, null);
    }
    
    public void ClientRequestAsync(string sid, string data, object userState) {
        if ((this.ClientRequestOperationCompleted == null)) {
            this.ClientRequestOperationCompleted = new System.Threading.SendOrPostCallback(this.OnClientRequestOperationCompleted);
        }
        this.InvokeAsync("ClientRequest", new object[] {
                    sid,
                    data}, this.ClientRequestOperationCompleted, userState);
    }
    
    private void OnClientRequestOperationCompleted(object arg) {
        if ((this.ClientRequestCompleted != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.ClientRequestCompleted(this, new ClientRequestCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
    
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sylevo.at/ServerRequest", RequestNamespace="http://sylevo.at/", ResponseNamespace="http://sylevo.at/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    public string ServerRequest(string data) {
        object[] results = this.Invoke("ServerRequest", new object[] {
                    data});
        return ((string)(results[0]));
    }
    
    public System.IAsyncResult BeginServerRequest(string data, System.AsyncCallback callback, object asyncState) {
        return this.BeginInvoke("ServerRequest", new object[] {
                    data}, callback, asyncState);
    }
    
    public string EndServerRequest(System.IAsyncResult asyncResult) {
        object[] results = this.EndInvoke(asyncResult);
        return ((string)(results[0]));
    }
    
    public void ServerRequestAsync(string data) {
        this.ServerRequestAsync(data, null);
    }
    
    public void ServerRequestAsync(string data, object userState) {
        if ((this.ServerRequestOperationCompleted == null)) {
            this.ServerRequestOperationCompleted = new System.Threading.SendOrPostCallback(this.OnServerRequestOperationCompleted);
        }
        this.InvokeAsync("ServerRequest", new object[] {
                    data}, this.ServerRequestOperationCompleted, userState);
    }
    
    private void OnServerRequestOperationCompleted(object arg) {
        if ((this.ServerRequestCompleted != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.ServerRequestCompleted(this, new ServerRequestCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
    
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sylevo.at/MemoRequest", RequestNamespace="http://sylevo.at/", ResponseNamespace="http://sylevo.at/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    public string MemoRequest(string sid, string data) {
        object[] results = this.Invoke("MemoRequest", new object[] {
                    sid,
                    data});
        return ((string)(results[0]));
    }
    
    public System.IAsyncResult BeginMemoRequest(string sid, string data, System.AsyncCallback callback, object asyncState) {
        return this.BeginInvoke("MemoRequest", new object[] {
                    sid,
                    data}, callback, asyncState);
    }
    
    public string EndMemoRequest(System.IAsyncResult asyncResult) {
        object[] results = this.EndInvoke(asyncResult);
        return ((string)(results[0]));
    }
    
    public void MemoRequestAsync(string sid, string data) {
        this.MemoRequestAsync(sid, data, null);
    }
    
    public void MemoRequestAsync(string sid, string data, object userState) {
        if ((this.MemoRequestOperationCompleted == null)) {
            this.MemoRequestOperationCompleted = new System.Threading.SendOrPostCallback(this.OnMemoRequestOperationCompleted);
        }
        this.InvokeAsync("MemoRequest", new object[] {
                    sid,
                    data}, this.MemoRequestOperationCompleted, userState);
    }
    
    private void OnMemoRequestOperationCompleted(object arg) {
        if ((this.MemoRequestCompleted != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.MemoRequestCompleted(this, new MemoRequestCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
    
    public new void CancelAsync(object userState) {
        base.CancelAsync(userState);
    }
}
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
public delegate void ClientRequestCompletedEventHandler(object sender, ClientRequestCompletedEventArgs e);
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
public delegate void MemoRequestCompletedEventHandler(object sender, MemoRequestCompletedEventArgs e);
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
public delegate void ServerRequestCompletedEventHandler(object sender, ServerRequestCompletedEventArgs e);
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
public partial class ClientRequestCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
    
    private object[] results;
    
    internal ClientRequestCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
            base(exception, cancelled, userState) {
        this.results = results;
    }
    
    public string Result {
        get {
            this.RaiseExceptionIfNecessary();
            return ((string)(this.results[0]));
        }
    }
}
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
public partial class MemoRequestCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
    
    private object[] results;
    
    internal MemoRequestCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
            base(exception, cancelled, userState) {
        this.results = results;
    }
    
    public string Result {
        get {
            this.RaiseExceptionIfNecessary();
            return ((string)(this.results[0]));
        }
    }
}
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
public partial class ServerRequestCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
    
    private object[] results;
    
    internal ServerRequestCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
            base(exception, cancelled, userState) {
        this.results = results;
    }
    
    public string Result {
        get {
            this.RaiseExceptionIfNecessary();
            return ((string)(this.results[0]));
        }
    }
}
namespace sylevo.bookmaker5.command
{
    public class ClearProperty : homegrown.server.Command
    {
        public override void Execute() { }
        private string propertyName;

        public string PropertyName
        {
            get
            {
                return this.propertyName;
            }
            set
            {
                this.propertyName = value;
            }
        }
    }

    public class DeleteObject : homegrown.server.Command
    {
        public override void Execute() { }
    }

    public class NullCommand : homegrown.server.Command
    {
        public override void Execute() { }
    }

    public class SaveObject : homegrown.server.Command
    {
        public override void Execute() { }
        bool saveChildren = false;

        public bool SaveChildren
        {
            get
            {
                return this.saveChildren;
            }
            set
            {
                this.saveChildren = value;
            }
        }
    }

    public class SelectObject : homegrown.server.Command
    {
        public override void Execute() { }
    }

    public class SelectProperty : homegrown.server.Command
    {
        public override void Execute() { }
        private string objectName;
        private string propertyName;
        private int id = -1;

        public string ObjectName
        {
            get
            {
                return this.objectName;
            }
            set
            {
                this.objectName = value;
            }
        }

        public string PropertyName
        {
            get
            {
                return this.propertyName;
            }
            set
            {
                this.propertyName = value;
            }
        }

        public int ObjectID
        {
            get
            {
                return this.id;
            }
            set
            {
                this.id = value;
            }
        }
    }

    public class SetUserLanguage : homegrown.server.Command
    {
        public override void Execute() { }
        private string targetLanguage = "en";
        private bool persist = false;

        public bool Persist
        {
            get
            {
                return this.persist;
            }
            set
            {
                this.persist = value;
            }
        }

        public string TargetLanguage
        {
            get
            {
                return this.targetLanguage;
            }
            set
            {
                this.targetLanguage = value;
            }
        }
    }
}
namespace sylevo.bookmaker5.client
{
    public enum BM5ClientExceptionType
    {
        Generic = 0,
        Network = 1,
        Logon = 3,
        ServerNotConfigured = 4,
        AuthenticationFailed = 5,
        SessionExpired = 7,
        ServerError = 8,
        CommandPreparation = 9,
        CommandFinalization = 10,
        CommandTransmission = 11,
        CommandClassNotFound = 12,
        CommandNotAllowed = 13,
        DongleNotFound = 14,
        NotAuthenticated = 15,
    }
}

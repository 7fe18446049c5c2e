namespace DalleMex.KnowledgeTransformation.OutputService.hnktconversionwebservice {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    using System.Web.Services.Protocols;
    using System.ComponentModel;
    using System.Web.Services;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="HNKTConversionWebServiceSoap", Namespace="http://www.lorriria.com/")]
    public partial class HNKTConversionWebService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback TransformOperationCompleted;
        
        private System.Threading.SendOrPostCallback TrackOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetConversionOperationCompleted;
        
        private System.Threading.SendOrPostCallback SupportedFormatsOperationCompleted;
        
        private System.Threading.SendOrPostCallback PingOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        /// <remarks/>
        public HNKTConversionWebService() {
            string urlSetting = ((string)(global::DalleMex.KnowledgeTransformation.OutputService.Properties.Settings.Default["HNKTOutputService_hnktconversionwebservice_HNKTConversionWebService"]));
            if ((urlSetting != null)) {
                this.Url = urlSetting;
            }
            else {
                this.Url = "http://localhost/hnktconversionwebservice/transform.asmx";
            }
        }
        
        /// <remarks/>
        public new string Url {
            get {
                return base.Url;
            }
            set {
                if ((((this.IsLocalFileSystemWebService(base.Url) == true) 
                            && (this.useDefaultCredentialsSetExplicitly == false)) 
                            && (this.IsLocalFileSystemWebService(value) == false))) {
                    base.UseDefaultCredentials = false;
                }
                base.Url = value;
            }
        }
        
        /// <remarks/>
        public new bool UseDefaultCredentials {
            get {
                return base.UseDefaultCredentials;
            }
            set {
                base.UseDefaultCredentials = value;
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        /// <remarks/>
        public event TransformCompletedEventHandler TransformCompleted;
        
        /// <remarks/>
        public event TrackCompletedEventHandler TrackCompleted;
        
        /// <remarks/>
        public event GetConversionCompletedEventHandler GetConversionCompleted;
        
        /// <remarks/>
        public event SupportedFormatsCompletedEventHandler SupportedFormatsCompleted;
        
        /// <remarks/>
        public event PingCompletedEventHandler PingCompleted;
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapHeaderAttribute("hnSessionInfoValue", Direction=System.Web.Services.Protocols.SoapHeaderDirection.Out)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("hnRequestInfoValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.lorriria.com/Transform", RequestNamespace="http://www.lorriria.com/", ResponseNamespace="http://www.lorriria.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Xml.XmlElement Transform(System.Xml.XmlElement inputzip) {
            object[] results = this.Invoke("Transform", new object[] {
                        inputzip});
            return ((System.Xml.XmlElement)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginTransform(System.Xml.XmlElement inputzip, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("Transform", new object[] {
                        inputzip}, callback, asyncState);
        }
        
        /// <remarks/>
        public System.Xml.XmlElement EndTransform(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((System.Xml.XmlElement)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapHeaderAttribute("hnSessionInfoValue", Direction=System.Web.Services.Protocols.SoapHeaderDirection.Out)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("hnRequestInfoValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.lorriria.com/Track", RequestNamespace="http://www.lorriria.com/", ResponseNamespace="http://www.lorriria.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Xml.XmlElement Track(string requestId) {
            object[] results = this.Invoke("Track", new object[] {
                        requestId});
            return ((System.Xml.XmlElement)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginTrack(string token, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("Track", new object[] {
                        token}, callback, asyncState);
        }
        
        /// <remarks/>
        public System.Xml.XmlElement EndTrack(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((System.Xml.XmlElement)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapHeaderAttribute("hnSessionInfoValue", Direction=System.Web.Services.Protocols.SoapHeaderDirection.Out)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("hnRequestInfoValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.lorriria.com/GetConversion", RequestNamespace="http://www.lorriria.com/", ResponseNamespace="http://www.lorriria.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public byte[] GetConversion(string requestId) {
            object[] results = this.Invoke("GetConversion", new object[] {
                        requestId});
            return ((byte[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetConversion(string token, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetConversion", new object[] {
                        token}, callback, asyncState);
        }
        
        /// <remarks/>
        public byte[] EndGetConversion(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((byte[])(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapHeaderAttribute("hnSessionInfoValue", Direction=System.Web.Services.Protocols.SoapHeaderDirection.Out)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("hnRequestInfoValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.lorriria.com/SupportedFormats", RequestNamespace="http://www.lorriria.com/", ResponseNamespace="http://www.lorriria.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Xml.XmlElement SupportedFormats() {
            object[] results = this.Invoke("SupportedFormats", new object[0]);
            return ((System.Xml.XmlElement)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginSupportedFormats(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SupportedFormats", new object[0], callback, asyncState);
        }
        
        /// <remarks/>
        public System.Xml.XmlElement EndSupportedFormats(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((System.Xml.XmlElement)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapHeaderAttribute("hnSessionInfoValue", Direction=System.Web.Services.Protocols.SoapHeaderDirection.Out)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("hnRequestInfoValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.lorriria.com/Ping", RequestNamespace="http://www.lorriria.com/", ResponseNamespace="http://www.lorriria.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void Ping() {
            this.Invoke("Ping", new object[0]);
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginPing(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("Ping", new object[0], callback, asyncState);
        }
        
        /// <remarks/>
        public void EndPing(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
        
        private bool IsLocalFileSystemWebService(string url) {
            if (((url == null) 
                        || (url == string.Empty))) {
                return false;
            }
            System.Uri wsUri = new System.Uri(url);
            if (((wsUri.Port >= 1024) 
                        && (string.Compare(wsUri.Host, "localHost", System.StringComparison.OrdinalIgnoreCase) == 0))) {
                return true;
            }
            return false;
        }
    }
}

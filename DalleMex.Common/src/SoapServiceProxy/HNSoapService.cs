/*
 * A client proxy for a SOAP web service with three operations: checking the decryption of a
 * string, receiving a whole message, and receiving one indexed part. Each operation has a
 * synchronous method and a Begin/End pair. All of them go through SoapHttpClientProtocol's Invoke,
 * BeginInvoke and EndInvoke, which serialize the argument array, post it to Url and return the
 * response values as an object array.
 */
namespace DalleMex.Common.SoapServiceProxy {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="HNSoapServiceSoap", Namespace="http://www.lorriria.com/dallemex")]
    public class HNSoapService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <summary>
        /// A default endpoint; callers can assign Url before invoking to reach another server.
        /// </summary>
        public HNSoapService() {
            this.Url = "http://localhost/HN_SoapService/HNSoapService.asmx";
        }

        /// <summary>
        /// Uses document/literal wrapped style, so the action and namespaces here must match the
        /// service, and each parameter name is sent as an element name.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.lorriria.com/dallemex/CheckDecryption", RequestNamespace="http://www.lorriria.com/dallemex", ResponseNamespace="http://www.lorriria.com/dallemex", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool CheckDecryption(string encryptedCheckString) {
            object[] results = this.Invoke("CheckDecryption", new object[] {
                        encryptedCheckString});
            // Element 0 of the results holds the return value, and the cast throws if that value
            // is not a boolean.
            return ((bool)(results[0]));
        }
        
        /// <summary>
        /// Starts the call without blocking. The returned IAsyncResult must be passed to
        /// EndCheckDecryption to get the result.
        /// </summary>
        public System.IAsyncResult BeginCheckDecryption(string encryptedCheckString, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("CheckDecryption", new object[] {
                        encryptedCheckString}, callback, asyncState);
        }
        
        /// <summary>
        /// Waits until the call completes and rethrows any fault it produced.
        /// </summary>
        public bool EndCheckDecryption(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.lorriria.com/dallemex/ReceiveSoapMessage", RequestNamespace="http://www.lorriria.com/dallemex", ResponseNamespace="http://www.lorriria.com/dallemex", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool ReceiveSoapMessage(HNSoapMessage soapmessage) {
            // The runtime serializes the HNSoapMessage object to XML for the request.
            object[] results = this.Invoke("ReceiveSoapMessage", new object[] {
                        soapmessage});
            return ((bool)(results[0]));
        }
        
        public System.IAsyncResult BeginReceiveSoapMessage(HNSoapMessage soapmessage, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("ReceiveSoapMessage", new object[] {
                        soapmessage}, callback, asyncState);
        }
        
        public bool EndReceiveSoapMessage(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.lorriria.com/dallemex/ReceiveSoapPart", RequestNamespace="http://www.lorriria.com/dallemex", ResponseNamespace="http://www.lorriria.com/dallemex", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool ReceiveSoapPart(string partId, string partType, int partIndex, string partContent) {
            // The argument order must match the service's parameter order, because Invoke maps
            // this array by position.
            object[] results = this.Invoke("ReceiveSoapPart", new object[] {
                        partId,
                        partType,
                        partIndex,
                        partContent});
            return ((bool)(results[0]));
        }
        
        public System.IAsyncResult BeginReceiveSoapPart(string partId, string partType, int partIndex, string partContent, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("ReceiveSoapPart", new object[] {
                        partId,
                        partType,
                        partIndex,
                        partContent}, callback, asyncState);
        }
        
        /// <summary>
        /// Takes only an IAsyncResult returned by BeginReceiveSoapPart.
        /// </summary>
        public bool EndReceiveSoapPart(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
    }
}

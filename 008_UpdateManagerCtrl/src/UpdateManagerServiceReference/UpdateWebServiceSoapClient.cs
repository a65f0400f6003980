namespace UpdateManagerCtrl.UpdateManagerServiceReference {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class UpdateWebServiceSoapClient : System.ServiceModel.ClientBase<UpdateWebServiceSoap>, UpdateWebServiceSoap {
        
        public UpdateWebServiceSoapClient() {
        }
        
        public UpdateWebServiceSoapClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public UpdateWebServiceSoapClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public UpdateWebServiceSoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public UpdateWebServiceSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        UpdateManagerCtrl.UpdateManagerServiceReference.GetCurrentUpdateManagerVersionResponse UpdateManagerCtrl.UpdateManagerServiceReference.UpdateWebServiceSoap.GetCurrentUpdateManagerVersion(UpdateManagerCtrl.UpdateManagerServiceReference.GetCurrentUpdateManagerVersionRequest request) {
            return base.Channel.GetCurrentUpdateManagerVersion(request);
        }
        
        public string GetCurrentUpdateManagerVersion() {
            UpdateManagerCtrl.UpdateManagerServiceReference.GetCurrentUpdateManagerVersionRequest inValue = new UpdateManagerCtrl.UpdateManagerServiceReference.GetCurrentUpdateManagerVersionRequest();
            inValue.Body = new UpdateManagerCtrl.UpdateManagerServiceReference.GetCurrentUpdateManagerVersionRequestBody();
            UpdateManagerCtrl.UpdateManagerServiceReference.GetCurrentUpdateManagerVersionResponse retVal = ((UpdateManagerCtrl.UpdateManagerServiceReference.UpdateWebServiceSoap)(this)).GetCurrentUpdateManagerVersion(inValue);
            return retVal.Body.GetCurrentUpdateManagerVersionResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        UpdateManagerCtrl.UpdateManagerServiceReference.GetSignedHashResponse UpdateManagerCtrl.UpdateManagerServiceReference.UpdateWebServiceSoap.GetSignedHash(UpdateManagerCtrl.UpdateManagerServiceReference.GetSignedHashRequest request) {
            return base.Channel.GetSignedHash(request);
        }
        
        public string GetSignedHash(long fileId) {
            UpdateManagerCtrl.UpdateManagerServiceReference.GetSignedHashRequest inValue = new UpdateManagerCtrl.UpdateManagerServiceReference.GetSignedHashRequest();
            inValue.Body = new UpdateManagerCtrl.UpdateManagerServiceReference.GetSignedHashRequestBody();
            inValue.Body.fileId = fileId;
            UpdateManagerCtrl.UpdateManagerServiceReference.GetSignedHashResponse retVal = ((UpdateManagerCtrl.UpdateManagerServiceReference.UpdateWebServiceSoap)(this)).GetSignedHash(inValue);
            return retVal.Body.GetSignedHashResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        UpdateManagerCtrl.UpdateManagerServiceReference.GetUpdateResponse UpdateManagerCtrl.UpdateManagerServiceReference.UpdateWebServiceSoap.GetUpdate(UpdateManagerCtrl.UpdateManagerServiceReference.GetUpdateRequest request) {
            return base.Channel.GetUpdate(request);
        }
        
        public byte[] GetUpdate(byte[] baUpdateClient) {
            UpdateManagerCtrl.UpdateManagerServiceReference.GetUpdateRequest inValue = new UpdateManagerCtrl.UpdateManagerServiceReference.GetUpdateRequest();
            inValue.Body = new UpdateManagerCtrl.UpdateManagerServiceReference.GetUpdateRequestBody();
            inValue.Body.baUpdateClient = baUpdateClient;
            UpdateManagerCtrl.UpdateManagerServiceReference.GetUpdateResponse retVal = ((UpdateManagerCtrl.UpdateManagerServiceReference.UpdateWebServiceSoap)(this)).GetUpdate(inValue);
            return retVal.Body.GetUpdateResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        UpdateManagerCtrl.UpdateManagerServiceReference.GetTextResponse UpdateManagerCtrl.UpdateManagerServiceReference.UpdateWebServiceSoap.GetText(UpdateManagerCtrl.UpdateManagerServiceReference.GetTextRequest request) {
            return base.Channel.GetText(request);
        }
        
        public byte[] GetText(long textEntityId, string lang) {
            UpdateManagerCtrl.UpdateManagerServiceReference.GetTextRequest inValue = new UpdateManagerCtrl.UpdateManagerServiceReference.GetTextRequest();
            inValue.Body = new UpdateManagerCtrl.UpdateManagerServiceReference.GetTextRequestBody();
            inValue.Body.textEntityId = textEntityId;
            inValue.Body.lang = lang;
            UpdateManagerCtrl.UpdateManagerServiceReference.GetTextResponse retVal = ((UpdateManagerCtrl.UpdateManagerServiceReference.UpdateWebServiceSoap)(this)).GetText(inValue);
            return retVal.Body.GetTextResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        UpdateManagerCtrl.UpdateManagerServiceReference.LoggingResponse UpdateManagerCtrl.UpdateManagerServiceReference.UpdateWebServiceSoap.Logging(UpdateManagerCtrl.UpdateManagerServiceReference.LoggingRequest request) {
            return base.Channel.Logging(request);
        }
        
        public void Logging(byte[] baFile) {
            UpdateManagerCtrl.UpdateManagerServiceReference.LoggingRequest inValue = new UpdateManagerCtrl.UpdateManagerServiceReference.LoggingRequest();
            inValue.Body = new UpdateManagerCtrl.UpdateManagerServiceReference.LoggingRequestBody();
            inValue.Body.baFile = baFile;
            ((UpdateManagerCtrl.UpdateManagerServiceReference.UpdateWebServiceSoap)(this)).Logging(inValue);
        }
    }
}

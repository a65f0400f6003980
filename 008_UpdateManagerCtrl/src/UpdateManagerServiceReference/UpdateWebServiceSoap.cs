#pragma warning disable 1591

namespace UpdateManagerCtrl.UpdateManagerServiceReference {
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="https://update.vendor.example/", ConfigurationName="UpdateManagerServiceReference.UpdateWebServiceSoap")]
    public interface UpdateWebServiceSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="https://update.vendor.example/GetCurrentUpdateManagerVersion", ReplyAction="*")]
        UpdateManagerCtrl.UpdateManagerServiceReference.GetCurrentUpdateManagerVersionResponse GetCurrentUpdateManagerVersion(UpdateManagerCtrl.UpdateManagerServiceReference.GetCurrentUpdateManagerVersionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="https://update.vendor.example/GetSignedHash", ReplyAction="*")]
        UpdateManagerCtrl.UpdateManagerServiceReference.GetSignedHashResponse GetSignedHash(UpdateManagerCtrl.UpdateManagerServiceReference.GetSignedHashRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="https://update.vendor.example/GetUpdate", ReplyAction="*")]
        UpdateManagerCtrl.UpdateManagerServiceReference.GetUpdateResponse GetUpdate(UpdateManagerCtrl.UpdateManagerServiceReference.GetUpdateRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="https://update.vendor.example/GetText", ReplyAction="*")]
        UpdateManagerCtrl.UpdateManagerServiceReference.GetTextResponse GetText(UpdateManagerCtrl.UpdateManagerServiceReference.GetTextRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="https://update.vendor.example/Logging", ReplyAction="*")]
        UpdateManagerCtrl.UpdateManagerServiceReference.LoggingResponse Logging(UpdateManagerCtrl.UpdateManagerServiceReference.LoggingRequest request);
    }
}

#pragma warning restore 1591

#pragma warning disable 1591

namespace UpdateManagerCtrl.UpdateManagerServiceReference {

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class GetCurrentUpdateManagerVersionRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetCurrentUpdateManagerVersion", Namespace="https://update.vendor.example/", Order=0)]
        public UpdateManagerCtrl.UpdateManagerServiceReference.GetCurrentUpdateManagerVersionRequestBody Body;
        
        public GetCurrentUpdateManagerVersionRequest() {
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute()]
    public partial class GetCurrentUpdateManagerVersionRequestBody {
        
        public GetCurrentUpdateManagerVersionRequestBody() {
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class GetCurrentUpdateManagerVersionResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetCurrentUpdateManagerVersionResponse", Namespace="https://update.vendor.example/", Order=0)]
        public UpdateManagerCtrl.UpdateManagerServiceReference.GetCurrentUpdateManagerVersionResponseBody Body;
        
        public GetCurrentUpdateManagerVersionResponse() {
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="https://update.vendor.example/")]
    public partial class GetCurrentUpdateManagerVersionResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string GetCurrentUpdateManagerVersionResult;
        
        public GetCurrentUpdateManagerVersionResponseBody() {
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class GetSignedHashRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetSignedHash", Namespace="https://update.vendor.example/", Order=0)]
        public UpdateManagerCtrl.UpdateManagerServiceReference.GetSignedHashRequestBody Body;
        
        public GetSignedHashRequest() {
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="https://update.vendor.example/")]
    public partial class GetSignedHashRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public long fileId;
        
        public GetSignedHashRequestBody() {
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class GetSignedHashResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetSignedHashResponse", Namespace="https://update.vendor.example/", Order=0)]
        public UpdateManagerCtrl.UpdateManagerServiceReference.GetSignedHashResponseBody Body;
        
        public GetSignedHashResponse() {
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="https://update.vendor.example/")]
    public partial class GetSignedHashResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string GetSignedHashResult;
        
        public GetSignedHashResponseBody() {
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class GetUpdateRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetUpdate", Namespace="https://update.vendor.example/", Order=0)]
        public UpdateManagerCtrl.UpdateManagerServiceReference.GetUpdateRequestBody Body;
        
        public GetUpdateRequest() {
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="https://update.vendor.example/")]
    public partial class GetUpdateRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public byte[] baUpdateClient;
        
        public GetUpdateRequestBody() {
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class GetUpdateResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetUpdateResponse", Namespace="https://update.vendor.example/", Order=0)]
        public UpdateManagerCtrl.UpdateManagerServiceReference.GetUpdateResponseBody Body;
        
        public GetUpdateResponse() {
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="https://update.vendor.example/")]
    public partial class GetUpdateResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public byte[] GetUpdateResult;
        
        public GetUpdateResponseBody() {
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class GetTextRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetText", Namespace="https://update.vendor.example/", Order=0)]
        public UpdateManagerCtrl.UpdateManagerServiceReference.GetTextRequestBody Body;
        
        public GetTextRequest() {
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="https://update.vendor.example/")]
    public partial class GetTextRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public long textEntityId;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string lang;
        
        public GetTextRequestBody() {
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class GetTextResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetTextResponse", Namespace="https://update.vendor.example/", Order=0)]
        public UpdateManagerCtrl.UpdateManagerServiceReference.GetTextResponseBody Body;
        
        public GetTextResponse() {
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="https://update.vendor.example/")]
    public partial class GetTextResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public byte[] GetTextResult;
        
        public GetTextResponseBody() {
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class LoggingRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="Logging", Namespace="https://update.vendor.example/", Order=0)]
        public UpdateManagerCtrl.UpdateManagerServiceReference.LoggingRequestBody Body;
        
        public LoggingRequest() {
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="https://update.vendor.example/")]
    public partial class LoggingRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public byte[] baFile;
        
        public LoggingRequestBody() {
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class LoggingResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="LoggingResponse", Namespace="https://update.vendor.example/", Order=0)]
        public UpdateManagerCtrl.UpdateManagerServiceReference.LoggingResponseBody Body;
        
        public LoggingResponse() {
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute()]
    public partial class LoggingResponseBody {
        
        public LoggingResponseBody() {
        }
    }
    
}

#pragma warning restore 1591

namespace ACCSupportMonitor.WS_UAT_GREGV2 {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class WebServiceCustomerRegistrationTypeClient : System.ServiceModel.ClientBase<WebServiceCustomerRegistrationType>, WebServiceCustomerRegistrationType {
        
        public WebServiceCustomerRegistrationTypeClient() {
        }
        
        public WebServiceCustomerRegistrationTypeClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public WebServiceCustomerRegistrationTypeClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public WebServiceCustomerRegistrationTypeClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public WebServiceCustomerRegistrationTypeClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBEResponse1 ACCSupportMonitor.WS_UAT_GREGV2.WebServiceCustomerRegistrationType.RegisterEmailOOBE(ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBERequest request) {
            return base.Channel.RegisterEmailOOBE(request);
        }
        
        public ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBEResponse RegisterEmailOOBE(ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBE RegisterEmailOOBE1) {
            ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBERequest inValue = new ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBERequest();
            inValue.RegisterEmailOOBE = RegisterEmailOOBE1;
            ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBEResponse1 retVal = ((ACCSupportMonitor.WS_UAT_GREGV2.WebServiceCustomerRegistrationType)(this)).RegisterEmailOOBE(inValue);
            return retVal.RegisterEmailOOBEResponse;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBEResponse1> ACCSupportMonitor.WS_UAT_GREGV2.WebServiceCustomerRegistrationType.RegisterEmailOOBEAsync(ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBERequest request) {
            return base.Channel.RegisterEmailOOBEAsync(request);
        }
        
        public System.Threading.Tasks.Task<ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBEResponse1> RegisterEmailOOBEAsync(ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBE RegisterEmailOOBE) {
            ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBERequest inValue = new ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBERequest();
            inValue.RegisterEmailOOBE = RegisterEmailOOBE;
            return ((ACCSupportMonitor.WS_UAT_GREGV2.WebServiceCustomerRegistrationType)(this)).RegisterEmailOOBEAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBEV2Response1 ACCSupportMonitor.WS_UAT_GREGV2.WebServiceCustomerRegistrationType.RegisterEmailOOBEV2(ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBEV2Request request) {
            return base.Channel.RegisterEmailOOBEV2(request);
        }
        
        public ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBEV2Response RegisterEmailOOBEV2(ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBEV2 RegisterEmailOOBEV21) {
            ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBEV2Request inValue = new ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBEV2Request();
            inValue.RegisterEmailOOBEV2 = RegisterEmailOOBEV21;
            ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBEV2Response1 retVal = ((ACCSupportMonitor.WS_UAT_GREGV2.WebServiceCustomerRegistrationType)(this)).RegisterEmailOOBEV2(inValue);
            return retVal.RegisterEmailOOBEV2Response;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBEV2Response1> ACCSupportMonitor.WS_UAT_GREGV2.WebServiceCustomerRegistrationType.RegisterEmailOOBEV2Async(ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBEV2Request request) {
            return base.Channel.RegisterEmailOOBEV2Async(request);
        }
        
        public System.Threading.Tasks.Task<ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBEV2Response1> RegisterEmailOOBEV2Async(ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBEV2 RegisterEmailOOBEV2) {
            ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBEV2Request inValue = new ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBEV2Request();
            inValue.RegisterEmailOOBEV2 = RegisterEmailOOBEV2;
            return ((ACCSupportMonitor.WS_UAT_GREGV2.WebServiceCustomerRegistrationType)(this)).RegisterEmailOOBEV2Async(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ACCSupportMonitor.WS_UAT_GREGV2.RegisterProductV4Response1 ACCSupportMonitor.WS_UAT_GREGV2.WebServiceCustomerRegistrationType.RegisterProductV4(ACCSupportMonitor.WS_UAT_GREGV2.RegisterProductV4Request request) {
            return base.Channel.RegisterProductV4(request);
        }
        
        public ACCSupportMonitor.WS_UAT_GREGV2.RegisterProductV4Response RegisterProductV4(ACCSupportMonitor.WS_UAT_GREGV2.RegisterProductV4 RegisterProductV41) {
            ACCSupportMonitor.WS_UAT_GREGV2.RegisterProductV4Request inValue = new ACCSupportMonitor.WS_UAT_GREGV2.RegisterProductV4Request();
            inValue.RegisterProductV4 = RegisterProductV41;
            ACCSupportMonitor.WS_UAT_GREGV2.RegisterProductV4Response1 retVal = ((ACCSupportMonitor.WS_UAT_GREGV2.WebServiceCustomerRegistrationType)(this)).RegisterProductV4(inValue);
            return retVal.RegisterProductV4Response;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ACCSupportMonitor.WS_UAT_GREGV2.RegisterProductV4Response1> ACCSupportMonitor.WS_UAT_GREGV2.WebServiceCustomerRegistrationType.RegisterProductV4Async(ACCSupportMonitor.WS_UAT_GREGV2.RegisterProductV4Request request) {
            return base.Channel.RegisterProductV4Async(request);
        }
        
        public System.Threading.Tasks.Task<ACCSupportMonitor.WS_UAT_GREGV2.RegisterProductV4Response1> RegisterProductV4Async(ACCSupportMonitor.WS_UAT_GREGV2.RegisterProductV4 RegisterProductV4) {
            ACCSupportMonitor.WS_UAT_GREGV2.RegisterProductV4Request inValue = new ACCSupportMonitor.WS_UAT_GREGV2.RegisterProductV4Request();
            inValue.RegisterProductV4 = RegisterProductV4;
            return ((ACCSupportMonitor.WS_UAT_GREGV2.WebServiceCustomerRegistrationType)(this)).RegisterProductV4Async(inValue);
        }
    }
}

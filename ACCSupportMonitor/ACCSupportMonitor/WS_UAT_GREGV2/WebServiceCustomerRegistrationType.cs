// The registration web service's contract, in the form svcutil generates it beside the client
// (WebServiceCustomerRegistrationTypeClient.Designer.cs). Its XML namespace is the one BrandEnum.cs
// gives: the build copies it into RegistrationNamespace.Value.
namespace ACCSupportMonitor.WS_UAT_GREGV2 {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace=RegistrationNamespace.Value, ConfigurationName="ACCSupportMonitor.WS_UAT_GREGV2.WebServiceCustomerRegistrationType")]
    public interface WebServiceCustomerRegistrationType {
        
        [System.ServiceModel.OperationContractAttribute(Action=RegistrationNamespace.Value + "/RegisterEmailOOBE", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBEResponse1 RegisterEmailOOBE(ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBERequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action=RegistrationNamespace.Value + "/RegisterEmailOOBE", ReplyAction="*")]
        System.Threading.Tasks.Task<ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBEResponse1> RegisterEmailOOBEAsync(ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBERequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action=RegistrationNamespace.Value + "/RegisterEmailOOBEV2", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBEV2Response1 RegisterEmailOOBEV2(ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBEV2Request request);
        
        [System.ServiceModel.OperationContractAttribute(Action=RegistrationNamespace.Value + "/RegisterEmailOOBEV2", ReplyAction="*")]
        System.Threading.Tasks.Task<ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBEV2Response1> RegisterEmailOOBEV2Async(ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBEV2Request request);
        
        [System.ServiceModel.OperationContractAttribute(Action=RegistrationNamespace.Value + "/RegisterProductV4", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        ACCSupportMonitor.WS_UAT_GREGV2.RegisterProductV4Response1 RegisterProductV4(ACCSupportMonitor.WS_UAT_GREGV2.RegisterProductV4Request request);
        
        [System.ServiceModel.OperationContractAttribute(Action=RegistrationNamespace.Value + "/RegisterProductV4", ReplyAction="*")]
        System.Threading.Tasks.Task<ACCSupportMonitor.WS_UAT_GREGV2.RegisterProductV4Response1> RegisterProductV4Async(ACCSupportMonitor.WS_UAT_GREGV2.RegisterProductV4Request request);
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace=RegistrationNamespace.Value)]
    public partial class RegistrationOOBE {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", Order=0)]
        public byte[] UserData { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", Order=1)]
        public byte[] CheckBox { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", Order=2)]
        public byte[] SessioKey { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public BrandEnum Brand { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public string CountryCode { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public string LanguageCode { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public string FirstBootDate { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=7)]
        public string Client { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=8)]
        public string ProductId { get; set; }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace=RegistrationNamespace.Value)]
    public partial class RegistrationResult {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public bool Valid { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public int Code { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public string Url { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public string Description { get; set; }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace=RegistrationNamespace.Value)]
    public partial class RegisterEmailOOBE {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public RegistrationOOBE registration { get; set; }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace=RegistrationNamespace.Value)]
    public partial class RegisterEmailOOBEResponse {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public RegistrationResult RegisterEmailOOBEResult { get; set; }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace=RegistrationNamespace.Value)]
    public partial class RegisterEmailOOBEV2 {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public RegistrationOOBE registration { get; set; }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace=RegistrationNamespace.Value)]
    public partial class RegisterEmailOOBEV2Response {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public RegistrationResult RegisterEmailOOBEResult { get; set; }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace=RegistrationNamespace.Value)]
    public partial class RegisterProductV4 {
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace=RegistrationNamespace.Value)]
    public partial class RegisterProductV4Response {
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class RegisterEmailOOBERequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace=RegistrationNamespace.Value, Order=0)]
        public ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBE RegisterEmailOOBE;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class RegisterEmailOOBEResponse1 {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace=RegistrationNamespace.Value, Order=0)]
        public ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBEResponse RegisterEmailOOBEResponse;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class RegisterEmailOOBEV2Request {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace=RegistrationNamespace.Value, Order=0)]
        public ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBEV2 RegisterEmailOOBEV2;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class RegisterEmailOOBEV2Response1 {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace=RegistrationNamespace.Value, Order=0)]
        public ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBEV2Response RegisterEmailOOBEV2Response;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class RegisterProductV4Request {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace=RegistrationNamespace.Value, Order=0)]
        public ACCSupportMonitor.WS_UAT_GREGV2.RegisterProductV4 RegisterProductV4;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class RegisterProductV4Response1 {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace=RegistrationNamespace.Value, Order=0)]
        public ACCSupportMonitor.WS_UAT_GREGV2.RegisterProductV4Response RegisterProductV4Response;
    }
}

namespace ACCSupportMonitor.WS_UAT_GREGV2 {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:acergroup.registration")]
    public enum BrandEnum {
        
        /// <remarks/>
        Pb,
        
        /// <remarks/>
        Alririo,
        
        /// <remarks/>
        Gateway,
        
        /// <remarks/>
        Quadelios,
    }
}

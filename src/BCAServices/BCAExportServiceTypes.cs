using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.ServiceModel;
using System.Xml;
using System.Xml.Serialization;

// The svcutil-generated types that BCAExportServiceGenerated.cs and BCAServices.cs refer to, with
// only the members that the code uses, and the service contract with its two operations.
namespace BCAServices {
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5"), 
     XmlType(Namespace="http://bca-xml.x.state.mn.us/header/1.4/")]
    public enum RequestCategory {
        Query,
        Submission,
    }
    
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5"), 
     XmlType(Namespace="http://bca-xml.x.state.mn.us/header/1.4/")]
    public enum EventQualifier {
        Original,
        Resubmission,
    }
    
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5"), 
     DebuggerStepThrough(), 
     XmlType(Namespace="http://bca-xml.x.state.mn.us/header/1.4/")]
    public class WSAType {
        
        private AttributedURIType messageIDField;
        
        private WSATypeRoutingInfo[] routingInfoField;
        
        [XmlElement(Namespace="http://www.w3.org/2005/08/addressing", Order=0)]
        public AttributedURIType MessageID {
            get {
                return this.messageIDField;
            }
            set {
                this.messageIDField = value;
            }
        }
        
        [XmlElement("RoutingInfo", Order=1)]
        public WSATypeRoutingInfo[] RoutingInfo {
            get {
                return this.routingInfoField;
            }
            set {
                this.routingInfoField = value;
            }
        }
    }
    
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5"), 
     DebuggerStepThrough(), 
     XmlType(AnonymousType=true, Namespace="http://bca-xml.x.state.mn.us/header/1.4/")]
    public class WSATypeRoutingInfo {
        
        private AttributedURIType toField;
        
        private AttributedURIType actionField;
        
        [XmlElement(Namespace="http://www.w3.org/2005/08/addressing", Order=0)]
        public AttributedURIType To {
            get {
                return this.toField;
            }
            set {
                this.toField = value;
            }
        }
        
        [XmlElement(Namespace="http://www.w3.org/2005/08/addressing", Order=1)]
        public AttributedURIType Action {
            get {
                return this.actionField;
            }
            set {
                this.actionField = value;
            }
        }
    }
    
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5"), 
     DebuggerStepThrough(), 
     XmlType(Namespace="http://www.w3.org/2005/08/addressing")]
    public class AttributedURIType {
        
        private string valueField;
        
        [XmlText(DataType="anyURI")]
        public string Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }
    
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5"), 
     DebuggerStepThrough(), 
     XmlType(Namespace="http://www.w3.org/2005/08/addressing")]
    public class MetadataType {
        
        private XmlElement[] anyField;
        
        [XmlAnyElement(Order=0)]
        public XmlElement[] Any {
            get {
                return this.anyField;
            }
            set {
                this.anyField = value;
            }
        }
    }
    
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5"), 
     XmlType(Namespace="http://bca-xml.x.state.mn.us/ResponseAttributes")]
    public enum ResponseStatusCodeType {
        [XmlEnum("200")]
        Item200,
        [XmlEnum("400")]
        Item400,
        [XmlEnum("401")]
        Item401,
        [XmlEnum("500")]
        Item500,
    }
    
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5"), 
     XmlType(Namespace="http://bca-xml.x.state.mn.us/ResponseAttributes")]
    public enum StatusDescriptionCodeType {
        Success,
        ValidationError,
        AuthenticationFailed,
        SystemError,
    }
    
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5"), 
     XmlType(AnonymousType=true, Namespace="http://bca-xml.x.state.mn.us/ResponseAttributes")]
    public enum MessageTypeMessageLevel {
        INFO,
        WARNING,
        ERROR,
    }
    
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5"), 
     XmlType(AnonymousType=true, Namespace="http://bca.xml.state.mn.us/SubmitCitationResponse/1.0")]
    public enum SubmitCitationResponseTypeStatusCode {
        [XmlEnum("2")]
        Item2,
        [XmlEnum("4")]
        Item4,
        [XmlEnum("5")]
        Item5,
    }
    
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5"), 
     DebuggerStepThrough(), 
     XmlType(Namespace="http://bca.xml.state.mn.us/MNJISEnterprise/1.0")]
    public class MNCISCodeAttributeType {
        
        private string valueField;
        
        [XmlText()]
        public string Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }
    
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5"), 
     XmlType(Namespace="http://bca.xml.state.mn.us/Citation/1.0", IncludeInSchema=false)]
    public enum ItemChoiceType1 {
        MeterNumber,
        SpaceNumber,
    }
    
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5"), 
     XmlType(Namespace="http://bca.xml.state.mn.us/Citation/1.0", IncludeInSchema=false)]
    public enum ItemChoiceType2 {
        VehicleNoPlateIndicator,
        VehiclePlate,
        VehicleTemporaryPermitIndicator,
    }
    
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5"), 
     DebuggerStepThrough(), 
     XmlType(AnonymousType=true, Namespace="http://bca.xml.state.mn.us/Citation/1.0")]
    public class IssuingAuthority : MNCISCodeAttributeType {
    }
    
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5"), 
     DebuggerStepThrough(), 
     XmlType(AnonymousType=true, Namespace="http://bca.xml.state.mn.us/Citation/1.0")]
    public class Statute {
        
        private string referenceIDField;
        
        private string statuteNumberField;
        
        [XmlElement(Order=0)]
        public string ReferenceID {
            get {
                return this.referenceIDField;
            }
            set {
                this.referenceIDField = value;
            }
        }
        
        [XmlElement(Order=1)]
        public string StatuteNumber {
            get {
                return this.statuteNumberField;
            }
            set {
                this.statuteNumberField = value;
            }
        }
    }
    
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5"), 
     DebuggerStepThrough(), 
     XmlType(Namespace="http://bca.xml.state.mn.us/SubmitCitationRequest/1.0")]
    public class SubmitCitationRequestType {
        
        private int citationIDField;
        
        private bool citationIDFieldSpecified;
        
        private XmlElement anyField;
        
        [XmlElement(Namespace="http://bca.xml.state.mn.us/Citation/1.0", Order=0)]
        public int CitationID {
            get {
                return this.citationIDField;
            }
            set {
                this.citationIDField = value;
            }
        }
        
        [XmlIgnore()]
        public bool CitationIDSpecified {
            get {
                return this.citationIDFieldSpecified;
            }
            set {
                this.citationIDFieldSpecified = value;
            }
        }
        
        [XmlAnyElement(Order=1)]
        public XmlElement Any {
            get {
                return this.anyField;
            }
            set {
                this.anyField = value;
            }
        }
    }
    
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5"), 
     DebuggerStepThrough(), 
     XmlType(Namespace="http://bca.xml.state.mn.us/GetCitationStatusRequest/1.0")]
    public class GetCitationStatusRequestType {
        
        private int[] citationIDField;
        
        [XmlElement("CitationID", Namespace="http://bca.xml.state.mn.us/Citation/1.0", Order=0)]
        public int[] CitationID {
            get {
                return this.citationIDField;
            }
            set {
                this.citationIDField = value;
            }
        }
    }
    
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5"), 
     DebuggerStepThrough(), 
     MessageContract(IsWrapped=false)]
    public class SubmitCitationRequest {
        
        [MessageHeader(Namespace="http://bca-xml.x.state.mn.us/header/1.4/")]
        public Header Header;
        
        [MessageBodyMember(Namespace="http://bca.xml.state.mn.us/SubmitCitationRequest/1.0", Order=0)]
        public SubmitCitationRequestType SubmitCitation;
    }
    
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5"), 
     DebuggerStepThrough(), 
     MessageContract(IsWrapped=false)]
    public class SubmitCitationResponse {
        
        [MessageBodyMember(Name="SubmitCitationResponse", Namespace="http://bca.xml.state.mn.us/SubmitCitationResponse/1.0", Order=0)]
        public SubmitCitationResponseType SubmitCitationResponseType;
    }
    
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5"), 
     DebuggerStepThrough(), 
     MessageContract(IsWrapped=false)]
    public class GetCitationStatusRequest {
        
        [MessageHeader(Namespace="http://bca-xml.x.state.mn.us/header/1.4/")]
        public Header Header;
        
        [MessageBodyMember(Namespace="http://bca.xml.state.mn.us/GetCitationStatusRequest/1.0", Order=0)]
        public GetCitationStatusRequestType GetCitationStatus;
    }
    
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5"), 
     DebuggerStepThrough(), 
     MessageContract(IsWrapped=false)]
    public class GetCitationStatusResponse {
        
        [MessageBodyMember(Name="GetCitationStatusResponse", Namespace="http://bca.xml.state.mn.us/GetCitationStatusResponse/1.0", Order=0)]
        public GetCitationStatusResponseType GetCitationStatusResponseType;
    }
    
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5"), 
     ServiceContract(Namespace="http://bca.xml.state.mn.us/eCharging/1.0", ConfigurationName="BCAServices.BCAExportService")]
    public interface BCAExportService {
        
        [OperationContract(Action="http://bca.xml.state.mn.us/eCharging/1.0/SubmitCitation", ReplyAction="*"), 
         XmlSerializerFormat(SupportFaults=true)]
        System.Threading.Tasks.Task<SubmitCitationResponse> SubmitCitationAsync(SubmitCitationRequest request);
        
        [OperationContract(Action="http://bca.xml.state.mn.us/eCharging/1.0/GetCitationStatus", ReplyAction="*"), 
         XmlSerializerFormat(SupportFaults=true)]
        System.Threading.Tasks.Task<GetCitationStatusResponse> GetCitationStatusAsync(GetCitationStatusRequest request);
    }
    
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5"), 
     DebuggerStepThrough()]
    public class BCAExportServiceClient : ClientBase<BCAExportService>, BCAExportService {
        
        public BCAExportServiceClient(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public System.Threading.Tasks.Task<SubmitCitationResponse> SubmitCitationAsync(SubmitCitationRequest request) {
            return base.Channel.SubmitCitationAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetCitationStatusResponse> GetCitationStatusAsync(GetCitationStatusRequest request) {
            return base.Channel.GetCitationStatusAsync(request);
        }
    }
}

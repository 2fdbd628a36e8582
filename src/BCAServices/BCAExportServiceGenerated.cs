using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.ServiceModel;
using System.Xml;
using System.Xml.Serialization;

namespace BCAServices {
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [DebuggerStepThrough()]
    [XmlType(AnonymousType=true, Namespace="http://bca-xml.x.state.mn.us/header/1.4/")]
    public class Header : BCAHeaderType {
        
        private string schemaVersionField;
        
        public Header() {
            this.schemaVersionField = "1.4.1";
        }
        
        [XmlAttribute(Form=System.Xml.Schema.XmlSchemaForm.Qualified)]
        public string schemaVersion {
            get {
                return this.schemaVersionField;
            }
            set {
                this.schemaVersionField = value;
            }
        }
    }
    
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5"), 
     DebuggerStepThrough(), 
     XmlType(Namespace="http://bca-xml.x.state.mn.us/header/1.4/")]
    public class BCAHeaderType {
        
        private RequestCategory requestCategoryField;
        
        private string eventNameField;
        
        private EventQualifier eventQualifierField;
        
        private bool eventQualifierFieldSpecified;
        
        private string submittingEntityORIField;
        
        private string submittingEntityDeviceIDField;
        
        private string submittedMessageIDField;
        
        private string submittingSystemIDField;
        
        private string submittingSystemPasswordField;
        
        private RequestDetailType requestDetailsField;
        
        private WSAType wSAField;
        
        private object headerExtensionField;

        [XmlNamespaceDeclarations]
        public XmlSerializerNamespaces xmlns = new XmlSerializerNamespaces(new System.Xml.XmlQualifiedName[] {
                    new System.Xml.XmlQualifiedName("h", "http://bca-xml.x.state.mn.us/header/1.4/"),
                    new System.Xml.XmlQualifiedName("wsa", "http://www.w3.org/2005/08/addressing")});

        [XmlElement(Order=0)]
        public RequestCategory RequestCategory {
            get {
                return this.requestCategoryField;
            }
            set {
                this.requestCategoryField = value;
            }
        }
        
        [XmlElement(Order=1)]
        public string EventName {
            get {
                return this.eventNameField;
            }
            set {
                this.eventNameField = value;
            }
        }
        
        [XmlElement(Order=2)]
        public EventQualifier EventQualifier {
            get {
                return this.eventQualifierField;
            }
            set {
                this.eventQualifierField = value;
            }
        }
        
        [XmlIgnore()]
        public bool EventQualifierSpecified {
            get {
                return this.eventQualifierFieldSpecified;
            }
            set {
                this.eventQualifierFieldSpecified = value;
            }
        }
        
        [XmlElement(Order=3)]
        public string SubmittingEntityORI {
            get {
                return this.submittingEntityORIField;
            }
            set {
                this.submittingEntityORIField = value;
            }
        }
        
        [XmlElement(Order=4)]
        public string SubmittingEntityDeviceID {
            get {
                return this.submittingEntityDeviceIDField;
            }
            set {
                this.submittingEntityDeviceIDField = value;
            }
        }
        
        [XmlElement(Order=5)]
        public string SubmittedMessageID {
            get {
                return this.submittedMessageIDField;
            }
            set {
                this.submittedMessageIDField = value;
            }
        }
        
        [XmlElement(Order=6)]
        public string SubmittingSystemID {
            get {
                return this.submittingSystemIDField;
            }
            set {
                this.submittingSystemIDField = value;
            }
        }
        
        [XmlElement(Order=7)]
        public string SubmittingSystemPassword {
            get {
                return this.submittingSystemPasswordField;
            }
            set {
                this.submittingSystemPasswordField = value;
            }
        }
        
        [XmlElement(Order=8)]
        public RequestDetailType RequestDetails {
            get {
                return this.requestDetailsField;
            }
            set {
                this.requestDetailsField = value;
            }
        }
        
        [XmlElement(Order=9)]
        public WSAType WSA {
            get {
                return this.wSAField;
            }
            set {
                this.wSAField = value;
            }
        }
        
        [XmlElement(Order=10)]
        public object HeaderExtension {
            get {
                return this.headerExtensionField;
            }
            set {
                this.headerExtensionField = value;
            }
        }
    }
    
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5"), 
     DebuggerStepThrough(), 
     XmlType(Namespace="http://bca-xml.x.state.mn.us/header/1.4/")]
    public class RequestDetailType {
        
        private System.DateTime requestCreatedDateTimeField;
        
        private string requestEntityNameField;
        
        private string requestEntityORIField;
        
        private string requestEntityDeviceIDField;
        
        private string requestEntityApplicationField;
        
        private string requestEntityApplicationVersionField;
        
        private string requestUserIDField;
        
        private string requestUserPasswordField;
        
        private string[] requestUserRoleField;
        
        private string globallyUniqueIdentifierField;
        
        [XmlElement(Order=0)]
        public System.DateTime RequestCreatedDateTime {
            get {
                return this.requestCreatedDateTimeField;
            }
            set {
                this.requestCreatedDateTimeField = value;
            }
        }
        
        [XmlElement(Order=1)]
        public string RequestEntityName {
            get {
                return this.requestEntityNameField;
            }
            set {
                this.requestEntityNameField = value;
            }
        }
        
        [XmlElement(Order=2)]
        public string RequestEntityORI {
            get {
                return this.requestEntityORIField;
            }
            set {
                this.requestEntityORIField = value;
            }
        }
        
        [XmlElement(Order=3)]
        public string RequestEntityDeviceID {
            get {
                return this.requestEntityDeviceIDField;
            }
            set {
                this.requestEntityDeviceIDField = value;
            }
        }
        
        [XmlElement(Order=4)]
        public string RequestEntityApplication {
            get {
                return this.requestEntityApplicationField;
            }
            set {
                this.requestEntityApplicationField = value;
            }
        }
        
        [XmlElement(Order=5)]
        public string RequestEntityApplicationVersion {
            get {
                return this.requestEntityApplicationVersionField;
            }
            set {
                this.requestEntityApplicationVersionField = value;
            }
        }
        
        [XmlElement(Order=6)]
        public string RequestUserID {
            get {
                return this.requestUserIDField;
            }
            set {
                this.requestUserIDField = value;
            }
        }
        
        [XmlElement(Order=7)]
        public string RequestUserPassword {
            get {
                return this.requestUserPasswordField;
            }
            set {
                this.requestUserPasswordField = value;
            }
        }
        
        [XmlElement("RequestUserRole", Order=8)]
        public string[] RequestUserRole {
            get {
                return this.requestUserRoleField;
            }
            set {
                this.requestUserRoleField = value;
            }
        }
        
        [XmlElement(Order=9)]
        public string GloballyUniqueIdentifier {
            get {
                return this.globallyUniqueIdentifierField;
            }
            set {
                this.globallyUniqueIdentifierField = value;
            }
        }
    }

    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5"), 
     DebuggerStepThrough(), 
     XmlType(Namespace="http://bca-xml.x.state.mn.us/ResponseAttributes"), 
     XmlInclude(typeof(GetCitationStatusResponseType)), 
     XmlInclude(typeof(SubmitCitationResponseType))]
    public class ResponseBaseType {
        private MessageType[] serviceMessageField;

        private ResponseStatusCodeType statusCodeField;

        private StatusDescriptionCodeType statusDescriptionTextField;

        private bool statusDescriptionTextFieldSpecified;

        [XmlArray(Order=0)]
        [XmlArrayItem("Message", IsNullable=false)]
        public MessageType[] ServiceMessage {
            get {
                return this.serviceMessageField;
            }
            set {
                this.serviceMessageField = value;
            }
        }
        
        [XmlAttribute(Form=System.Xml.Schema.XmlSchemaForm.Qualified)]
        public ResponseStatusCodeType StatusCode {
            get {
                return this.statusCodeField;
            }
            set {
                this.statusCodeField = value;
            }
        }
        
        [XmlAttribute(Form=System.Xml.Schema.XmlSchemaForm.Qualified)]
        public StatusDescriptionCodeType StatusDescriptionText {
            get {
                return this.statusDescriptionTextField;
            }
            set {
                this.statusDescriptionTextField = value;
            }
        }
        
        [XmlIgnore()]
        public bool StatusDescriptionTextSpecified {
            get {
                return this.statusDescriptionTextFieldSpecified;
            }
            set {
                this.statusDescriptionTextFieldSpecified = value;
            }
        }
    }
    
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5"), 
     DebuggerStepThrough(), 
     XmlType(Namespace="http://bca-xml.x.state.mn.us/ResponseAttributes")]
    public class MessageType {
        
        private Field fieldField;
        
        private string textField;
        
        private string codeField;
        
        private MessageTypeMessageLevel messageLevelField;
        
        [XmlElement(Order=0)]
        public Field Field {
            get {
                return this.fieldField;
            }
            set {
                this.fieldField = value;
            }
        }
        
        [XmlElement(Order=1)]
        public string Text {
            get {
                return this.textField;
            }
            set {
                this.textField = value;
            }
        }
        
        [XmlElement(Order=2)]
        public string Code {
            get {
                return this.codeField;
            }
            set {
                this.codeField = value;
            }
        }
        
        [XmlAttribute(Form=System.Xml.Schema.XmlSchemaForm.Qualified)]
        public MessageTypeMessageLevel MessageLevel {
            get {
                return this.messageLevelField;
            }
            set {
                this.messageLevelField = value;
            }
        }
    }
    
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5"), 
     DebuggerStepThrough(), 
     XmlType(AnonymousType=true, Namespace="http://bca-xml.x.state.mn.us/ResponseAttributes")]
    public class Field {
        
        private string indexField;
        
        private string valueField;
        
        [XmlAttribute(Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="integer")]
        public string index {
            get {
                return this.indexField;
            }
            set {
                this.indexField = value;
            }
        }
        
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
     DebuggerStepThrough(), 
     XmlType(Namespace="http://bca.xml.state.mn.us/GetCitationStatusResponse/1.0")]
    public class GetCitationStatusResponseType : ResponseBaseType {
        
        private StatusType[] citationStatusesField;
        
        [XmlArray(Order=0)]
        [XmlArrayItem("Status", IsNullable=false)]
        public StatusType[] CitationStatuses {
            get {
                return this.citationStatusesField;
            }
            set {
                this.citationStatusesField = value;
            }
        }
    }
    
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5"), 
     DebuggerStepThrough(), 
     XmlType(Namespace="http://bca.xml.state.mn.us/GetCitationStatusResponse/1.0")]
    public class StatusType {
        
        private int citationIDField;
        
        private string citationStatusField;
        
        private string courtCaseNumberField;
        
        private string errorMessageField;
        
        [XmlElement(Namespace="http://bca.xml.state.mn.us/Citation/1.0", Order=0)]
        public int CitationID {
            get {
                return this.citationIDField;
            }
            set {
                this.citationIDField = value;
            }
        }
        
        [XmlElement(Namespace="http://bca.xml.state.mn.us/Citation/1.0", Order=1)]
        public string CitationStatus {
            get {
                return this.citationStatusField;
            }
            set {
                this.citationStatusField = value;
            }
        }
        
        [XmlElement(Namespace="http://bca.xml.state.mn.us/MNJISEnterprise/1.0", Order=2)]
        public string CourtCaseNumber {
            get {
                return this.courtCaseNumberField;
            }
            set {
                this.courtCaseNumberField = value;
            }
        }
        
        [XmlElement(Namespace="http://bca.xml.state.mn.us/Citation/1.0", Order=3)]
        public string ErrorMessage {
            get {
                return this.errorMessageField;
            }
            set {
                this.errorMessageField = value;
            }
        }
    }
    
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5"), 
     DebuggerStepThrough(), 
     XmlType(Namespace="http://bca.xml.state.mn.us/SubmitCitationResponse/1.0")]
    public class SubmitCitationResponseType : ResponseBaseType {
        
        private int citationIDField;
        
        private bool citationIDFieldSpecified;
        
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
    }

    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5"), 
     DebuggerStepThrough(), 
     XmlType(Namespace="http://bca.xml.state.mn.us/MNJISEnterprise/1.0")]
    public class DrugCausingImpairmentType {
        
        private string drugCategoryTypeCodeField;
        
        [XmlElement(Order=0)]
        public string DrugCategoryTypeCode {
            get {
                return this.drugCategoryTypeCodeField;
            }
            set {
                this.drugCategoryTypeCodeField = value;
            }
        }
    }

    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5"), 
     DebuggerStepThrough(), 
     XmlType(Namespace="http://bca.xml.state.mn.us/MNJISEnterprise/1.0")]
    public class PBTResultsType {
        
        private string resultField;
        
        [XmlElement(Order=0)]
        public string Result {
            get {
                return this.resultField;
            }
            set {
                this.resultField = value;
            }
        }
    }

    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5"), 
     DebuggerStepThrough(), 
     XmlType(Namespace="http://bca.xml.state.mn.us/MNJISEnterprise/1.0")]
    public class ValidResultsType {
        
        private string resultField;
        
        [XmlElement(Order=0)]
        public string Result {
            get {
                return this.resultField;
            }
            set {
                this.resultField = value;
            }
        }
    }

    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5"), 
     DebuggerStepThrough(), 
     XmlType(Namespace="http://bca.xml.state.mn.us/MNJISEnterprise/1.0")]
    public class KitSampleInformationType {
        
        private bool intactAndSealedIndicatorField;
        
        private bool intactAndSealedIndicatorFieldSpecified;
        
        private bool powderPresentIndicatorField;
        
        private bool powderPresentIndicatorFieldSpecified;
        
        private string sampleTakenByField;
        
        private System.DateTime sampleDateField;

        private bool sampleDateFieldSpecified;

        private System.DateTime sampleTimeField;

        private bool sampleTimeFieldSpecified;
        
        private bool breathTestIndicatorField;
        
        private bool breathTestIndicatorFieldSpecified;
        
        private string analysisRequestedCodeField;
        
        private string analysisRequestedDescriptionField;
        
        private bool drugEvaluationIndicatorField;
        
        private bool drugEvaluationIndicatorFieldSpecified;
        
        [XmlElement(Order=0)]
        public bool IntactAndSealedIndicator {
            get {
                return this.intactAndSealedIndicatorField;
            }
            set {
                this.intactAndSealedIndicatorField = value;
            }
        }
        
        [XmlIgnore()]
        public bool IntactAndSealedIndicatorSpecified {
            get {
                return this.intactAndSealedIndicatorFieldSpecified;
            }
            set {
                this.intactAndSealedIndicatorFieldSpecified = value;
            }
        }
        
        [XmlElement(Order=1)]
        public bool PowderPresentIndicator {
            get {
                return this.powderPresentIndicatorField;
            }
            set {
                this.powderPresentIndicatorField = value;
            }
        }
        
        [XmlIgnore()]
        public bool PowderPresentIndicatorSpecified {
            get {
                return this.powderPresentIndicatorFieldSpecified;
            }
            set {
                this.powderPresentIndicatorFieldSpecified = value;
            }
        }
        
        [XmlElement(Order=2)]
        public string SampleTakenBy {
            get {
                return this.sampleTakenByField;
            }
            set {
                this.sampleTakenByField = value;
            }
        }
        
        [XmlElement(DataType="date", Order=3)]
        public System.DateTime SampleDate {
            get {
                return this.sampleDateField;
            }
            set {
                this.sampleDateField = value;
            }
        }
        
        [XmlIgnore()]
        public bool SampleDateSpecified {
            get {
                return this.sampleDateFieldSpecified;
            }
            set {
                this.sampleDateFieldSpecified = value;
            }
        }
        
        [XmlElement(DataType="time", Order=4)]
        public System.DateTime SampleTime {
            get {
                return this.sampleTimeField;
            }
            set {
                this.sampleTimeField = value;
            }
        }
        
        [XmlIgnore()]
        public bool SampleTimeSpecified {
            get {
                return this.sampleTimeFieldSpecified;
            }
            set {
                this.sampleTimeFieldSpecified = value;
            }
        }
        
        [XmlElement(Order=5)]
        public bool BreathTestIndicator {
            get {
                return this.breathTestIndicatorField;
            }
            set {
                this.breathTestIndicatorField = value;
            }
        }
        
        [XmlIgnore()]
        public bool BreathTestIndicatorSpecified {
            get {
                return this.breathTestIndicatorFieldSpecified;
            }
            set {
                this.breathTestIndicatorFieldSpecified = value;
            }
        }
        
        [XmlElement(Order=6)]
        public string AnalysisRequestedCode {
            get {
                return this.analysisRequestedCodeField;
            }
            set {
                this.analysisRequestedCodeField = value;
            }
        }
        
        [XmlElement(Order=7)]
        public string AnalysisRequestedDescription {
            get {
                return this.analysisRequestedDescriptionField;
            }
            set {
                this.analysisRequestedDescriptionField = value;
            }
        }
        
        [XmlElement(Order=8)]
        public bool DrugEvaluationIndicator {
            get {
                return this.drugEvaluationIndicatorField;
            }
            set {
                this.drugEvaluationIndicatorField = value;
            }
        }
        
        [XmlIgnore()]
        public bool DrugEvaluationIndicatorSpecified {
            get {
                return this.drugEvaluationIndicatorFieldSpecified;
            }
            set {
                this.drugEvaluationIndicatorFieldSpecified = value;
            }
        }
    }

    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5"), 
     DebuggerStepThrough(), 
     XmlType(Namespace="http://bca.xml.state.mn.us/MNJISEnterprise/1.0")]
    public class AgencyOffenseInformationType {
        
        private string offenseCodeField;
        
        private System.DateTime incidentDateField;

        private bool incidentDateFieldSpecified;

        private System.DateTime incidentTimeField;

        private bool incidentTimeFieldSpecified;
        
        [XmlElement(Order=0)]
        public string OffenseCode {
            get {
                return this.offenseCodeField;
            }
            set {
                this.offenseCodeField = value;
            }
        }
        
        [XmlElement(DataType="date", Order=1)]
        public System.DateTime IncidentDate {
            get {
                return this.incidentDateField;
            }
            set {
                this.incidentDateField = value;
            }
        }
        
        [XmlIgnore()]
        public bool IncidentDateSpecified {
            get {
                return this.incidentDateFieldSpecified;
            }
            set {
                this.incidentDateFieldSpecified = value;
            }
        }
        
        [XmlElement(DataType="time", Order=2)]
        public System.DateTime IncidentTime {
            get {
                return this.incidentTimeField;
            }
            set {
                this.incidentTimeField = value;
            }
        }
        
        [XmlIgnore()]
        public bool IncidentTimeSpecified {
            get {
                return this.incidentTimeFieldSpecified;
            }
            set {
                this.incidentTimeFieldSpecified = value;
            }
        }
    }

    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5"), 
     DebuggerStepThrough(), 
     XmlType(Namespace="http://bca.xml.state.mn.us/MNJISEnterprise/1.0")]
    public class IntegerRangeType {
        
        private string rangeMinimumIntegerValueField;
        
        private string rangeMaximumIntegerValueField;
        
        [XmlElement(DataType="integer", Order=0)]
        public string RangeMinimumIntegerValue {
            get {
                return this.rangeMinimumIntegerValueField;
            }
            set {
                this.rangeMinimumIntegerValueField = value;
            }
        }
        
        [XmlElement(DataType="integer", Order=1)]
        public string RangeMaximumIntegerValue {
            get {
                return this.rangeMaximumIntegerValueField;
            }
            set {
                this.rangeMaximumIntegerValueField = value;
            }
        }
    }

    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5"), 
     DebuggerStepThrough(), 
     XmlType(Namespace="http://bca.xml.state.mn.us/MNJISEnterprise/1.0")]
    public class DateRangeType {
        
        private System.DateTime startDateField;

        private bool startDateFieldSpecified;

        private System.DateTime endDateField;

        private bool endDateFieldSpecified;

        [XmlElement(DataType="date", Order=0)]
        public System.DateTime StartDate {
            get {
                return this.startDateField;
            }
            set {
                this.startDateField = value;
            }
        }
        
        [XmlIgnore()]
        public bool StartDateSpecified {
            get {
                return this.startDateFieldSpecified;
            }
            set {
                this.startDateFieldSpecified = value;
            }
        }
        
        [XmlElement(DataType="date", Order=1)]
        public System.DateTime EndDate {
            get {
                return this.endDateField;
            }
            set {
                this.endDateField = value;
            }
        }
        
        [XmlIgnore()]
        public bool EndDateSpecified {
            get {
                return this.endDateFieldSpecified;
            }
            set {
                this.endDateFieldSpecified = value;
            }
        }
    }
    
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5"), 
     DebuggerStepThrough(), 
     XmlType(Namespace="http://bca.xml.state.mn.us/MNJISEnterprise/1.0")]
    public class CodeAndDescriptionType {
        
        private string codeField;
        
        private string descriptionField;
        
        [XmlElement(Order=0)]
        public string Code {
            get {
                return this.codeField;
            }
            set {
                this.codeField = value;
            }
        }
        
        [XmlElement(Order=1)]
        public string Description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }
    }

    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5"), 
     DebuggerStepThrough(), 
     XmlType(Namespace="http://bca.xml.state.mn.us/MNJISEnterprise/1.0")]
    public class EmailAddressInformationType {
        
        private string[] contactEmailIDField;
        
        private string[] emailAddressTypeCodeField;
        
        private string[] emailAddressIdentificationCodeField;
        
        [XmlElement("ContactEmailID", Order=0)]
        public string[] ContactEmailID {
            get {
                return this.contactEmailIDField;
            }
            set {
                this.contactEmailIDField = value;
            }
        }
        
        [XmlElement("EmailAddressTypeCode", Order=1)]
        public string[] EmailAddressTypeCode {
            get {
                return this.emailAddressTypeCodeField;
            }
            set {
                this.emailAddressTypeCodeField = value;
            }
        }
        
        [XmlElement("EmailAddressIdentificationCode", Order=2)]
        public string[] EmailAddressIdentificationCode {
            get {
                return this.emailAddressIdentificationCodeField;
            }
            set {
                this.emailAddressIdentificationCodeField = value;
            }
        }
    }

    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5"), 
     DebuggerStepThrough(), 
     XmlType(Namespace="http://bca.xml.state.mn.us/MNJISEnterprise/1.0")]
    public class MethodOfContactInformationType {
        
        private string[] methodOfContactField;
        
        private string[] methodOfContactIDField;
        
        [XmlElement("MethodOfContact", Order=0)]
        public string[] MethodOfContact {
            get {
                return this.methodOfContactField;
            }
            set {
                this.methodOfContactField = value;
            }
        }
        
        [XmlElement("MethodOfContactID", Order=1)]
        public string[] MethodOfContactID {
            get {
                return this.methodOfContactIDField;
            }
            set {
                this.methodOfContactIDField = value;
            }
        }
    }
    
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5"), 
     DebuggerStepThrough(), 
     XmlType(Namespace="http://bca.xml.state.mn.us/Citation/1.0")]
    public class GeographicCoordinatesType {
        
        private double latitudeField;
        
        private double longitudeField;
        
        private string geoSystemIDField;
        
        [XmlElement(Namespace="http://bca.xml.state.mn.us/MNJISEnterprise/1.0", Order=0)]
        public double Latitude {
            get {
                return this.latitudeField;
            }
            set {
                this.latitudeField = value;
            }
        }
        
        [XmlElement(Namespace="http://bca.xml.state.mn.us/MNJISEnterprise/1.0", Order=1)]
        public double Longitude {
            get {
                return this.longitudeField;
            }
            set {
                this.longitudeField = value;
            }
        }
        
        [XmlElement(Namespace="http://bca.xml.state.mn.us/MNJISEnterprise/1.0", Order=2)]
        public string GeoSystemID {
            get {
                return this.geoSystemIDField;
            }
            set {
                this.geoSystemIDField = value;
            }
        }
    }

    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5"), 
     DebuggerStepThrough(), 
     XmlType(Namespace="http://www.w3.org/2005/08/addressing")]
    public class ReferenceParametersType {
        
        private System.Xml.XmlElement[] anyField;
        
        [System.Xml.Serialization.XmlAnyElementAttribute(Order=0)]
        public System.Xml.XmlElement[] Any {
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
     XmlType(Namespace="http://www.w3.org/2005/08/addressing")]
    public class EndpointReferenceType {
        
        private AttributedURIType addressField;
        
        private ReferenceParametersType referenceParametersField;
        
        private MetadataType metadataField;
        
        private System.Xml.XmlElement[] anyField;
        
        [XmlElement(Order=0)]
        public AttributedURIType Address {
            get {
                return this.addressField;
            }
            set {
                this.addressField = value;
            }
        }
        
        [XmlElement(Order=1)]
        public ReferenceParametersType ReferenceParameters {
            get {
                return this.referenceParametersField;
            }
            set {
                this.referenceParametersField = value;
            }
        }
        
        [XmlElement(Order=2)]
        public MetadataType Metadata {
            get {
                return this.metadataField;
            }
            set {
                this.metadataField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAnyElementAttribute(Order=3)]
        public System.Xml.XmlElement[] Any {
            get {
                return this.anyField;
            }
            set {
                this.anyField = value;
            }
        }
    }
}

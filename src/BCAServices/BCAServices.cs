namespace BCAServices {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://bca.xml.state.mn.us/Citation/1.0")]
    public class PersonOtherID {
        
        private string personIdentificationCodeField;
        
        private string identificationIDField;
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://bca.xml.state.mn.us/MNJISEnterprise/1.0", Order=0)]
        public string PersonIdentificationCode {
            get {
                return this.personIdentificationCodeField;
            }
            set {
                this.personIdentificationCodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://bca.xml.state.mn.us/MNJISEnterprise/1.0", Order=1)]
        public string IdentificationID {
            get {
                return this.identificationIDField;
            }
            set {
                this.identificationIDField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://bca.xml.state.mn.us/Citation/1.0")]
    public class Booking {
        
        private string sIDField;
        
        private string uCNField;
        
        private string bookingAgencyPersonIDField;
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://bca.xml.state.mn.us/MNJISEnterprise/1.0", Order=0)]
        public string SID {
            get {
                return this.sIDField;
            }
            set {
                this.sIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://bca.xml.state.mn.us/MNJISEnterprise/1.0", Order=1)]
        public string UCN {
            get {
                return this.uCNField;
            }
            set {
                this.uCNField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://bca.xml.state.mn.us/MNJISEnterprise/1.0", Order=2)]
        public string BookingAgencyPersonID {
            get {
                return this.bookingAgencyPersonIDField;
            }
            set {
                this.bookingAgencyPersonIDField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://bca.xml.state.mn.us/Citation/1.0")]
    public class Incident {
        
        private System.DateTime incidentDateField;
        
        private System.DateTime incidentTimeField;
        
        private bool incidentTimeFieldSpecified;
        
        private MNCISCodeAttributeType citeeInvolvementField;
        
        private Location locationField;
        
        private MNCISCodeAttributeType communityOfOffenseField;
        
        private MNCISCodeAttributeType accidentTypeField;
        
        private int animalsOverLimitCountField;
        
        private bool animalsOverLimitCountFieldSpecified;
        
        private double wildlifeRestitutionAmountField;
        
        private bool wildlifeRestitutionAmountFieldSpecified;
        
        private BAC bACField;
        
        private bool endangeringLifePropertyIndicatorField;
        
        private bool endangeringLifePropertyIndicatorFieldSpecified;
        
        private Parking parkingField;
        
        private Speeding speedingField;
        
        private Vehicle vehicleField;
        
        private int vehicleOverweightMeasureField;
        
        private bool vehicleOverweightMeasureFieldSpecified;
        
        private MNCISCodeAttributeType weatherConditionsField;
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://bca.xml.state.mn.us/MNJISEnterprise/1.0", DataType="date", Order=0)]
        public System.DateTime IncidentDate {
            get {
                return this.incidentDateField;
            }
            set {
                this.incidentDateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://bca.xml.state.mn.us/MNJISEnterprise/1.0", DataType="time", Order=1)]
        public System.DateTime IncidentTime {
            get {
                return this.incidentTimeField;
            }
            set {
                this.incidentTimeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IncidentTimeSpecified {
            get {
                return this.incidentTimeFieldSpecified;
            }
            set {
                this.incidentTimeFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public MNCISCodeAttributeType CiteeInvolvement {
            get {
                return this.citeeInvolvementField;
            }
            set {
                this.citeeInvolvementField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public Location Location {
            get {
                return this.locationField;
            }
            set {
                this.locationField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public MNCISCodeAttributeType CommunityOfOffense {
            get {
                return this.communityOfOffenseField;
            }
            set {
                this.communityOfOffenseField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public MNCISCodeAttributeType AccidentType {
            get {
                return this.accidentTypeField;
            }
            set {
                this.accidentTypeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public int AnimalsOverLimitCount {
            get {
                return this.animalsOverLimitCountField;
            }
            set {
                this.animalsOverLimitCountField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AnimalsOverLimitCountSpecified {
            get {
                return this.animalsOverLimitCountFieldSpecified;
            }
            set {
                this.animalsOverLimitCountFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=7)]
        public double WildlifeRestitutionAmount {
            get {
                return this.wildlifeRestitutionAmountField;
            }
            set {
                this.wildlifeRestitutionAmountField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool WildlifeRestitutionAmountSpecified {
            get {
                return this.wildlifeRestitutionAmountFieldSpecified;
            }
            set {
                this.wildlifeRestitutionAmountFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=8)]
        public BAC BAC {
            get {
                return this.bACField;
            }
            set {
                this.bACField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=9)]
        public bool EndangeringLifePropertyIndicator {
            get {
                return this.endangeringLifePropertyIndicatorField;
            }
            set {
                this.endangeringLifePropertyIndicatorField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EndangeringLifePropertyIndicatorSpecified {
            get {
                return this.endangeringLifePropertyIndicatorFieldSpecified;
            }
            set {
                this.endangeringLifePropertyIndicatorFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=10)]
        public Parking Parking {
            get {
                return this.parkingField;
            }
            set {
                this.parkingField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=11)]
        public Speeding Speeding {
            get {
                return this.speedingField;
            }
            set {
                this.speedingField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=12)]
        public Vehicle Vehicle {
            get {
                return this.vehicleField;
            }
            set {
                this.vehicleField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=13)]
        public int VehicleOverweightMeasure {
            get {
                return this.vehicleOverweightMeasureField;
            }
            set {
                this.vehicleOverweightMeasureField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool VehicleOverweightMeasureSpecified {
            get {
                return this.vehicleOverweightMeasureFieldSpecified;
            }
            set {
                this.vehicleOverweightMeasureFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=14)]
        public MNCISCodeAttributeType WeatherConditions {
            get {
                return this.weatherConditionsField;
            }
            set {
                this.weatherConditionsField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://bca.xml.state.mn.us/Citation/1.0")]
    public class Location {
        
        private string itemField;
        
        [System.Xml.Serialization.XmlElementAttribute("LocationDescription", Namespace="http://bca.xml.state.mn.us/MNJISEnterprise/1.0", Order=0)]
        public string Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://bca.xml.state.mn.us/Citation/1.0")]
    public class BAC {
        
        private bool testRefusedIndicatorField;
        
        private string alcoholTestTypeField;
        
        private decimal bloodAlcoholConcentrationField;
        
        private bool bloodAlcoholConcentrationFieldSpecified;
        
        private bool controlledSubstanceFoundIndicatorField;
        
        private bool controlledSubstanceFoundIndicatorFieldSpecified;
        
        private System.DateTime sampleDateField;
        
        private bool sampleDateFieldSpecified;
        
        private System.DateTime sampleTimeField;
        
        private bool sampleTimeFieldSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://bca.xml.state.mn.us/MNJISEnterprise/1.0", Order=0)]
        public bool TestRefusedIndicator {
            get {
                return this.testRefusedIndicatorField;
            }
            set {
                this.testRefusedIndicatorField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string AlcoholTestType {
            get {
                return this.alcoholTestTypeField;
            }
            set {
                this.alcoholTestTypeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://bca.xml.state.mn.us/MNJISEnterprise/1.0", Order=2)]
        public decimal BloodAlcoholConcentration {
            get {
                return this.bloodAlcoholConcentrationField;
            }
            set {
                this.bloodAlcoholConcentrationField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool BloodAlcoholConcentrationSpecified {
            get {
                return this.bloodAlcoholConcentrationFieldSpecified;
            }
            set {
                this.bloodAlcoholConcentrationFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://bca.xml.state.mn.us/MNJISEnterprise/1.0", Order=3)]
        public bool ControlledSubstanceFoundIndicator {
            get {
                return this.controlledSubstanceFoundIndicatorField;
            }
            set {
                this.controlledSubstanceFoundIndicatorField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ControlledSubstanceFoundIndicatorSpecified {
            get {
                return this.controlledSubstanceFoundIndicatorFieldSpecified;
            }
            set {
                this.controlledSubstanceFoundIndicatorFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://bca.xml.state.mn.us/MNJISEnterprise/1.0", DataType="date", Order=4)]
        public System.DateTime SampleDate {
            get {
                return this.sampleDateField;
            }
            set {
                this.sampleDateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SampleDateSpecified {
            get {
                return this.sampleDateFieldSpecified;
            }
            set {
                this.sampleDateFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://bca.xml.state.mn.us/MNJISEnterprise/1.0", DataType="time", Order=5)]
        public System.DateTime SampleTime {
            get {
                return this.sampleTimeField;
            }
            set {
                this.sampleTimeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SampleTimeSpecified {
            get {
                return this.sampleTimeFieldSpecified;
            }
            set {
                this.sampleTimeFieldSpecified = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://bca.xml.state.mn.us/Citation/1.0")]
    public class Parking {
        
        private string itemField;
        
        private ItemChoiceType1 itemElementNameField;
        
        [System.Xml.Serialization.XmlElementAttribute("MeterNumber", typeof(string), Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("SpaceNumber", typeof(string), Order=0)]
        [System.Xml.Serialization.XmlChoiceIdentifierAttribute("ItemElementName")]
        public string Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ItemChoiceType1 ItemElementName {
            get {
                return this.itemElementNameField;
            }
            set {
                this.itemElementNameField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://bca.xml.state.mn.us/Citation/1.0")]
    public class Speeding {
        
        private string speedLimitField;
        
        private string observedSpeedField;
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://bca.xml.state.mn.us/MNJISEnterprise/1.0", DataType="integer", Order=0)]
        public string SpeedLimit {
            get {
                return this.speedLimitField;
            }
            set {
                this.speedLimitField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://bca.xml.state.mn.us/MNJISEnterprise/1.0", DataType="integer", Order=1)]
        public string ObservedSpeed {
            get {
                return this.observedSpeedField;
            }
            set {
                this.observedSpeedField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://bca.xml.state.mn.us/Citation/1.0")]
    public class Vehicle {
        
        private object itemField;
        
        private ItemChoiceType2 itemElementNameField;
        
        private VehicleMake vehicleMakeField;
        
        private string vehicleModelDescriptionField;
        
        private MNCISCodeAttributeType vehicleColorCodeField;
        
        private string vehicleYearField;
        
        private string vehicleStyleCodeField;
        
        private string vehicleStyleDescriptionField;
        
        private string vINField;
        
        private bool commercialVehicleIndicatorField;
        
        private bool hazardousVehicleIndicatorField;
        
        private string vehicleDOTNumberField;
        
        [System.Xml.Serialization.XmlElementAttribute("VehicleNoPlateIndicator", typeof(bool), Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("VehiclePlate", typeof(VehiclePlate), Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("VehicleTemporaryPermitIndicator", typeof(bool), Order=0)]
        [System.Xml.Serialization.XmlChoiceIdentifierAttribute("ItemElementName")]
        public object Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ItemChoiceType2 ItemElementName {
            get {
                return this.itemElementNameField;
            }
            set {
                this.itemElementNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public VehicleMake VehicleMake {
            get {
                return this.vehicleMakeField;
            }
            set {
                this.vehicleMakeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://bca.xml.state.mn.us/MNJISEnterprise/1.0", Order=3)]
        public string VehicleModelDescription {
            get {
                return this.vehicleModelDescriptionField;
            }
            set {
                this.vehicleModelDescriptionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public MNCISCodeAttributeType VehicleColorCode {
            get {
                return this.vehicleColorCodeField;
            }
            set {
                this.vehicleColorCodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://bca.xml.state.mn.us/MNJISEnterprise/1.0", DataType="gYear", Order=5)]
        public string VehicleYear {
            get {
                return this.vehicleYearField;
            }
            set {
                this.vehicleYearField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://bca.xml.state.mn.us/MNJISEnterprise/1.0", Order=6)]
        public string VehicleStyleCode {
            get {
                return this.vehicleStyleCodeField;
            }
            set {
                this.vehicleStyleCodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://bca.xml.state.mn.us/MNJISEnterprise/1.0", Order=7)]
        public string VehicleStyleDescription {
            get {
                return this.vehicleStyleDescriptionField;
            }
            set {
                this.vehicleStyleDescriptionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://bca.xml.state.mn.us/MNJISEnterprise/1.0", Order=8)]
        public string VIN {
            get {
                return this.vINField;
            }
            set {
                this.vINField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://bca.xml.state.mn.us/MNJISEnterprise/1.0", Order=9)]
        public bool CommercialVehicleIndicator {
            get {
                return this.commercialVehicleIndicatorField;
            }
            set {
                this.commercialVehicleIndicatorField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://bca.xml.state.mn.us/MNJISEnterprise/1.0", Order=10)]
        public bool HazardousVehicleIndicator {
            get {
                return this.hazardousVehicleIndicatorField;
            }
            set {
                this.hazardousVehicleIndicatorField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=11)]
        public string VehicleDOTNumber {
            get {
                return this.vehicleDOTNumberField;
            }
            set {
                this.vehicleDOTNumberField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://bca.xml.state.mn.us/Citation/1.0")]
    public class VehiclePlate {
        
        private string vehiclePlateNumberField;
        
        private IssuingAuthority issuingAuthorityField;
        
        private VehiclePlateExpiration vehiclePlateExpirationField;
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://bca.xml.state.mn.us/MNJISEnterprise/1.0", Order=0)]
        public string VehiclePlateNumber {
            get {
                return this.vehiclePlateNumberField;
            }
            set {
                this.vehiclePlateNumberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public IssuingAuthority IssuingAuthority {
            get {
                return this.issuingAuthorityField;
            }
            set {
                this.issuingAuthorityField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public VehiclePlateExpiration VehiclePlateExpiration {
            get {
                return this.vehiclePlateExpirationField;
            }
            set {
                this.vehiclePlateExpirationField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://bca.xml.state.mn.us/Citation/1.0")]
    public class VehiclePlateExpiration {
        
        private string monthField;
        
        private string yearField;
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://bca.xml.state.mn.us/MNJISEnterprise/1.0", DataType="integer", Order=0)]
        public string Month {
            get {
                return this.monthField;
            }
            set {
                this.monthField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://bca.xml.state.mn.us/MNJISEnterprise/1.0", Order=1)]
        public string Year {
            get {
                return this.yearField;
            }
            set {
                this.yearField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://bca.xml.state.mn.us/Citation/1.0")]
    public class VehicleMake {
        
        private string vehicleMakeCodeField;
        
        private string vehicleMakeDescriptionField;
        
        private string mncisCodeField;
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://bca.xml.state.mn.us/MNJISEnterprise/1.0", Order=0)]
        public string VehicleMakeCode {
            get {
                return this.vehicleMakeCodeField;
            }
            set {
                this.vehicleMakeCodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://bca.xml.state.mn.us/MNJISEnterprise/1.0", Order=1)]
        public string VehicleMakeDescription {
            get {
                return this.vehicleMakeDescriptionField;
            }
            set {
                this.vehicleMakeDescriptionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(Form=System.Xml.Schema.XmlSchemaForm.Qualified)]
        public string mncisCode {
            get {
                return this.mncisCodeField;
            }
            set {
                this.mncisCodeField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://bca.xml.state.mn.us/Citation/1.0")]
    public class Charge {
        
        private object itemField;
        
        private string chargeDescriptionField;
        
        private object offenseLevelField;
        
        private bool thirdViolationIndicatorField;
        
        private bool thirdViolationIndicatorFieldSpecified;
        
        private string minnesotaOffenseCodeField;
        
        private string generalOffenseCodeField;
        
        private int animalsOverLimitCountField;
        
        private bool animalsOverLimitCountFieldSpecified;
        
        private double wildlifeRestitutionAmountField;
        
        private bool wildlifeRestitutionAmountFieldSpecified;
        
        private string mncisTypeField;
        
        [System.Xml.Serialization.XmlElementAttribute("LocalOrdinance", typeof(LocalOrdinance), Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("Statute", typeof(Statute), Order=0)]
        public object Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string ChargeDescription {
            get {
                return this.chargeDescriptionField;
            }
            set {
                this.chargeDescriptionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://bca.xml.state.mn.us/MNJISEnterprise/1.0", Order=2)]
        public object OffenseLevel {
            get {
                return this.offenseLevelField;
            }
            set {
                this.offenseLevelField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public bool ThirdViolationIndicator {
            get {
                return this.thirdViolationIndicatorField;
            }
            set {
                this.thirdViolationIndicatorField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ThirdViolationIndicatorSpecified {
            get {
                return this.thirdViolationIndicatorFieldSpecified;
            }
            set {
                this.thirdViolationIndicatorFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public string MinnesotaOffenseCode {
            get {
                return this.minnesotaOffenseCodeField;
            }
            set {
                this.minnesotaOffenseCodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public string GeneralOffenseCode {
            get {
                return this.generalOffenseCodeField;
            }
            set {
                this.generalOffenseCodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public int AnimalsOverLimitCount {
            get {
                return this.animalsOverLimitCountField;
            }
            set {
                this.animalsOverLimitCountField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AnimalsOverLimitCountSpecified {
            get {
                return this.animalsOverLimitCountFieldSpecified;
            }
            set {
                this.animalsOverLimitCountFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=7)]
        public double WildlifeRestitutionAmount {
            get {
                return this.wildlifeRestitutionAmountField;
            }
            set {
                this.wildlifeRestitutionAmountField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool WildlifeRestitutionAmountSpecified {
            get {
                return this.wildlifeRestitutionAmountFieldSpecified;
            }
            set {
                this.wildlifeRestitutionAmountFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(Form=System.Xml.Schema.XmlSchemaForm.Qualified)]
        public string mncisType {
            get {
                return this.mncisTypeField;
            }
            set {
                this.mncisTypeField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://bca.xml.state.mn.us/Citation/1.0")]
    public class LocalOrdinance {
        
        private string referenceIDField;
        
        private string localOrdinanceNumberField;
        
        private string createdByField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string ReferenceID {
            get {
                return this.referenceIDField;
            }
            set {
                this.referenceIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string LocalOrdinanceNumber {
            get {
                return this.localOrdinanceNumberField;
            }
            set {
                this.localOrdinanceNumberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://bca.xml.state.mn.us/MNJISEnterprise/1.0", Order=2)]
        public string CreatedBy {
            get {
                return this.createdByField;
            }
            set {
                this.createdByField = value;
            }
        }
    }
}

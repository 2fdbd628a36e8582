namespace Vellalor.SecureCitationExport.Data.Xml {
    using System;
    using System.Xml.Serialization;

    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [Serializable()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://citations.example/SceMetadataCitationCollection")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://citations.example/SceMetadataCitationCollection", IsNullable=false)]
    public class SceMetadataCitationCollection {
        
        private SceMetadataCitation[] sceMetadataCitationField;
        
        [System.Xml.Serialization.XmlElementAttribute("SceMetadataCitation")]
        public SceMetadataCitation[] SceMetadataCitation {
            get {
                return this.sceMetadataCitationField;
            }
            set {
                this.sceMetadataCitationField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [Serializable()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://citations.example/SceMetadataCitationCollection")]
    public class SceMetadataCitation {
        
        private int incidentIdField;
        
        private Ticket[] ticketsField;
        
        private System.Xml.XmlElement anyField;
        
        public int IncidentId {
            get {
                return this.incidentIdField;
            }
            set {
                this.incidentIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute(IsNullable=false)]
        public Ticket[] Tickets {
            get {
                return this.ticketsField;
            }
            set {
                this.ticketsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement Any {
            get {
                return this.anyField;
            }
            set {
                this.anyField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [Serializable()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://citations.example/SceMetadataCitationCollection")]
    public class Ticket {
        
        private int ticketIdField;
        
        private string citationNumberField;
        
        public int TicketId {
            get {
                return this.ticketIdField;
            }
            set {
                this.ticketIdField = value;
            }
        }
        
        public string CitationNumber {
            get {
                return this.citationNumberField;
            }
            set {
                this.citationNumberField = value;
            }
        }
    }
}

using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml;
using System.Xml.Serialization;

namespace Vellalor.SecureCitationExport.DigiTicket.Model.Xml;

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://mydigiticket.com/SceMetadataCitationCollection")]
[System.Xml.Serialization.XmlRootAttribute(Namespace = "http://mydigiticket.com/SceMetadataCitationCollection", IsNullable = false)]
public class SceMetadataCitationCollection
{

    private SceMetadataCitation[] sceMetadataCitationField;

    [System.Xml.Serialization.XmlElementAttribute("SceMetadataCitation")]
    public SceMetadataCitation[] SceMetadataCitation
    {
        get
        {
            return this.sceMetadataCitationField;
        }
        set
        {
            this.sceMetadataCitationField = value;
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://mydigiticket.com/SceMetadataCitationCollection")]
public class SceMetadataCitation
{

    private int incidentIdField;

    private Ticket[] ticketsField;

    private System.Xml.XmlElement anyField;

    public int IncidentId
    {
        get
        {
            return this.incidentIdField;
        }
        set
        {
            this.incidentIdField = value;
        }
    }

    [System.Xml.Serialization.XmlArrayItemAttribute(IsNullable = false)]
    public Ticket[] Tickets
    {
        get
        {
            return this.ticketsField;
        }
        set
        {
            this.ticketsField = value;
        }
    }

    [System.Xml.Serialization.XmlAnyElementAttribute()]
    public System.Xml.XmlElement Any
    {
        get
        {
            return this.anyField;
        }
        set
        {
            this.anyField = value;
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://mydigiticket.com/SceMetadataCitationCollection")]
public class Ticket
{

    private int ticketIdField;

    private string citationNumberField;

    public int TicketId
    {
        get
        {
            return this.ticketIdField;
        }
        set
        {
            this.ticketIdField = value;
        }
    }

    public string CitationNumber
    {
        get
        {
            return this.citationNumberField;
        }
        set
        {
            this.citationNumberField = value;
        }
    }
}

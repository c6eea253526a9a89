/*
 * The base for XML data islands held in an NFF file, plus the text written for each gestalt data
 * source. SaveToXML makes an element named after the island and lets a subclass fill it through
 * WriteToXML. LoadFromXML passes straight to ReadFromXML, whose base accepts only a non-null
 * element bearing the island's name. The attribute helpers write booleans and integers in
 * culture-neutral forms and fall back to a default only when an attribute is absent.
 */
namespace SVxConverter.NFF.XML
{
  using System.Collections.Generic;
  using System.Globalization;
  using System.Xml;
  using System.Xml.Linq;

  public enum TNFFGestaltDataTypeSource
  {
    gdtsUnknown,
    gdtsRoad,
    gdtsLinework
  }

  public static class TNFFXmlGlobals
  {
    /// <summary>
    /// Every enum value has an entry, so a lookup for any of the three defined sources finds its
    /// text.
    /// </summary>
    public static readonly Dictionary<TNFFGestaltDataTypeSource, string> kNFFGestaltDataTypeSourceNames =
        new Dictionary<TNFFGestaltDataTypeSource, string>
        {
          { TNFFGestaltDataTypeSource.gdtsUnknown, "unknown" },
          { TNFFGestaltDataTypeSource.gdtsRoad, "road" },
          { TNFFGestaltDataTypeSource.gdtsLinework, "linework" }
        };
  }

  // An island of XML data held in an NFF file; its element is named after the island.
  public abstract class TNFFXMLDataIsland
  {
    protected TNFFXMLDataIsland()
    {
    }

    public abstract string Name { get; }

    // Writes the island as an XML element.
    public XElement SaveToXML()
    {
      XElement Node = new XElement(Name);
      this.WriteToXML(Node);
      return Node;
    }

    // Reads the island from an XML element; false when it is not this island's.
    public bool LoadFromXML(XElement Node)
    {
      return this.ReadFromXML(Node);
    }

    protected virtual bool ReadFromXML(XElement Node)
    {
      // Only the local name is compared, so an XML namespace on the element does not affect the
      // match.
      return Node != null && Node.Name.LocalName == this.Name;
    }

    protected virtual void WriteToXML(XElement Node)
    {
      Node.Name = this.Name;
    }

    protected string ReadStringAttributeFromNode(XElement Node, string AttributeName)
    {
      return this.ReadStringAttributeFromNode(Node, AttributeName, string.Empty);
    }

    protected string ReadStringAttributeFromNode(XElement Node, string AttributeName, string Default)
    {
      XAttribute Attribute = Node.Attribute(AttributeName);
      return Attribute == null ? Default : Attribute.Value;
    }

    protected bool ReadBooleanAttributeFromNode(XElement Node, string AttributeName, bool Default)
    {
      XAttribute Attribute = Node.Attribute(AttributeName);
      // XmlConvert.ToBoolean accepts "true", "false", "1" and "0" and throws on any other text
      // rather than returning Default.
      return Attribute == null ? Default : XmlConvert.ToBoolean(Attribute.Value);
    }

    protected int ReadIntegerAttributeFromNode(XElement Node, string AttributeName, int Default)
    {
      XAttribute Attribute = Node.Attribute(AttributeName);
      // A present but non-numeric value throws FormatException; Default covers only a missing
      // attribute.
      return Attribute == null ? Default : int.Parse(Attribute.Value, CultureInfo.InvariantCulture);
    }

    protected void AddStringAttributeToNode(XElement Node, string AttributeName, string Value)
    {
      // SetAttributeValue replaces an existing attribute of that name and removes it when Value is
      // null.
      Node.SetAttributeValue(AttributeName, Value);
    }

    protected void AddBooleanAttributeToNode(XElement Node, string AttributeName, bool Value)
    {
      // Written as lowercase "true" or "false", which ReadBooleanAttributeFromNode reads back.
      Node.SetAttributeValue(AttributeName, XmlConvert.ToString(Value));
    }

    protected void AddIntegerAttributeToNode(XElement Node, string AttributeName, int Value)
    {
      Node.SetAttributeValue(AttributeName, Value.ToString(CultureInfo.InvariantCulture));
    }
  }
}

/*
 * Data island with a fixed name and a private list of instruction strings. Outside code gets
 * instances through Create, because the constructor is protected.
 */
namespace SVxConverter.NFF.XML
{
  using System.Collections.Generic;

  public class TNFFInstructionsDataIsland : TNFFXMLDataIsland
  {
    private List<string> _instructions = new List<string>();

    protected TNFFInstructionsDataIsland() : base()
    {
    }

    public static TNFFInstructionsDataIsland Create()
    {
      TNFFInstructionsDataIsland result;
      result = new TNFFInstructionsDataIsland();
      return result;
    }

    public override string Name
    {
      get { return "instructions"; }
    }
  }
}

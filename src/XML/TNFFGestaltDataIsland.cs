/*
 * Holds identity, registration and memory-check values and moves them between object properties
 * and the attributes of an XML element. ReadFromXML and WriteToXML each run the base class step
 * first and then handle the same attribute keys. The memory-check attributes are read and written
 * only when the performed flag is true. The data source is written as a name taken from a shared
 * enum-to-name table, and is matched back against that table without regard to case when read.
 */
namespace SVxConverter.NFF.XML
{
  using System;
  using System.Collections.Generic;
  using System.Xml.Linq;

  public class TNFFGestaltDataIsland : TNFFXMLDataIsland
  {
    private string _programIdentity;

    private string _userIdentity;

    private string _machineIdentity;

    private string _registeredOrganization;

    private string _registeredOwner;

    /// <summary>
    /// Set to gdtsUnknown by the constructor and reset to it at the start of each read, so it stays
    /// unknown unless an attribute value matches a table name.
    /// </summary>
    private TNFFGestaltDataTypeSource _dataTypeSource;

    private bool _memCheckPerformed;

    private bool _memCheckFTPServerActive;

    private uint _memCheckMemoryUse;

    private uint _memCheckMemoryCap;

    private string _memCheckMCPlatform;

    private string _memCheckMCSystem;

    private string _memCheckMCVersion;

    public string ProgramIdentity
    {
      get { return _programIdentity; }
      set { _programIdentity = value; }
    }

    public string UserIdentity
    {
      get { return _userIdentity; }
      set { _userIdentity = value; }
    }

    public string MachineIdentity
    {
      get { return _machineIdentity; }
      set { _machineIdentity = value; }
    }

    public string RegisteredOrganization
    {
      get { return _registeredOrganization; }
      set { _registeredOrganization = value; }
    }

    public string RegisteredOwner
    {
      get { return _registeredOwner; }
      set { _registeredOwner = value; }
    }

    public TNFFGestaltDataTypeSource DataTypeSource
    {
      get { return _dataTypeSource; }
      set { _dataTypeSource = value; }
    }

    public bool MemCheckPerformed
    {
      get { return _memCheckPerformed; }
      set { _memCheckPerformed = value; }
    }

    public bool MemCheckFTPServerActive
    {
      get { return _memCheckFTPServerActive; }
      set { _memCheckFTPServerActive = value; }
    }

    public uint MemCheckMemoryUse
    {
      get { return _memCheckMemoryUse; }
      set { _memCheckMemoryUse = value; }
    }

    public uint MemCheckMemoryCap
    {
      get { return _memCheckMemoryCap; }
      set { _memCheckMemoryCap = value; }
    }

    public string MemCheckMCPlatform
    {
      get { return _memCheckMCPlatform; }
      set { _memCheckMCPlatform = value; }
    }

    public string MemCheckMCSystem
    {
      get { return _memCheckMCSystem; }
      set { _memCheckMCSystem = value; }
    }

    public string MemCheckMCVersion
    {
      get { return _memCheckMCVersion; }
      set { _memCheckMCVersion = value; }
    }

    /// <summary>
    /// Protected, so outside code gets instances through Create. DataTypeSource starts as
    /// gdtsUnknown so that WriteToXML finds a key to look up in the name table.
    /// </summary>
    protected TNFFGestaltDataIsland() : base()
    {
      this.DataTypeSource = TNFFGestaltDataTypeSource.gdtsUnknown;
    }

    public static TNFFGestaltDataIsland Create()
    {
      TNFFGestaltDataIsland result;
      result = new TNFFGestaltDataIsland();
      return result;
    }

    /// <summary>
    /// Overrides the base Name with a fixed value for this island type.
    /// </summary>
    public override string Name
    {
      get { return "gestalt"; }
    }

    /// <summary>
    /// Returns false at once if the base read fails. Any exception thrown while attributes are read
    /// is swallowed and also gives false, but properties assigned before the exception keep their
    /// new values.
    /// </summary>
    protected override bool ReadFromXML(XElement Node)
    {
      bool Result;
      string LStr;

      Result = base.ReadFromXML(Node);
      if (!Result)
        return false;
      // Resetting here keeps a value from an earlier read from surviving when the new attribute
      // matches no table name.
      this.DataTypeSource = TNFFGestaltDataTypeSource.gdtsUnknown;
      try
      {
        this.ProgramIdentity = this.ReadStringAttributeFromNode(Node, "program_identity");
        this.UserIdentity = this.ReadStringAttributeFromNode(Node, "user_identity");
        this.MachineIdentity = this.ReadStringAttributeFromNode(Node, "machine_identity");
        this.RegisteredOrganization =
            this.ReadStringAttributeFromNode(Node, "registered_organization");
        this.RegisteredOwner = this.ReadStringAttributeFromNode(Node, "registered_owner");
        // The third argument is the unknown entry's own name, so when that default is used the
        // loop below selects gdtsUnknown.
        LStr =
            this.ReadStringAttributeFromNode(Node, "data_typesource",
              TNFFXmlGlobals.kNFFGestaltDataTypeSourceNames[
                  TNFFGestaltDataTypeSource.gdtsUnknown]);
        // Linear search in which the first entry whose name equals LStr, ignoring case, wins. For
        // example, an all-upper-case spelling of a table name still selects that name's key. If
        // nothing matches, gdtsUnknown stays.
        foreach (KeyValuePair<TNFFGestaltDataTypeSource, string> LPair in
            TNFFXmlGlobals.kNFFGestaltDataTypeSourceNames)
        {
          if (string.Compare(LStr, LPair.Value, StringComparison.OrdinalIgnoreCase) == 0)
          {
            this.DataTypeSource = LPair.Key;
            break;
          }
        }
        this.MemCheckPerformed =
            this.ReadBooleanAttributeFromNode(Node, "memcheck_performed", false);
        // When memcheck_performed is false, these six properties are not read and are not cleared,
        // so they keep whatever values they held before.
        if (this.MemCheckPerformed)
        {
          this.MemCheckFTPServerActive =
              this.ReadBooleanAttributeFromNode(Node, "memcheck_ftpserver_active", false);
          // Read as an int and cast to uint, and WriteToXML casts back to int. In the default
          // unchecked context the bit pattern round-trips, for example -1 becomes 4294967295 and
          // then -1 again.
          this.MemCheckMemoryUse =
              (uint) this.ReadIntegerAttributeFromNode(Node, "memcheck_memory_use", 0);
          this.MemCheckMemoryCap =
              (uint) this.ReadIntegerAttributeFromNode(Node, "memcheck_memory_cap", 0);
          this.MemCheckMCPlatform =
              this.ReadStringAttributeFromNode(Node, "memcheck_mc_platform");
          this.MemCheckMCSystem = this.ReadStringAttributeFromNode(Node, "memcheck_mc_system");
          this.MemCheckMCVersion = this.ReadStringAttributeFromNode(Node, "memcheck_mc_version");
        }
        return true;
      }
      catch
      {
        return false;
      }
    }

    /// <summary>
    /// Writes the base attributes first, then the same keys that ReadFromXML reads.
    /// </summary>
    protected override void WriteToXML(XElement Node)
    {
      base.WriteToXML(Node);
      this.AddStringAttributeToNode(Node, "program_identity", this.ProgramIdentity);
      this.AddStringAttributeToNode(Node, "user_identity", this.UserIdentity);
      this.AddStringAttributeToNode(Node, "machine_identity", this.MachineIdentity);
      this.AddStringAttributeToNode(Node, "registered_organization",
          this.RegisteredOrganization);
      this.AddStringAttributeToNode(Node, "registered_owner", this.RegisteredOwner);
      // Indexes the shared table by the current enum value, so any DataTypeSource value in use
      // needs an entry there.
      this.AddStringAttributeToNode(Node, "data_typesource",
          TNFFXmlGlobals.kNFFGestaltDataTypeSourceNames[this.DataTypeSource]);
      this.AddBooleanAttributeToNode(Node, "memcheck_performed", this.MemCheckPerformed);
      // Mirrors the read side: the memory-check attributes appear only when the flag is true.
      if (this.MemCheckPerformed)
      {
        this.AddBooleanAttributeToNode(Node, "memcheck_ftpserver_active",
            this.MemCheckFTPServerActive);
        this.AddIntegerAttributeToNode(Node, "memcheck_memory_use", (int) this.MemCheckMemoryUse);
        this.AddIntegerAttributeToNode(Node, "memcheck_memory_cap", (int) this.MemCheckMemoryCap);
        this.AddStringAttributeToNode(Node, "memcheck_mc_platform", this.MemCheckMCPlatform);
        this.AddStringAttributeToNode(Node, "memcheck_mc_system", this.MemCheckMCSystem);
        this.AddStringAttributeToNode(Node, "memcheck_mc_version", this.MemCheckMCVersion);
      }
    }
  }
}

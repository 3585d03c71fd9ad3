/*
 * Describes one stream property (name, stream table name, type, decimals, historian and
 * performance-indicator flags) whose setters raise OnChange only when a value changes. Serialize
 * writes it as one Stream element with escaped text, and Deserialize reads that element back,
 * filling Name from a legacy StreamName attribute when Name is empty. Key combines the table name
 * and property name in lowercase for lookups, and BeReplaced copies another stream's values into
 * this one.
 */
using IS.Helper;
using System;
using System.Xml;

namespace IS.Core
{
  public class SimStream : Base, IISSerializable
  {
    #region Private atributtes
    private Guid _ID;
    private string _Name;
    private string _StreamTableName;
    private string _StreamType;
    private int _NumDecimals;
    private bool _Historify;
    private bool _PI_IsPartOf;
    private PerformanceIndicatorTypes _PI_Type;
    private bool _HasError;
    private bool _Delete;
    /// <summary>
    /// Tags is not written by Serialize, reset by Clear or copied by BeReplaced.
    /// </summary>
    private Tag[] _Tags;

    /// <summary>
    /// Tooltip name to be exported
    /// </summary>
    public String Tooltip { get; set; }
    #endregion
    /// <summary>
    /// Input pressure variable name of a stream
    /// </summary>
    private readonly string inputVariable = "Phase - Pressure (Overall)";

    /// <summary>
    /// Output temperature variable name of a stream
    /// </summary>
    private readonly string outputTempVariable = "Phase - Temperature (Overall)";

    /// <summary>
    /// Output flow-rate variable name of a stream
    /// </summary>
    private readonly string outputFlowVariableRoot = "Overall and Phase Comp Molar Flow.Overall";

    public SimStream ()
    {
      ID = Guid.NewGuid ();
    }

    /// <summary>
    /// Name and table name are set through the fields and raise no change notification, while
    /// StreamType goes through its property and does.
    /// </summary>
    public SimStream (string name, string tableName, String type)
    {
      ID = Guid.NewGuid ();
      _Name = name;
      _StreamTableName = tableName;
      StreamType = type;
    }

    /// <summary>
    /// Unique ID
    /// </summary>
    public Guid ID
    {
      get { return _ID; }
      set
      {
        if (_ID == value)
          return;
        _ID = value;
        OnChange("ID");
      }
    }
    /// <summary>
    /// Name of the Stream Property (for example, 'Mole Fraction (Overall)')
    /// </summary>
    public String Name
    {
      get { return _Name; }
      set
      {
        if (_Name == value)
          return;
        _Name = value;
        OnChange("Name");
      }
    }
    /// <summary>
    /// Name of the Stream (for example, 'Stream.Simulator-case/All Cases/Setup/Streams/DA15-VBUP-FDE.Input')
    /// </summary>
    public String StreamTableName
    {
      get { return _StreamTableName; }
      set
      {
        if (_StreamTableName == value)
          return;
        _StreamTableName = value;
        OnChange("StreamTableName");
      }
    }

    public string StreamType
    {
      get
      {
        return this._StreamType;
      }
      set
      {
        if (this._StreamType == value)
          return;
        this._StreamType = value;        
        this.OnChange(nameof(StreamType));
      }
    }

    /// <summary>
    /// Number of decimals to be considered
    /// </summary>
    public Int32 NumDecimals
    {
      get { return _NumDecimals; }
      set
      {
        if (_NumDecimals == value)
          return;
        _NumDecimals = value;
        OnChange("NumDecimals");
      }
    }

    public String Key
    {
      // Recomputed on every read; for table "S1" and Name "Pressure" the key is "s1_pressure".
      get { return generateKey(StreamTableName, Name); }
    }

    public Boolean Historify
    {
      get { return _Historify; }
      set
      {
        if (_Historify == value)
          return;
        _Historify = value;
        OnChange("Historify");
      }
    }

    public Boolean PI_IsPartOf
    {
      get { return _PI_IsPartOf; }
      set
      {
        if (_PI_IsPartOf == value)
          return;
        _PI_IsPartOf = value;
        OnChange("PI_IsPartOf");
      }
    }

    public PerformanceIndicatorTypes PI_Type
    {
      get { return _PI_Type; }
      set
      {
        if (_PI_Type == value)
          return;
        _PI_Type = value;
        OnChange("PI_Type");
        // PI_Definition is notified as well, since its value depends on PI_Type.
        OnChange("PI_Definition");
      }
    }

    public Boolean HasError
    {
      get { return _HasError; }
      set
      {
        if (_HasError == value)
          return;
        _HasError = value;
        OnChange("HasError");
      }
    }

    public Boolean Delete
    {
      get { return _Delete; }
      set
      {
        if (_Delete == value)
          return;
        _Delete = value;
        OnChange("Delete");
      }
    }

    public Tag[] Tags
    {
      get { return _Tags; }
      set
      {
        if (_Tags == value)
          return;
        _Tags = value;
        OnChange("Tags");
      }
    }

    /// <summary>
    /// Modifica los nombres de las formas para que siempre tengan un tag
    /// </summary>
    /// <param name="shapeName">Nombre original de la forma </param>
    /// <param name="tag">Tag que debe tener la forma</param>
    /// <returns>Nombre nuevo de la forma</returns>
    public static string generateShapeName(string shapeName, Tag tag)
    {
      // "Pump1__Old" with tag "T2" becomes "Pump1__T2" and "Pump1" also becomes "Pump1__T2"; "__X"
      // has its separator at index 0, so it becomes "__X__T2"; a null tag or empty name returns
      // null.
      if (tag != null && !string.IsNullOrEmpty(shapeName))
      {
        int conIndex = shapeName.IndexOf("__");
        if (conIndex > 0)
        {
          return string.Format("{0}__{1}", shapeName.Substring(0, conIndex), tag.Name);
        }
        else
        {
          return string.Format("{0}__{1}", shapeName, tag.Name);
        }
      }
      else { return null; }
    }

    public static string generateKey(String StreamTableName, String VariableType)
    { 
      var key = VariableType;

      // An empty table name leaves only the lowercased variable type, e.g. "Pressure" becomes
      // "pressure"; a null variable type with an empty table name throws at ToLower.
      if (!string.IsNullOrEmpty(StreamTableName))
      {
        key  = String.Format("{0}_{1}", StreamTableName, VariableType);
      }
      return key.ToLower();
    }

    /// <summary>
    /// ID, HasError, Delete and Tags keep their values; PI_Type goes back to Integrate.
    /// </summary>
    public void Clear()
    {
      Name = String.Empty;
      StreamTableName = String.Empty;
      StreamType = String.Empty;
      NumDecimals = 0;

      Historify = false;
      PI_IsPartOf = false;
      PI_Type = PerformanceIndicatorTypes.Integrate;
      Tooltip = "";
    }
    #region IStreamSerializable implementation

    public void Serialize(System.Text.StringBuilder sb)
    {
      // Name, StreamTableName, StreamType and Tooltip have special characters escaped.
      sb.AppendLine(string.Format(
        "<Stream ID=\"{0}\" Name=\"{1}\" StreamTableName=\"{2}\" StreamType=\"{3}\" NumDecimals=\"{4}\" Historify=\"{5}\" PI_IsPartOf=\"{6}\" PI_Type=\"{7}\" Tooltip=\"{8}\"/>",
        ID, Injection.ChangeSpecialCharacters(Name, true), Injection.ChangeSpecialCharacters(StreamTableName ?? "", true), Injection.ChangeSpecialCharacters(StreamType ?? "", true), NumDecimals.ToString(System.Globalization.CultureInfo.InvariantCulture), Historify, PI_IsPartOf, (int)PI_Type, Injection.ChangeSpecialCharacters(Tooltip ?? "", true))
        );
    }

    public void Deserialize(XmlNode node)
    {
      // ID, Name, StreamTableName and StreamType must be present, or reading the missing attribute
      // throws; the later optional attributes keep the current values when absent.
      ID = new Guid(node.Attributes.GetNamedItem("ID").Value);
      Name = Injection.ChangeSpecialCharacters(node.Attributes.GetNamedItem("Name").Value, false);
      StreamTableName = Injection.ChangeSpecialCharacters (node.Attributes.GetNamedItem ("StreamTableName").Value, false);
      // Older files stored the name under StreamName; it is used only when the Name attribute
      // produced an empty name.
      if (node.Attributes.GetNamedItem("StreamName") != null && !string.IsNullOrEmpty(node.Attributes.GetNamedItem("StreamName").Value))
      {
        var oldStreamName = Injection.ChangeSpecialCharacters (node.Attributes.GetNamedItem ("StreamName").Value, false);
        if (string.IsNullOrEmpty (Name) && !string.IsNullOrEmpty (oldStreamName)) 
        {
          Name = oldStreamName;
        }
      }

      StreamType = Injection.ChangeSpecialCharacters(node.Attributes.GetNamedItem("StreamType").Value, false);

      var buffer = node.Attributes.GetNamedItem ("NumDecimals");
      if (buffer != null)
        NumDecimals = int.Parse (node.Attributes.GetNamedItem ("NumDecimals").Value);
      
      buffer = node.Attributes.GetNamedItem ("Historify");
      if (buffer != null)
        Historify = bool.Parse (buffer.Value);
      
      buffer = node.Attributes.GetNamedItem ("PI_IsPartOf");
      if (buffer != null)
        PI_IsPartOf = bool.Parse (buffer.Value);
      
      buffer = node.Attributes.GetNamedItem ("PI_Type");
      if (buffer != null)
        PI_Type = (PerformanceIndicatorTypes)int.Parse (buffer.Value);

      buffer = node.Attributes.GetNamedItem("Tooltip");
      if (buffer != null)
        Tooltip = Injection.ChangeSpecialCharacters(buffer.Value, false);
    }

    /// <summary>
    /// Copies the ID as well, so this object takes the other stream's identity; HasError, Delete
    /// and Tags are not copied, and a non-SimStream argument changes nothing.
    /// </summary>
    public void BeReplaced(object tagObj)
    {
      var obj = tagObj as SimStream;
      if (obj == null)
        return;

      ID = obj.ID;
      Name = obj.Name;
      StreamTableName = obj.StreamTableName;
      StreamType = obj.StreamType;
      NumDecimals = obj.NumDecimals;
      Historify = obj.Historify;
      PI_IsPartOf = obj.PI_IsPartOf;
      PI_Type = obj.PI_Type;
      Tooltip = obj.Tooltip;
    }

    /// <summary>
    /// Takes the first three entries as name, table name and type, ignoring any extras; a null
    /// array or fewer than three entries returns false with no change.
    /// </summary>
    public bool ConvertToStream(string[] parms)
    {
      try
      {
        if (parms == null || parms.Length < 3)
          return false;

        Name = parms[0];
        StreamTableName = parms[1];
        StreamType = parms[2];
        return true;

      }
      catch (Exception ex)
      {
        Injection.WriteLine (ex);
        return false;
      }
    }

    public override string ToString()
    {
      return Name;
    }
    /// <summary>
    /// Always an empty array; a stream produces no tags here.
    /// </summary>
    public Tag[] ConvertToTags()
    {
      return new Tag[0];
    }
    #endregion
  }
}

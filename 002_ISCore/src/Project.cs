/*
 * Holds one project's collections (parameters, globals, tags, streams, alarms, trends, maps,
 * synchros and window canvases) and moves them to and from XML text and a zip archive. Loading
 * unzips the archive into a new GUID-named folder under the temporary projects folder, reads
 * project.xml, and hands each root child to the matching Deserialize method before recording the
 * folder paths on the project. Serialize writes back only the sections that fit the ProjectType.
 * Dispose deletes the temp folder, and PurgueImgs compares files in its images folder with names
 * found in project.xml. GetProjectTypes and ProjectConnectionType unzip an archive just to read
 * type information and then remove their copy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Xml;
using IS.Helper;

namespace IS.Core
{
  public class Project : Base
  {
    /// <summary>
    /// Name of the XML data file at the root of every project zip; LoadFromZip,
    /// LoadActivateFromZip, GetProjectTypes and PurgueImgs all look for it inside the temp folder.
    /// </summary>
    public const string XmlProjectFile = "project.xml";
    /// <summary>
    /// Subfolder names that LoadFromZip combines with the temp folder to build
    /// TempFolderImagesPath, TempFolderAlarmsPath and TempFolderCommunicationsPath.
    /// </summary>
    public const string ImagesFolderName = "images";
    public const string AlarmsFolderName = "alarms";
    public const string CommunicationsFolderName = "individual_communications";

    #region Attributes

    /// <summary>
    /// A new project gets a fresh GUID, Normal type and empty collections; Alarms, Trends and Maps
    /// receive this project as their owner reference.
    /// </summary>
    public Project ()
    {
      ProjectID = Guid.NewGuid();
      ProjectType = ProjectTypes.Normal;

      Params = new Core.Params();
      Globals = new Core.Globals();
      Tags = new Core.Tags();
      SimStreams = new Core.SimStreams();
      Alarms = new Core.Alarms(this);
      Trends = new Core.Trends(this);
      Maps = new Core.Maps(this);
      Synchros = new Core.Synchros();
    }

    public Guid ProjectID { get; set; }

    /// <summary>
    /// The temp paths stay null until LoadFromZip sets them, so Dispose does nothing for a project
    /// that was never loaded from a zip.
    /// </summary>
    public string OriginalZipPath { get; set; }

    public string TempFolderPath { get; set; }

    public string TempFolderImagesPath { get; set; }

    public string TempFolderCommunicationsPath { get; set; }

    public string TempFolderAlarmsPath { get; set; }

    public object Tab { get; set; }

    public ProjectTypes ProjectType { get; set; }
    public string ProjectVersion { get; set; }

    public Params Params { get; set; }

    private Globals _Globals;
    /// <summary>
    /// Each collection setter compares by reference and raises OnChange only when a different
    /// object is assigned, so reassigning the same instance fires no notification.
    /// </summary>
    public Globals Globals {
      get { return _Globals; }
      set {
        if (_Globals == value)
          return;
        _Globals = value;
        OnChange("Globals");
      }
    }

    private SimStreams _SimStreams;
    public SimStreams SimStreams
    {
      get { return _SimStreams; }
      set
      {
        if (_SimStreams == value)
          return;
        _SimStreams = value;
        OnChange("SimStreams");
      }
    }

    private Tags _Tags;
    public Tags Tags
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

    private IS.Core.Alarms _Alarms;
    public IS.Core.Alarms Alarms
    {
      get { return _Alarms; }
      set
      {
        if (_Alarms == value)
          return;
        _Alarms = value;
        OnChange("Alarms");
      }
    }


    /// <summary>
    /// Trends and Maps are both typed as Curves; the constructor stores Core.Trends and Core.Maps
    /// instances in them.
    /// </summary>
    private Curves _Trends;
    public IS.Core.Curves Trends
    {
      get { return _Trends; }
      set
      {
        if (_Trends == value)
          return;
        _Trends = value;
        OnChange("Trends");
      }
    }

    private Curves _Maps;
    public IS.Core.Curves Maps
    {
      get { return _Maps; }
      set
      {
        if (_Maps == value)
          return;
        _Maps = value;
        OnChange("Maps");
      }
    }

    private Synchros _Synchros;
    public Synchros Synchros
    {
      get { return _Synchros; }
      set
      {
        if (_Synchros == value)
          return;
        _Synchros = value;
        OnChange("Synchros");
      }
    }

    private CanvasSet _canvasSet = new CanvasSet();
    public CanvasSet CanvasSet
    {
      get { return _canvasSet; }
      set { if (_canvasSet != null) { } }
    }
    #endregion

    #region Methods
    public Tag GetTag(string tag)
    {
      return Tags.GetTag(tag);
    }

    public Alarm GetAlarm(string alarm)
    {
      return Alarms.GetAlarm(alarm);
    }

    /// <summary>
    /// Trends is searched before Maps, so a name present in both returns the trend curve; null
    /// comes back when neither has it.
    /// </summary>
    public Curve GetCurve(string curve)
    {
      var curve1 = Trends.GetCurve(curve);
      if (curve1 != null)
        return curve1;
      var curve2 = Maps.GetCurve(curve);

      return curve2;
    }

    public void AddCanvasData(CanvasData canvasdata)
    {
      // Matching is by ID with Object.Equals, so two null IDs count as equal; a canvas whose ID is
      // already present is ignored rather than added twice.
      var match = CanvasSet.FirstOrDefault(c => Object.Equals(c.ID, canvasdata.ID));
      if (match == null)
      {
        CanvasSet.Add(canvasdata);
      }
    }

    public CanvasData CreateCanvasData()
    {
      return new CanvasData();
    }

    public void RemoveCanvasData(CanvasData canvasdata)
    {
      // Removal goes by ID, so passing a different instance with the same ID removes the stored
      // one.
      var match = CanvasSet.FirstOrDefault(c => Object.Equals(c.ID, canvasdata.ID));
      if (match != null)
      {
        CanvasSet.Remove(match);
      }
    }

    /// <summary>
    /// Builds a plugin service and returns the Version of the first available plugin whose NameID
    /// equals the given name, or null when none matches.
    /// </summary>
    private string GetVersion(string modulo)
    {
      var servicioPlugins = new PluginServices();
      foreach (var plugin in servicioPlugins.AvailablePlugins)
      {
        if (plugin.Instance.NameID.Equals(modulo))
          return plugin.Instance.Version;
      }
      return null;
    }

    public void Serialize (StringBuilder sb)
    {
      // The type is written as its integer value; LoadFromXml reads it back with int.Parse and
      // casts it to ProjectTypes.
      sb.AppendLine (string.Format ("<ProjectType Value=\"{0}\" />", (int)ProjectType));
      // The ProjectVersion element is omitted entirely when the session has no application
      // version.
      if (ApplicationSessionInformation.ApplicationVersion != null)
      {
        var version = ApplicationSessionInformation.ApplicationVersion.ToString();
        sb.AppendLine(string.Format("<ProjectVersion Value=\"{0}\" />", version));
      }
      

      // Normal projects write every section except Synchros, Synchro projects write only Synchros,
      // and any other type throws; the element names here are the ones LoadFromXml matches
      // case-insensitively.
      switch (ProjectType)
      {
        case ProjectTypes.Normal:
          sb.AppendLine ("<SectionsParams>");
          Params.Serialize (sb);
          sb.AppendLine ("</SectionsParams>");

          sb.AppendLine ("<Globals>");
          Globals.Serialize (sb);
          sb.AppendLine ("</Globals>");

          sb.AppendLine ("<Tags>");
          Tags.Serialize (sb);
          sb.AppendLine ("</Tags>");

          sb.AppendLine ("<Streams>");
          SimStreams.Serialize (sb);
          sb.AppendLine ("</Streams>");

          sb.AppendLine ("<Alarms>");
          Alarms.Serialize (sb);
          sb.AppendLine ("</Alarms>");
        
          sb.AppendLine ("<Curves>");
          sb.AppendLine ("<Trends>");
          Trends.Serialize (sb);
          sb.AppendLine ("</Trends>");
          sb.AppendLine ("<Maps>");
          Maps.Serialize (sb);
          sb.AppendLine ("</Maps>");
          sb.AppendLine ("</Curves>");
          // Each canvas's Data is parsed only to read its MainWindow attribute, which decides in
          // which of the two passes below the canvas is written.
          var xmlHelper = new AOTXmlDataHelper();

          // first seralize the main windows!
          if (CanvasSet.Count > 0) { 
            sb.AppendLine("<Windows>");
          // Two passes put main windows before the rest; within each pass canvases keep CanvasSet
          // order.
          foreach (var canvas in CanvasSet)
          {
				// Data holds an opening Window element without its closing tag, so "</Window>" is
				// added before parsing, and again after canvas.Serialize when writing.
				System.Xml.XmlElement elementDataAOT = xmlHelper.ParseElement (canvas.Data + "</Window>");
              bool result;
              // A canvas whose MainWindow attribute is missing or not "true"/"false" fails
              // TryParse and is written in neither pass.
              if (System.Boolean.TryParse(xmlHelper.GetAttributesValue(elementDataAOT, "MainWindow"), out result))
              {
                if (result)
                {
                  canvas.Serialize(sb);
                  sb.AppendLine("</Window>");
                }
              }
          }
            // Second para of windows serialize 
            foreach (var canvas in CanvasSet)
            {
				System.Xml.XmlElement elementDataAOT = xmlHelper.ParseElement (canvas.Data + "</Window>");
              bool result;
              if (System.Boolean.TryParse(xmlHelper.GetAttributesValue(elementDataAOT, "MainWindow"), out result))
              {
                if (!result)
                {
                  canvas.Serialize(sb);
                  sb.AppendLine("</Window>");
                }
              }
            }
            // The Windows wrapper is written only when at least one canvas exists.
            sb.AppendLine("</Windows>");
          }
          return;
        case ProjectTypes.Synchro:
          sb.AppendLine ("<Synchros>");
          Synchros.Serialize (sb);
          sb.AppendLine ("</Synchros>");

          return;
        default:
          throw new NotImplementedException ();
      }
    }

    /// <summary>
    /// Purguea las imagenes no usadas por el proyecto y pregunta si se quieren borrar
    /// </summary>
    public void PurgueImgs()
    {

      //Si no hay imagenes salimos
      if (!Directory.Exists(TempFolderImagesPath))
      {
        // Without an images folder nothing is compared or deleted; only this message is logged.
        Logs.CurrentLog.AddNew("There are not images for purging.",LogType.Info);
        return;
      }

      
      List<string> imgsUsed = new List<string>(); //imagenes usadas por el proyecto
      List<string> imgsUnUsed = new List<string>(); //imagenes no usadas por el proyecto

      // Usage is taken from the project.xml currently in the temp folder, not from the in-memory
      // collections.
      string projectFile = Path.Combine(TempFolderPath, Project.XmlProjectFile);

      var doc = new XmlDocument();
      doc.Load(projectFile);

      //cargamos en imgsUsed las imagenes usadas
      FindImgs(doc.InnerXml, imgsUsed);


      // Buscamos imagenes no usadas
      foreach (string imgExistent in Directory.EnumerateFiles(TempFolderImagesPath, "*", SearchOption.TopDirectoryOnly).Select(Path.GetFileName)) {
        // Names compare case-insensitively under the current culture, so "Logo.PNG" on disk counts
        // as used when the XML mentions "logo.png".
        if (!imgsUsed.Contains(imgExistent, StringComparer.CurrentCultureIgnoreCase))
        {
          imgsUnUsed.Add(imgExistent);
          Logs.CurrentLog.AddNew(string.Format("Image '{0}' doesn't used.", imgExistent), LogType.Info);
        }

      }

      //Si hay imagenes no usadas preguntamos si queremos borrarlas
      if (imgsUnUsed.Count > 0)
      {
        var log = string.Format("There are {0} images doesn't used.", imgsUnUsed.Count);
        Logs.CurrentLog.AddNew(log, LogType.Info);
        // Files are deleted only after the user answers Yes to this blocking dialog; answering No
        // keeps them and just logs the count.
        if (MessageBox.Show(string.Format("{0}\nDo you want to remove them ?", log), "Info", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
        {
          foreach (string imagToDelete in imgsUnUsed)
          {
            // A failure of File.Delete propagates and stops the loop, leaving the remaining unused
            // images in place.
            File.Delete(Path.Combine(TempFolderImagesPath, imagToDelete));
          }

          Logs.CurrentLog.AddNew(string.Format("{0} images deleted.", imgsUnUsed.Count), LogType.Info);
        }
      }

      Logs.CurrentLog.AddNew("Purging images finished.", LogType.Info);
    }

    /// <summary>
    /// Rellena una lista de imagenes usadas por el proyecto
    /// </summary>
    /// <param name="line">linea donde se buscan imagenes</param>
    /// <param name="imgs">lista donde se deben agregar las imagenes</param>
    private void FindImgs(string line, List<string> imgs)
    {
      // Each match is a run of characters without a slash that ends in an image extension, so for
      // "images/pump%20a.png" the match is "pump%20a.png", stored as "pump a.png" to match the
      // name on disk.
      var rx = new Regex(@"[^/]+\.(jpg|png|gif|bmp)", RegexOptions.IgnoreCase);

      Match m = rx.Match(line);

      int matchCount = 0;
      while (m.Success)
      {
        matchCount += 1;
        if (!imgs.Contains(m.Value))
        {
          string img = m.Value.Replace("%20", " ");
          imgs.Add(img);
        }
        m = m.NextMatch();
      }
    }
    public void DeserializeSectionsParams(XmlNode node)
    {
      Params.Deserialize(node);
    }

    public void DeserializeGlobals(XmlNode node)
    {
      Globals.Deserialize(node);
    }

    public void DeserializeTags(XmlNode node)
    {
      Tags.Deserialize(node);
    }

    public void DeserializeStreams(XmlNode node)
    {
      SimStreams.Deserialize(node);
    }

    public void DeserializeAlarms(XmlNode node)
    {
      Alarms.Deserialize(node);
    }

    /// <summary>
    /// Children are matched by lowercased name; anything other than trends or maps goes to
    /// DebugOnly.Break and is otherwise skipped.
    /// </summary>
    public void DeserializeCurves(XmlNode node)
    {
      foreach (XmlNode child in node.ChildNodes)
      {
        switch (child.Name.ToLower())
        {
          case "trends":
            Trends.Deserialize(child);
            break;
          case "maps":
            Maps.Deserialize(child);
            break;
          default:
            DebugOnly.Break();
            break;
        }
      }
    }

    public void DeserializeSynchros(XmlNode node)
    {
      Synchros.Deserialize(node);
    }

    /// <summary>
    /// Unzips a copy into its own GUID folder and reports Synchro when any Synchros element exists
    /// anywhere below the root, otherwise Normal.
    /// </summary>
    public ProjectTypes GetProjectTypes (string path)
    {
      if (System.IO.File.Exists (path) == false)
        throw new ArgumentException ("Path does not exist.");

      var newTempPath = Path.Combine(ApplicationSessionInformation.TemporalProjectsFolderPath, System.Guid.NewGuid().ToString());
      Directory.CreateDirectory(newTempPath);

      try
      {
        // A failed unzip is only logged; the missing project.xml check below then decides whether
        // loading can go on.
        Compression.UnzipDirectory (path, newTempPath);
      } 
      catch (Exception ex)
      {
        Injection.WriteLine (ex);
      }

      var xmlFile = System.IO.Path.Combine (newTempPath, XmlProjectFile);
      if (System.IO.File.Exists (xmlFile) == false)
        throw new Exception ("Zip does not contain any data file.");

      XmlDocument xml = new XmlDocument ();
      xml.Load (xmlFile);

      var projectType = ProjectTypes.Normal;

      try
      {
        XmlElement root = xml.DocumentElement;

        if (root != null && root.ChildNodes != null)
        {
          XmlNodeList yourDestinationNodes = root.GetElementsByTagName ("Synchros");
          if (yourDestinationNodes != null)
          {
            if (yourDestinationNodes.Count > 0)
            {
              projectType = ProjectTypes.Synchro;
            }
          }
        }

        xml = null;
        Memory.DoCleanUp ();

        return projectType;
      }
      catch (Exception ex)
      {
        Injection.WriteLine (ex);
        return projectType;
      }
      finally
      {
        // Runs on both return paths, removing the temporary copy once the type has been read.
        Directory.Delete(newTempPath, true);
      }
    }

    /// <summary>
    /// Convenience overload that keeps the loaded project and discards the returned root node.
    /// </summary>
    public static Project LoadFromZip (string file)
    {
      var project = new Project ();
      LoadFromZip (file, project, false);
      return project;
    }

    /// <summary>
    /// The unzipped folder is not deleted here; it becomes the project's TempFolderPath and is
    /// removed when the project is disposed.
    /// </summary>
    public static XmlNode LoadFromZip (string file, Project project, bool setProjectName = false)
    {
      if (System.IO.File.Exists (file) == false)
        throw new ArgumentException ("File does not exist.");

      var newTempPath = Path.Combine(ApplicationSessionInformation.TemporalProjectsFolderPath, System.Guid.NewGuid().ToString());
      Directory.CreateDirectory(newTempPath);

      try
      {
        Compression.UnzipDirectory (file, newTempPath);
      } 
      catch (Exception ex)
      {
        Injection.WriteLine (ex);
      }

      var xmlFile = System.IO.Path.Combine (newTempPath, XmlProjectFile);
      if (System.IO.File.Exists (xmlFile) == false)
        throw new Exception ("Zip does not contain any data file.");

      // With setProjectName true the zip path is passed on, so a file named plant.zip yields a
      // ProjectName element with text "plant.zip" on the returned root.
      var node = LoadFromXml (xmlFile, project, setProjectName ? file : string.Empty);

      // Paths are assigned after deserialization, so the collections cannot see TempFolderPath
      // while they load.
      project.OriginalZipPath = file;

      project.TempFolderPath            = newTempPath;
      project.TempFolderImagesPath      = System.IO.Path.Combine (newTempPath, ImagesFolderName);
      project.TempFolderAlarmsPath      = System.IO.Path.Combine (newTempPath, AlarmsFolderName);
      project.TempFolderCommunicationsPath = System.IO.Path.Combine (newTempPath, CommunicationsFolderName);

      return node;
    }

    /// <summary>
    /// Load the Zip activating always the original General Parameters of the zip
    /// </summary>
    /// <param name="file"></param>
    /// <param name="project"></param>
    /// <returns></returns>
    public static XmlNode LoadActivateFromZip(string file, Project project)
    {
      // Requires a prior LoadFromZip on this project, since it re-reads project.xml from the
      // existing temp folder without unzipping or changing the project.
      if (string.IsNullOrEmpty (project.TempFolderPath))
        throw new ArgumentException ("Temp Folder does not exist.");
      
      var xmlFile = System.IO.Path.Combine (project.TempFolderPath, XmlProjectFile);
      if (System.IO.File.Exists (xmlFile) == false)
        throw new Exception ("Zip does not contain any data file.");

      var node = LoadActivateFromXml (xmlFile);

      return node;
    }

    #endregion

    /// <summary>
    /// Returns the root element without deserializing anything, or null when the file is missing or
    /// cannot be parsed; errors are logged.
    /// </summary>
    private static XmlNode LoadActivateFromXml(string file)
    {
      try
      {
        if (System.IO.File.Exists(file) == false)
          throw new Exception("File not found.");

        var document = new XmlDocument();
        document.Load(file);
        try
        {
          var node = document.DocumentElement;
          Memory.DoCleanUp();

          return node;
        }
        catch (Exception ex)
        {
          Injection.WriteLine(ex);
          return null;
        }
      }
      catch (Exception ex)
      {
        Injection.WriteLine(ex);
        return null;
      }
    }

    public static XmlNode LoadFromXml(string file, Project project, string projectPath)
    {
      XmlElement node = null;

      try
      {
        if (System.IO.File.Exists(file) == false)
          throw new Exception ("File not found.");

        var document = new XmlDocument();
        document.Load(file);
        try
        {
          node = document.DocumentElement;
          // Each known root child is routed to its Deserialize method; unknown names, including
          // ProjectName, are ignored.
          foreach (XmlNode child in node.ChildNodes)
          {
            switch (child.Name.ToLower())
            {
              case "projecttype":
                var pt = child.Attributes.GetNamedItem("Value");
                if (pt == null) break;
                // A non-numeric Value throws here; the inner catch logs it, the remaining children
                // are skipped, and the project stays partly loaded.
                project.ProjectType = (ProjectTypes)int.Parse(pt.Value);
                break;
              case "projectversion":
                var pv = child.Attributes.GetNamedItem("Value");
                if (pv == null) break;
                project.ProjectVersion = pv.Value;
                break;
              case "sectionsparams":
                project.DeserializeSectionsParams(child);
                break;
              case "globals":
                project.DeserializeGlobals(child);
                break;
              case "tags":
                project.DeserializeTags(child);
                break;
              case "streams":
                project.DeserializeStreams(child);
                break;
              case "alarms":
                project.DeserializeAlarms(child);
                break;
              case "curves":
                project.DeserializeCurves(child);
                break;
              case "synchros":
                project.DeserializeSynchros(child);
                break;
            }
          }


          // The root's parent is the document itself, so this holds whenever a root was loaded;
          // the ProjectName node goes on the returned node only, not into the file.
          if (!string.IsNullOrEmpty(projectPath) && node.ParentNode != null)
          {
            var aNode = document.CreateNode(XmlNodeType.Element, "ProjectName", "");
            aNode.InnerText = System.IO.Path.GetFileName(projectPath);
            node.AppendChild(aNode);
          }

          document = null;
          Memory.DoCleanUp();
        }
        catch (Exception ex)
        {
          Injection.WriteLine(ex);
        }
      }
      catch (Exception ex)
      {
        Injection.WriteLine(ex);
      }

      // Null when the file is missing or unreadable; otherwise the root element, even when
      // deserialization stopped partway.
      return node;
    }

    #region IDisposable

    public override void Dispose ()
    {
      base.Dispose ();

      if (string.IsNullOrEmpty (TempFolderPath))
        return;

      try
      {
        // Up to 100 attempts; each IOException makes the helper sleep 500 ms, so a locked folder
        // can hold Dispose for about 50 seconds before giving up.
        for (int i = 0; i < 100; i++)
        {
          if (!Directory.Exists(TempFolderPath)) break;
          DeleteDirectoriesAndFiles(TempFolderPath);
        }
      }
      catch (IOException)
      {

        
      }
    }

    private void DeleteDirectoriesAndFiles(string path)
    {
      try
      {
        if (Directory.Exists(path))
        {
          // Only IOException is caught, so other failures such as access denial propagate out of
          // Dispose.
          Directory.Delete(path, true); 
        }
      }
      catch (IOException)
      {
        System.Threading.Thread.Sleep(500); // Pausa de 500 ms

      }
    }
    #endregion

    /// <summary>
    /// Maps a project zip to a communication module name, chosen by project type and, for Normal
    /// projects, by connection type.
    /// </summary>
    public static string ProjectConnectionType(string commmunicationPath)
    {
      // The project is disposed before returning, so its temp folder is removed by this call.
      var project = LoadFromZip(commmunicationPath);
      try
      {

      switch (project.ProjectType)
      {
        case ProjectTypes.Normal:
          switch (project.Globals.ConnectionType)
          {
            case ConnectionTypes.OPC:
                // OPC and OPCServer also depend on the server type; any value other than DA or UA
                // breaks out and ends at the empty-string return.
                if (project.Globals.OPCServerType == OPCServerTypes.OPCDA)
                    return "CommunicationOpc";
                else if (project.Globals.OPCServerType == OPCServerTypes.OPCUA)
                    return "CommunicationOpcUA";
                break;
            case ConnectionTypes.OPCServer:
                if (project.Globals.OPCServerType == OPCServerTypes.OPCDA)
                    return "CommunicationOPCServer";
                else if (project.Globals.OPCServerType == OPCServerTypes.OPCUA)
                    return "CommunicationOPCUAServer";
                break;
            case ConnectionTypes.Hysys:
              return "CommunicationHysys";
            case ConnectionTypes.AspenDynamics:
              return "CommunicationAPDynamics";
            // ACM shares the module name used for AspenDynamics.
            case ConnectionTypes.ACM:
                return "CommunicationAPDynamics";
            case ConnectionTypes.PCXSim:
              return "CommunicationPCXSim";
            case ConnectionTypes.JSSim:
              return "CommunicationJSSim";
            case ConnectionTypes.Simit:
              return "CommunicationSimit";
            case ConnectionTypes.ABB:
                return "CommunicationABB";
            case ConnectionTypes.External:
                return "CommunicationExt";
            case ConnectionTypes.DeltaV:
                return "CommunicationDeltaV";
            default:
              throw new NotImplementedException();
          }
          break;
        case ProjectTypes.Synchro:
          return "CommunicationManager";
        default:
          throw new NotImplementedException();
      }
      }
      finally
      {
        project.Dispose();
      }
      // Reached only when an OPC or OPCServer branch found neither server type.
      return "";
    }
  }
}

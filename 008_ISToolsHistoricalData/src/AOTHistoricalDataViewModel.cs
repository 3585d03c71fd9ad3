/*
 * Lists and reads history text files stored under the session path. InitializeFolder scans each
 * session directory's "HistoricalData" subfolders into Folders and starts a FileSystemWatcher.
 * When a file is created, the watcher merges it into Folders, and when a file changes, it
 * publishes a change event. RunCommand dispatches the string commands. "GetHistoryList" turns
 * Folders into a JSON tree, and "GetHistoryData" turns that same kind of JSON path back into a
 * file and returns its text. "InitializeFolder" must run before "GetHistoryList", because Folders
 * stays null until then. The Folders instance is the lock shared by the scan and the watcher
 * callbacks.
 */
using AspenTech.AspenOperatorTraining.Infrastructure;
using AspenTech.AspenOperatorTraining.Localization;
using IS.Core;
using IS.Helper;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Commands;
using Unity;
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace IS.Tools.HistoricalData
{
    public class AOTHistoricalDataViewModel : AOTBasicViewModel, INotifyPropertyChanged
    {
        private Project _project;
        private Folders _folder;

        public AOTHistoricalDataViewModel(IUnityContainer container, IEventAggregator eventAggregator)
        {
            EventAggregator = eventAggregator;
            UnityContainer = container;

            Type = "AOTHistoricalDataViewModel";
            this.Name = AOTResource.TAB_DEFAULT_HISTORICAL_NAME;
        }


        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }

        /// <summary>
        /// Created along with the view model but configured and enabled only in InitializeFolder.
        /// </summary>
        private FileSystemWatcher _watcher = new FileSystemWatcher();

        public Project Project { get { return _project; } set { _project = value; OnPropertyChanged("Project"); } }
        public Folders Folders { get { return _folder; } set { _folder = value; OnPropertyChanged("Folders"); } }

        public override string Name
        {
            get
            {
                return base.Name;
            }

            set
            {
                base.Name = value;
                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// The name is ignored; the whole Project is returned and replaced.
        /// </summary>
        public override object GetDataObject(string name)
        {
            return Project;
        }

        public override void SetDataObject(string name, object data)
        {
            Project = data as Project;
        }

        public override void RunCommand(string commandname, object args)
        {
            if (commandname == "Close")
            {
                if (_watcher != null)
                {
                    // Removal with new delegates works because delegate equality compares target
                    // and method.
                    _watcher.Created -= new FileSystemEventHandler(Watcher_Created);
                    _watcher.Changed -= new FileSystemEventHandler(Watcher_Changed);
                    _watcher = null;
                }
                if (Parent != null && Parent.Children != null)
                {
                    Parent.Children.Remove(this);
                }
                this.Parent = null;
            }
            else if (commandname == "GetHistoryList")
            {
                // If args is not a CommandGeneralParameter, or Folders is still null, the
                // exception is caught and logged and no result is set. The result looks like
                // {"S1":{"type":"folder","F1":{"type":"folder","a":{"type":"file"}}}}.
                CommandGeneralParameter cmd = args as CommandGeneralParameter;
                try
                {
                    JObject rootobject = new JObject();
                    foreach (var folder in Folders)
                    {
                        JObject folderobject = GetFolderObject(folder);
                        rootobject.Add(folder.Name, folderobject);
                    }
                    cmd.Result = rootobject;
                }
                catch (Exception ex)
                {
                    Logs.CurrentLog.AddNewError(ex);
                }
            }
            else if (commandname == "InitializeFolder")
            {
                InitializeFolder();
            }
            else if (commandname == "GetHistoryData")
            {
                //读取参数，判定参数是否为空，不为空的话，拆解参数
                //按照拆解的路径，遍历相应的文件名称，读取文件中的数据，然后返回。
                CommandGeneralParameter param = args as CommandGeneralParameter;
                if (param != null && param.Parameter != null)
                {
                    // Keys other than "type" are appended in order into one path. For example,
                    // {"S1":{"F1":{"a":{}}}} gives SessionPath\S1\HistoricalData\F1\a.txt. If the
                    // parameter is null or the session path is missing, Result is left untouched.
                    string defaultfolder = ApplicationSessionInformation.SessionPath;
                    if (Directory.Exists(defaultfolder))
                    {
                        var jobject = JObject.Parse(param.Parameter.ToString());

                        foreach (var item in jobject.Properties())
                        {
                            if (!string.Equals(item.Name, "type"))
                            {
                                defaultfolder = Path.Combine(defaultfolder, item.Name);
                                Getfilepath(ref defaultfolder, item.Value as JObject, "HistoricalData");
                            }
                        }
                        defaultfolder = defaultfolder + ".txt";
                        if (System.IO.File.Exists(defaultfolder))
                        {
                            param.Result = System.IO.File.ReadAllText(defaultfolder);
                        }
                        else
                        {
                            param.Result = "No file： " + defaultfolder;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Inserts defaultsubfolder only at the first level, because the recursive call omits it. A
        /// value that is not a JObject stops the descent.
        /// </summary>
        private static void Getfilepath(ref string filepath, JObject fileobject, string defaultsubfolder = null)
        {
            if (!string.IsNullOrEmpty(defaultsubfolder))
            {
                filepath = Path.Combine(filepath, defaultsubfolder);
            }
            if (fileobject != null)
            {
                foreach (var item in fileobject.Properties())
                {
                    if (!string.Equals(item.Name, "type"))
                    {
                        filepath = Path.Combine(filepath, item.Name);
                        Getfilepath(ref filepath, item.Value as JObject);
                    }
                }
            }
        }

        private void InitializeFolder()
        {
            Folders = new Folders();
            // Locks the new instance, so a watcher callback waits until the scan ends.
            lock (Folders)
            {
                if (Directory.Exists(ApplicationSessionInformation.SessionPath))
                {
                    _watcher.Path = ApplicationSessionInformation.SessionPath;
                    _watcher.IncludeSubdirectories = true;
                    _watcher.Filter = "*.txt";
                    _watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite | NotifyFilters.LastAccess;
                    _watcher.Created += new FileSystemEventHandler(Watcher_Created);
                    _watcher.Changed += new FileSystemEventHandler(Watcher_Changed);
                    _watcher.EnableRaisingEvents = true;

                    // Each top-level directory is a session; only the direct files of each
                    // HistoricalData subfolder are read.
                    string[] sessionpath = Directory.GetDirectories(ApplicationSessionInformation.SessionPath);

                    foreach (var item in sessionpath)
                    {
                        var dir = new DirectoryInfo(item);
                        string sessionname = dir.Name;
                        var folder = Folders.AddNew(sessionname);
                        //遍历所有Session文件夹，查看是否存在名为HistoricalData文件夹
                        string historicalpath = Path.Combine(item, "HistoricalData");
                        if (Directory.Exists(historicalpath))
                        {
                            var historicalfolders = Directory.GetDirectories(historicalpath);
                            //若存在，则添加文件夹
                            foreach (var subfolder in historicalfolders)
                            {
                                dir = new DirectoryInfo(subfolder);
                                string foldername = dir.Name;
                                var newfolder = folder.AddNewFolder(foldername);
                                //遍历HistoricalData文件夹，查看文件夹下有文件，添加文件
                                var files = Directory.GetFiles(subfolder);
                                foreach (var file in files)
                                {
                                    var filedir = new FileInfo(file);
                                    // Extension includes the dot and the compare is
                                    // case-sensitive, so ".TXT" files are skipped.
                                    if (filedir.Extension != ".txt")
                                    {
                                        continue;
                                    }
                                    // A file is listed only if it has a line starting with "1:";
                                    // it is listed under its file name without the extension.
                                    string name = GetName(file);
                                    // A line of just "1:" gives an empty name, so that file is
                                    // skipped too.
                                    if (!string.IsNullOrEmpty(name))
                                    {
                                        newfolder.AddNewFile(Path.GetFileNameWithoutExtension(file), file);
                                    }
                                }
                                if (newfolder.Files.Count == 0)
                                {
                                    folder.Remove(newfolder);
                                }
                            }
                        }
                        // Sessions with no remaining folders, including those without
                        // HistoricalData, are dropped.
                        if(folder.Count == 0)
                        {
                            Folders.Remove(folder);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the tree recursively, with the "type" marker first, then subfolders, then files.
        /// A file is set through the indexer, so it overwrites a subfolder entry of the same name.
        /// </summary>
        public JObject GetFolderObject(Folder f)
        {
            JObject folderobject = new JObject();
            folderobject.Add("type", "folder");
            foreach (Folder fd in f.ToList())
            {
                JObject folder = GetFolderObject(fd);
                folderobject.Add(fd.Name, folder);
            }
            foreach (File file in f.Files)
            {
                JObject fileobject = new JObject();
                fileobject.Add("type", "file");
                folderobject[file.Name] = fileobject;
            }
            return folderobject;
        }

        /// <summary>
        /// Runs on a watcher thread. It builds a session, folder and file chain from the path,
        /// taking the file's directory as the folder and the grandparent as the session. For
        /// example, S1\HistoricalData\F1\a.txt gives session S1, folder F1 and file a. Unlike the
        /// scan, it does not read the file's contents.
        /// </summary>
        private void Watcher_Created(object sender, FileSystemEventArgs e)
        {
            lock (Folders)
            {
                string filename = e.FullPath;
                FileInfo fi = new FileInfo(filename);
                // As in the scan, the name here is the file name without the extension.
                string name = Path.GetFileNameWithoutExtension(e.FullPath);
                File newfile = new File
                {
                    Name = name,
                    Path = filename
                };

                var folder = new Folder { Name = fi.Directory.Name };
                folder.Files.Add(newfile);
                var sessionfolder = new Folder { Name = fi.Directory.Parent.Parent.Name };
                sessionfolder.Add(folder);
                var fd = Folders.Where(f => f.Name == sessionfolder.Name).FirstOrDefault();
                // An unknown session is added whole, an unknown folder is added to its session,
                // and otherwise only the file is added.
                if (fd == null)
                {
                    Folders.Add(sessionfolder);
                    return;
                }
                var sessionfd = fd.Where(s => s.Name == folder.Name).FirstOrDefault();
                if (sessionfd == null)
                {
                    fd.Add(folder);
                    return;
                }
                sessionfd.AddNewFile(name, filename);
            }
        }

        private void Watcher_Changed(object sender, FileSystemEventArgs e)
        {
            // The event carries no details, so listeners must query again to see what changed.
            EventAggregator.GetEvent<AOTHistoricalFolderChangeEvent>().Publish(new AOTHistoricalFolderChangeEventArgs());
        }

        /// <summary>
        /// Skips empty lines and returns the text after the first line that starts with "1:". For
        /// example, "1:Temp" gives "Temp". It returns null if there is no such line or no file.
        /// </summary>
        private string GetName(string file)
        {
            if (System.IO.File.Exists(file))
            {
                using (StreamReader sr = new StreamReader(file))
                {
                    while (!sr.EndOfStream)
                    {
                        string line = sr.ReadLine();
                        if (string.IsNullOrEmpty(line)) { continue; }
                        if (line.StartsWith("1:"))
                        {
                            return line.Substring(2);
                        }
                    }
                }
            }
            return null;
        }
    }
}

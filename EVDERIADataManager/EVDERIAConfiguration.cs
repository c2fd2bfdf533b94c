/*
 * Loads, syncs and saves the user's settings and fills local per-catalog archives with drawings.
 * LoadConfiguration reads the XML at a path or builds defaults, reconciles AutoCADConfigs with the
 * products found in the registry, and then calls SetupWebClient to prepare the folders, the client
 * and the shared baseuri. Merge copies master data into the library list and refreshes each
 * library's status. Get2dDrawing and Get3dDrawing wait for the client, fetch a missing drawing
 * through LoadDrawing, extract it to TempLocation, and start LoadDrawingAsync for the matching
 * drawing of the other kind.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using Ionic.Zip;
using Microsoft.Win32;

namespace EVDERIADataManager
{
    /// <summary>
    /// User settings plus the library list inherited from MasterEVDERIAConfiguration, persisted at
    /// cfgPath. A single WebClient serves all drawing downloads, so only one download runs at a
    /// time.
    /// </summary>
    [DataContract]
    public class EVDERIAConfiguration : MasterEVDERIAConfiguration, INotifyPropertyChanged
    {
        /// <summary>
        /// Static, so every instance saves to the same file; Write uses it and the parameterless
        /// LoadConfiguration reads it.
        /// </summary>
        public static string cfgPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Renlelia\EVDERIA\EVDERIAConfiguration.xml");
        /// <summary>
        /// Static and shared by all instances, so the latest SetupWebClient or ResetBaseuri call
        /// decides which root every relative drawing path resolves against.
        /// </summary>
        private static Uri baseuri = null;

        /// <summary>
        /// Set by every persisted setter; nothing in this class clears it.
        /// </summary>
        private bool isDirty;

        public bool IsChanged
        {
            get { return isDirty; }
            set
            {
                if (isDirty != value)
                {
                    isDirty = value;
                    RaisePropertyChanged(PropertyChangeArgs.IsChanged);
                }
            }
        }

        /// <summary>
        /// Created by SetupWebClient. A deserialized instance has no client until LoadConfiguration
        /// calls that method, because the serializer skips the constructor.
        /// </summary>
        private WebClient client;

        /// <summary>
        /// Each call creates a new WebClient with the completion handler attached, replacing the
        /// earlier client.
        /// </summary>
        private void SetupWebClient()
        {
            if (!Directory.Exists(LocalLibraryLocation))
                Directory.CreateDirectory(LocalLibraryLocation);

            if (!Directory.Exists(TempLocation))
                Directory.CreateDirectory(TempLocation);

            client = new WebClient();
            client.DownloadFileCompleted += client_DownloadFileCompleted;

            // The trailing separator matters for relative resolution: a base ending in lib
            // resolves C2d/x.zip beside lib, while a base ending in lib/ gives lib/C2d/x.zip.
            // Locations starting with HTTP in any case, HTTPS included, get a slash; other paths
            // get a backslash.
            if (WebLibraryLocation.ToUpper().StartsWith("HTTP"))
            {
                if (!WebLibraryLocation.EndsWith("/"))
                    WebLibraryLocation += "/";
            }
            else
            {
                if (!WebLibraryLocation.EndsWith("\\"))
                    WebLibraryLocation += "\\";
            }

            // The disc is used only when disc mode is on, a path is set, and that folder exists
            // right now; otherwise downloads use the web location.
            if (UseDVDMode && !string.IsNullOrEmpty(DvdLocation) && Directory.Exists(DvdLocation))
            {
                if (!DvdLocation.EndsWith("\\"))
                    DvdLocation += "\\";

                baseuri = new Uri(DvdLocation);
            }
            else
                baseuri = new Uri(WebLibraryLocation);
        }

        /// <summary>
        /// Recomputes baseuri from the current settings without creating folders or a client. With
        /// no disc path set, it uses the web location whatever UseDVDMode says. The web location
        /// gets a trailing separator, as in SetupWebClient, so relative paths resolve beneath it.
        /// </summary>
        public Uri ResetBaseuri()
        {
            if (!WebLibraryLocation.EndsWith("/") && !WebLibraryLocation.EndsWith("\\"))
                WebLibraryLocation += WebLibraryLocation.ToUpper().StartsWith("HTTP") ? "/" : "\\";

            if (string.IsNullOrEmpty(DvdLocation))
            {
                baseuri = new Uri(WebLibraryLocation);

                return baseuri;
            }

            // Writing the normalized path back goes through the setter, so the first time it also
            // sets IsChanged.
            if (!DvdLocation.EndsWith("\\"))
                DvdLocation += "\\";

            if (UseDVDMode && !string.IsNullOrEmpty(DvdLocation) && Directory.Exists(DvdLocation))
            {
                baseuri = new Uri(DvdLocation);
            }
            else
                baseuri = new Uri(WebLibraryLocation);

            return baseuri;
        }
        private Queue<string> fileQueue = new Queue<string>();

        /// <summary>
        /// Defaults place both folders under LocalApplicationData, and because each assignment goes
        /// through a setter, a new instance reports IsChanged. UseDVDMode is already false, so that
        /// assignment raises nothing and NotUseDVDMode stays false. SetupWebClient reads
        /// WebLibraryLocation, so that value must be non-null by this point.
        /// </summary>
        public EVDERIAConfiguration()
        {
            LocalLibraryLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Renlelia\EVDERIA\Catalogs");
            TempLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Renlelia\EVDERIA\Temp");
            AlwaysShowStartFirst = true;

            AutoCADConfigs = new AutoCADConfigurations();

            UseDVDMode = false;

            SetupWebClient();
        }


        private string _localLibraryLocation;

        [DataMember(Order = 1)]
        public string LocalLibraryLocation
        {
            get { return _localLibraryLocation; }
            set
            {
                if (string.Equals(_localLibraryLocation, value, StringComparison.Ordinal))
                    return;

                _localLibraryLocation = value;
                IsChanged = true;
                RaisePropertyChanged(PropertyChangeArgs.LocalLibraryLocation);
            }
        }

        private string _tempLocation;
        [DataMember(Order = 2)]
        public string TempLocation
        {
            get { return _tempLocation; }
            set
            {
                if (string.Equals(_tempLocation, value, StringComparison.Ordinal))
                    return;

                _tempLocation = value;
                IsChanged = true;
                RaisePropertyChanged(PropertyChangeArgs.TempLocation);
            }
        }

        private bool _alwaysShowStartFirst;
        [DataMember(Order = 3)]
        public bool AlwaysShowStartFirst
        {
            get { return _alwaysShowStartFirst; }
            set
            {
                if (_alwaysShowStartFirst == value)
                {
                    return;
                }

                _alwaysShowStartFirst = value;
                IsChanged = true;
                RaisePropertyChanged(PropertyChangeArgs.AlwaysShowStartFirst);
            }
        }

        private AutoCADConfigurations _acadConfigs;
        [DataMember(Order = 4)]
        public AutoCADConfigurations AutoCADConfigs
        {
            get { return (_acadConfigs); }
            set
            {
                // The collection types inherit reference Equals, so assigning a different list
                // instance always counts as a change.
                if (Equals(_acadConfigs, value))
                    return;

                _acadConfigs = value;
                IsChanged = true;
                RaisePropertyChanged(PropertyChangeArgs.AutoCADConfigs);
            }
        }

        private bool _useDVDMode;
        [DataMember(Order = 5)]
        public bool UseDVDMode
        {
            get { return _useDVDMode; }
            set
            {
                if (_useDVDMode == value)
                {
                    return;
                }

                _useDVDMode = value;
                IsChanged = true;
                // Keeps NotUseDVDMode as the inverse, but only on an actual change.
                // LoadConfiguration sets it explicitly for the case where the value never changes.
                OnUseDVDModeChanged();
                RaisePropertyChanged(PropertyChangeArgs.UseDVDMode);
            }
        }

        private string _dvdLocation;
        [DataMember(Order = 6)]
        public string DvdLocation
        {
            get { return _dvdLocation; }
            set
            {
                if (string.Equals(_dvdLocation, value, StringComparison.Ordinal))
                    return;

                _dvdLocation = value;
                IsChanged = true;
                RaisePropertyChanged(PropertyChangeArgs.DvdLocation);
            }
        }

        private bool _notUseDVDMode;
        /// <summary>
        /// Not a DataMember, so it is never saved; it only mirrors UseDVDMode.
        /// </summary>
        public bool NotUseDVDMode
        {
            get { return _notUseDVDMode; }
            set
            {
                if (_notUseDVDMode == value)
                {
                    return;
                }

                _notUseDVDMode = value;
                IsChanged = true;
                RaisePropertyChanged(PropertyChangeArgs.NotUseDVDMode);
            }
        }

        /// <summary>
        /// Lazy: each enumeration walks Libraries as it stands at that moment.
        /// </summary>
        public IEnumerable<FurnitureLibraryConfiguration> LibraryConfigurations
        {
            get
            {
                foreach (FurnitureLibraryConfiguration cfg in Libraries)
                {
                    yield return (cfg);
                }
            }
        }

        private void OnUseDVDModeChanged()
        {
            NotUseDVDMode = !UseDVDMode;
        }

        /// <summary>
        /// Sums what the next download run will fetch, counting only libraries whose status starts
        /// with Will or Update. Example: with FileSize2D 10, FileSizeSIF 1 and FileSize3D 20 plus
        /// Include3D, a pre-download library adds 31. An on-demand library adds only the SIF size,
        /// 1, because its drawings are fetched one at a time later.
        /// </summary>
        public double TotalDownloadSize
        {
            get
            {
                double total_sz = 0;

                foreach (FurnitureLibraryConfiguration cfg in Libraries)
                {
                    if (cfg.LoadMode == DownloadMode.PreDownload && !string.IsNullOrEmpty(cfg.status))
                    {
                        if (cfg.status.StartsWith("Will") || cfg.status.StartsWith("Update"))
                        {
                            total_sz += cfg.FileSize2D + FurnitureLibraryConfiguration.FileSizeSIF;

                            if (cfg.Include3D)
                            {
                                total_sz += cfg.FileSize3D;
                            }
                        }
                    }
                    else if (cfg.LoadMode == DownloadMode.OnDemandDownload && !string.IsNullOrEmpty(cfg.status))
                    {
                        if (cfg.status.StartsWith("Will") || cfg.status.StartsWith("Update"))
                        {
                            total_sz += FurnitureLibraryConfiguration.FileSizeSIF;
                        }
                    }

                }

                return (total_sz);
            }
        }

        /// <summary>
        /// Each archive name is the catalog code plus a fixed suffix, inside LocalLibraryLocation;
        /// code ABC gives ABCsif.zip, ABC2d.zip and ABC3d.zip.
        /// </summary>
        public string GetSifFileName(string CatCode)
        {
            return (Path.Combine(LocalLibraryLocation, string.Format("{0}sif.zip", CatCode)));
        }

        public string Get2dFileName(string CatCode)
        {
            return (Path.Combine(LocalLibraryLocation, string.Format("{0}2d.zip", CatCode)));
        }

        public string Get3dFileName(string CatCode)
        {
            return (Path.Combine(LocalLibraryLocation, string.Format("{0}3d.zip", CatCode)));
        }

        /// <summary>
        /// The returned SIFData holds the archive open, so the caller owns it and must dispose it.
        /// A missing file gives an instance whose IsValid is false.
        /// </summary>
        public SIFData GetSIFData(string CatCode)
        {
            return (new SIFData(this.GetSifFileName(CatCode), CatCode));
        }

        /// <summary>
        /// Null, empty or missing paths are ignored, so callers can pass a file that may not exist.
        /// </summary>
        public static void CleanTemp(string file)
        {
            if (string.IsNullOrEmpty(file)) return;

            if (File.Exists(file))
                File.Delete(file);
        }

        /// <summary>
        /// Deletes only files directly in TempLocation; subfolders and their contents are left.
        /// </summary>
        public void CleanTemp()
        {
            if (!Directory.Exists(TempLocation))
                return;

            foreach (string file in Directory.GetFiles(TempLocation))
                File.Delete(file);
        }

        /// <summary>
        /// Accepts only a plain file name that stays inside the temp folder. ..\x.zip resolves
        /// outside the base, and a\b.dwg resolves inside but its file name b.dwg differs, so both
        /// throw ArgumentException. The separator added to baseDir stops a sibling such as Temp2
        /// from passing the prefix test for Temp. An empty TempLocation is checked against the
        /// current directory, and the path returned is the unresolved combination.
        /// </summary>
        private string GetTempFilePath(string fileName)
        {
            string baseDir = Path.GetFullPath(string.IsNullOrEmpty(TempLocation) ? "." : TempLocation);
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                baseDir += Path.DirectorySeparatorChar;

            string full = Path.GetFullPath(Path.Combine(baseDir, fileName));
            if (!full.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase) || Path.GetFileName(full) != fileName)
                throw new ArgumentException("Invalid drawing name: " + fileName);

            return Path.Combine(TempLocation ?? string.Empty, fileName);
        }

        /// <summary>
        /// Raised for async downloads only; it runs the callbacks that LoadDrawingAsync handed on
        /// with that download.
        /// </summary>
        private void client_DownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            // UserState is the pair LoadDrawingAsync passed to DownloadFileAsync: Item1 runs on
            // success, and Item2 receives the error text on failure or cancellation.
            Tuple<Action, Action<string>> callbacks = (Tuple<Action, Action<string>>)e.UserState;

            if (e.Cancelled || e.Error != null)
            {
                callbacks.Item2(e.Error.ToString());
                return;
            }

            callbacks.Item1();
        }


        /// <summary>
        /// Ensures that zipfn contains dname.dwg, downloading it when absent; dziploc is resolved
        /// against baseuri. Returns true when the entry is present afterwards. Returns false when
        /// the library is not on-demand, dname is empty, the download fails or the downloaded zip
        /// is empty.
        /// </summary>
        private bool LoadDrawing(string dname, string zipfn, string dziploc, FurnitureLibraryConfiguration fcfg)
        {
            if (fcfg.LoadMode != DownloadMode.OnDemandDownload)
                return (false);

            if (string.IsNullOrEmpty(dname))
            {
                MessageBox.Show("There is no graphic available for this part, there is nothing to insert.", "Renlelia EVDERIA");
                return (false);
            }

            // An empty archive is written first so that ZipFile.Read below has something to open.
            if (!File.Exists(zipfn))
            {
                using (ZipFile zip = new ZipFile())
                {
                    zip.Save(zipfn);
                }
            }

            using (ZipFile zip = ZipFile.Read(zipfn))
            {
                // The drawing is already cached from an earlier call, so no download is needed.
                if (zip.ContainsEntry(dname + ".dwg"))
                {
                    return (true);
                }

                string zpath = GetTempFilePath(dname + ".zip");
                Uri fileuri = new Uri(baseuri, new Uri(dziploc, UriKind.Relative));

                try
                {
                    // Synchronous, so this blocks until the whole zip is on disk. The callers wait
                    // out any async download first, because the client runs only one operation at
                    // a time.
                    client.DownloadFile(fileuri, zpath);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("There was a problem downloading the file.\r\n" + ex.Message, "Renlelia EVDERIA");

                    return (false);
                }


                using (ZipFile tmpzfile = ZipFile.Read(zpath))
                {
                    if (tmpzfile.Count == 0)
                    {
                        MessageBox.Show("There was a problem downloading the file, there is nothing to insert.", "Renlelia EVDERIA");
                        return (false);
                    }

                    ZipEntry ze = tmpzfile[dname + ".dwg"];

                    // A stream entry is read when the archive is saved, so Save has to run while
                    // this reader is still open.
                    using (Ionic.Crc.CrcCalculatorStream s = ze.OpenReader())
                    {
                        zip.AddEntry(ze.FileName, s);

                        zip.Save(zipfn);
                    }
                }

                // Runs after the tmpzfile block has closed the downloaded zip, so the file can be
                // deleted.
                CleanTemp(zpath);
            }

            return (true);

        }


        /// <summary>
        /// Same steps as LoadDrawing, but it returns at once and the copy happens in the completion
        /// callback. The callbacks go with the download, so a later call cannot replace them.
        /// </summary>
        private void LoadDrawingAsync(string dname, string zipfn, string dziploc, FurnitureLibraryConfiguration fcfg)
        {
            if (fcfg.LoadMode != DownloadMode.OnDemandDownload)
                return;

            if (string.IsNullOrEmpty(dname))
            {
                MessageBox.Show("There is no graphic available for this part, there is nothing to insert.", "Renlelia EVDERIA");
                return;
            }

            if (!File.Exists(zipfn))
            {
                using (ZipFile zip = new ZipFile())
                {
                    zip.Save(zipfn);
                }
            }

            using (ZipFile zip = ZipFile.Read(zipfn))
            {
                if (zip.ContainsEntry(dname + ".dwg"))
                {
                    return;
                }

                string zpath = GetTempFilePath(dname + ".zip");
                Uri fileuri = new Uri(baseuri, new Uri(dziploc, UriKind.Relative));

                try
                {
                    // The outer archive handle is disposed when this method returns, long before
                    // the download ends, so the callback reopens zipfn itself.
                    Action oncompletion = () =>
                    {
                        using (ZipFile tmpzfile = ZipFile.Read(zpath))
                        {
                            if (tmpzfile.Count == 0)
                            {
                                MessageBox.Show("There was a problem downloading the file the 3D part is not available.", "Renlelia EVDERIA");
                                return;
                            }

                            ZipEntry ze = tmpzfile[dname + ".dwg"];

                            using (ZipFile target = ZipFile.Read(zipfn))
                            using (Ionic.Crc.CrcCalculatorStream s = ze.OpenReader())
                            {
                                target.AddEntry(ze.FileName, s);

                                target.Save(zipfn);
                            }
                        }

                        // Runs after both archives are closed, so the temp zip can be deleted.
                        CleanTemp(zpath);
                    };

                    Action<string> onfail = (msg) =>
                    {
                        MessageBox.Show("Could not download file.\r\n" + msg, "Renlelia EVDERIA");
                    };

                    // Returns as soon as the download starts. client.IsBusy stays true until it
                    // completes, and the next Get2dDrawing or Get3dDrawing waits for that.
                    client.DownloadFileAsync(fileuri, zpath, Tuple.Create(oncompletion, onfail));
                }
                catch (Exception ex)
                {
                    MessageBox.Show("There was a problem downloading the file.\r\n" + ex.Message, "Renlelia EVDERIA");

                    // Breaks only when a debugger is attached; otherwise the message box is the
                    // only sign of the failure.
                    if (System.Diagnostics.Debugger.IsAttached)
                        System.Diagnostics.Debugger.Break();
                    return;
                }

            }
        }


        /// <summary>
        /// Returns the path of dname.dwg extracted to TempLocation, or null when on-demand loading
        /// fails or the local archive lacks it. In on-demand mode it also starts fetching the
        /// matching 3D drawing in the background, so a later Get3dDrawing finds it locally.
        /// </summary>
        public string Get2dDrawing(string dname, string dname3d, string CatCode)
        {
            // GetTempFilePath also validates dname here, so a bad name throws before any download.
            // Deleting the old extracted copy lets Extract below write the file afresh.
            CleanTemp(GetTempFilePath(dname + ".dwg"));

            // Polls every 100 ms until a background download started by an earlier call finishes,
            // since the single WebClient cannot start a second operation while busy. The calling
            // thread is blocked meanwhile.
            while (client.IsBusy)
            {
                System.Threading.Thread.Sleep(100);
            }

            FurnitureLibraryConfiguration fcfg = GetLibrary(CatCode);

            string zpath2d = Get2dFileName(CatCode);
            string filepath;

            // On demand: fetch the 2D drawing if it is not cached, extract it, then prefetch the
            // 3D drawing. Otherwise the archive must already hold the drawing, and a missing entry
            // returns null.
            if (fcfg.LoadMode == DownloadMode.OnDemandDownload)
            {
                if (!LoadDrawing(dname, zpath2d, string.Format(@"{0}2d/{1}.zip", CatCode, dname), fcfg))
                    return (null);

                using (ZipFile zip = ZipFile.Read(zpath2d))
                {
                    zip[dname + ".dwg"].Extract(TempLocation);

                    if (!string.IsNullOrEmpty(dname3d))
                    {
                        // Started after the 2D extract, so the path returned does not wait for
                        // this download.
                        LoadDrawingAsync(dname3d, Get3dFileName(CatCode), string.Format(@"{0}3d/{1}.zip", CatCode, dname3d), fcfg);
                    }

                    filepath = Path.Combine(TempLocation, dname + ".dwg");
                }
            }
            else
            {
                using (ZipFile zip = ZipFile.Read(zpath2d))
                {
                    if (zip[dname + ".dwg"] == null)
                        return (null);

                    zip[dname + ".dwg"].Extract(TempLocation);

                    filepath = Path.Combine(TempLocation, dname + ".dwg");
                }
            }

            return (filepath);

        }

        /// <summary>
        /// Mirrors Get2dDrawing for the 3D archive: it returns dname3d.dwg in TempLocation and
        /// prefetches the 2D drawing dname in the background. Both temp names are validated and
        /// cleared first.
        /// </summary>
        public string Get3dDrawing(string dname, string dname3d, string CatCode)
        {
            CleanTemp(GetTempFilePath(dname + ".dwg"));
            CleanTemp(GetTempFilePath(dname3d + ".dwg"));


            while (client.IsBusy)
            {
                System.Threading.Thread.Sleep(100);
            }

            FurnitureLibraryConfiguration fcfg = GetLibrary(CatCode);

            string zpath = Get3dFileName(CatCode);
            string filepath;

            if (fcfg.LoadMode == DownloadMode.OnDemandDownload)
            {
                if (!LoadDrawing(dname3d, zpath, string.Format(@"{0}3d/{1}.zip", CatCode, dname3d), fcfg))
                    return (null);

                using (ZipFile zip = ZipFile.Read(zpath))
                {
                    zip[dname3d + ".dwg"].Extract(TempLocation);

                    if (!string.IsNullOrEmpty(dname))
                    {
                        LoadDrawingAsync(dname, Get2dFileName(CatCode), string.Format(@"{0}2d/{1}.zip", CatCode, dname), fcfg);
                    }

                    filepath = Path.Combine(TempLocation, dname3d + ".dwg");
                }
            }
            else
            {
                using (ZipFile zip = ZipFile.Read(zpath))
                {
                    if (zip[dname3d + ".dwg"] == null)
                        return (null);

                    zip[dname3d + ".dwg"].Extract(TempLocation);

                    filepath = Path.Combine(TempLocation, dname3d + ".dwg");
                }
            }

            return (filepath);

        }
        /// <summary>
        /// Passes LocalLibraryLocation to each library's GetStatus; Merge calls this after updating
        /// the list.
        /// </summary>
        public void GetStatus()
        {
            foreach (FurnitureLibraryConfiguration flc in Libraries)
            {
                flc.GetStatus(LocalLibraryLocation);
            }
        }

        /// <summary>
        /// Creates the settings, catalog and temp folders, then serializes. Every exported type in
        /// this assembly that carries DataContract is passed as a known type. The XML is written
        /// indented to memory, then reloaded as an XElement and saved to cfgPath.
        /// </summary>
        public virtual void Write()
        {
            string dir = Path.GetDirectoryName(cfgPath);

            if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);

            if (!Directory.Exists(LocalLibraryLocation))
                Directory.CreateDirectory(LocalLibraryLocation);

            if (!Directory.Exists(TempLocation))
                Directory.CreateDirectory(TempLocation);

            List<Type> t = new List<Type>();

            foreach (Type type in this.GetType().Assembly.GetExportedTypes())
            {
                if (type.GetCustomAttributes(typeof(DataContractAttribute), true).Length > 0)
                {
                    t.Add(type);
                }
            }

            using (MemoryStream ms = new MemoryStream())
            {
                using (XmlTextWriter xw = new XmlTextWriter(ms, Encoding.UTF8))
                {
                    DataContractSerializer s = new DataContractSerializer(this.GetType(), t);
                    xw.Formatting = Formatting.Indented;
                    s.WriteObject(xw, this);
                    xw.Flush();
                    // Rewound so that the reader starts at the beginning of what was just written.
                    ms.Position = 0;

                    XElement xml = XElement.Load(new XmlTextReader(ms));
                    xml.Save(cfgPath);
                }
            }
        }

        public static EVDERIAConfiguration LoadConfiguration()
        {
            return (EVDERIAConfiguration.LoadConfiguration(EVDERIAConfiguration.cfgPath));
        }

        /// <summary>
        /// A missing file yields defaults rather than an error. A file that is present but not
        /// valid XML makes ReadObject throw.
        /// </summary>
        public static EVDERIAConfiguration LoadConfiguration(string pCfgPath)
        {
            EVDERIAConfiguration cfg = null;

            if (File.Exists(pCfgPath))
            {
                List<Type> t = new List<Type>();

                foreach (Type type in Assembly.GetExecutingAssembly().GetExportedTypes())
                {
                    if (type.GetCustomAttributes(typeof(DataContractAttribute), true).Length > 0)
                    {
                        t.Add(type);
                    }
                }

                using (FileStream fs = File.Open(pCfgPath, FileMode.Open, FileAccess.Read))
                {
                    DataContractSerializer s = new DataContractSerializer(typeof(EVDERIAConfiguration), t);
                    cfg = s.ReadObject(fs) as EVDERIAConfiguration;
                }
            }
            else
            {
                cfg = new EVDERIAConfiguration();
            }

            // Covers a saved file that lacks this element, since the deserializer does not run the
            // constructor that would create the list.
            if (cfg.AutoCADConfigs == null)
                cfg.AutoCADConfigs = new AutoCADConfigurations();

            // Gathers every product found in this scan; the pass below uses it to drop saved
            // entries that are no longer installed.
            AutoCADConfigurations installedAcad = new AutoCADConfigurations();

            // Any registry error, including a missing base key, ends the scan silently with what
            // was gathered so far. Products not yet reached are then removed below.
            try
            {
                RegistryKey key1 = Registry.LocalMachine.OpenSubKey(AutoCADConfiguration.basekey);

                foreach (string key1name in key1.GetSubKeyNames())
                {
                    // Key names look like "R19.1". Versions below 18, and names that do not parse,
                    // are skipped.
                    double version;
                    if (double.TryParse(key1name.Substring(1), NumberStyles.Float, CultureInfo.InvariantCulture, out version) && version >= 18.0)
                    {
                        RegistryKey key2 = key1.OpenSubKey(key1name);

                        foreach (string key2name in key2.GetSubKeyNames())
                        {
                            // Products whose ProductName is missing or empty are skipped.
                            AutoCADConfiguration acad = new AutoCADConfiguration(key1name, key2name, key2);

                            if (!string.IsNullOrEmpty(acad.Description))
                            {
                                installedAcad.Add(acad);

                                // Equality ignores AutoLoad, so a product that is already saved
                                // keeps its saved flags and the new object is dropped.
                                if (!cfg.HasAutoCADConfig(acad))
                                    cfg.AutoCADConfigs.Add(acad);
                            }
                        }

                        key2.Close();
                    }
                }

                key1.Close();
            }
            catch (Exception)
            {
            }

            // Removal is deferred to a second list because removing from the collection while
            // enumerating it throws InvalidOperationException.
            AutoCADConfigurations toRemove = new AutoCADConfigurations();

            foreach (AutoCADConfiguration acad in cfg.AutoCADConfigs)
            {
                bool found = false;

                foreach (AutoCADConfiguration iacad in installedAcad)
                {
                    if (acad == iacad)
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                    toRemove.Add(acad);
            }

            foreach (AutoCADConfiguration acad in toRemove)
            {
                cfg.AutoCADConfigs.Remove(acad);
            }

            // Set explicitly because the UseDVDMode setter updates it only on a change, and a
            // saved false never changes the default.
            cfg.NotUseDVDMode = !cfg.UseDVDMode;

            // Needed on both paths: a deserialized instance has no client yet, and this also
            // normalizes the locations and sets baseuri from the loaded values.
            cfg.SetupWebClient();
            return (cfg);
        }

        /// <summary>
        /// Uses the == operator, so matching Version, Description and ProductKey is enough.
        /// </summary>
        public bool HasAutoCADConfig(AutoCADConfiguration acfg)
        {
            foreach (AutoCADConfiguration a in AutoCADConfigs)
            {
                if (a == acfg)
                    return (true);
            }

            return (false);
        }

        /// <summary>
        /// Version must match exactly, while productkeyRegLoc is compared with regloc ignoring
        /// case. Returns the first match, or null.
        /// </summary>
        public AutoCADConfiguration GetAutoCADConfig(string version, string productkeyRegLoc)
        {
            foreach (AutoCADConfiguration a in AutoCADConfigs)
            {
                if (a.Version == version && string.Compare(a.regloc, productkeyRegLoc, true) == 0)
                {
                    return (a);
                }
            }

            return (null);
        }

        /// <summary>
        /// Returns true when any local library's PublicationDate differs from the master's, in
        /// either direction. The master date is kept in newPublicationDate, and sizes and
        /// description are overwritten. baseuri is not recomputed here for the new
        /// WebLibraryLocation.
        /// </summary>
        public bool Merge(MasterEVDERIAConfiguration mfslcfg)
        {
            bool update_available = false;

            WebLibraryLocation = mfslcfg.WebLibraryLocation;
            DownloadTestFile = mfslcfg.DownloadTestFile;

            foreach (FurnitureLibraryConfiguration lib in Libraries)
            {
                FurnitureLibraryConfiguration mlib = mfslcfg.GetLibrary(lib.CatalogCode);

                if (mlib != null)
                {

                    if (lib.PublicationDate != mlib.PublicationDate)
                    {
                        lib.newPublicationDate = mlib.PublicationDate;
                        update_available = true;
                    }

                    lib.FileSize2D = mlib.FileSize2D;
                    lib.FileSize3D = mlib.FileSize3D;
                    lib.Description = mlib.Description;
                }
            }

            // Libraries are added only when the local list is empty or shorter than the master
            // list. In the shorter case, master libraries whose CatalogCode is not yet present are
            // added. The master's own objects go into Libraries.
            if (Libraries.Count == 0)
            {
                foreach (FurnitureLibraryConfiguration mlib in mfslcfg.Libraries)
                {
                    Libraries.Add(mlib);
                }
            }
            else if (Libraries.Count < mfslcfg.Libraries.Count)
            {
                foreach (FurnitureLibraryConfiguration mlib in mfslcfg.Libraries)
                {
                    if (GetLibrary(mlib.CatalogCode) == null)
                    {
                        Libraries.Add(mlib);
                    }
                }

            }

            GetStatus();

            return (update_available);
        }
    }
}

/*
 * Keeps per-user settings for catalog libraries, reads and writes them as XML through
 * DataContractSerializer, and fetches catalog drawings into per-catalog zip archives under
 * LocalLibraryLocation. LoadConfiguration reads the file or builds defaults, reconciles
 * AutoCADConfigs with the registry and calls SetupWebClient, which creates the folders and the
 * WebClient and sets the static baseuri. Get2dDrawing and Get3dDrawing fetch the requested drawing
 * synchronously through LoadDrawing and start the companion drawing through LoadDrawingAsync. They
 * then extract the entry to TempLocation and pass it to ProcessFile. Merge pulls web location,
 * sizes and new libraries from a master configuration, and Write saves everything to cfgPath.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml;
using System.ComponentModel;
using System.Globalization;

using System.Net;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Reflection;
using System.Linq;
using Ionic.Zip;
using WW.Cad.Model;
using WW.Cad.Model.Entities;
using WW.Cad.IO;
using Microsoft.Win32;
using BeldaLin;

namespace EVDERIADataManager
{
    /// <summary>
    /// Each persisted setter compares with the current value and, only on a difference, sets
    /// IsChanged and raises PropertyChanged. DataMember orders 1 to 6 fix the element order in the
    /// XML; NotUseDVDMode is not serialized and is derived from UseDVDMode.
    /// </summary>
    [DataContract]
    public class EVDERIAConfiguration: MasterEVDERIAConfiguration, INotifyPropertyChanged
    {
        /// <summary>
        /// Default settings file, read by the parameterless LoadConfiguration. Write always saves
        /// here, even when the object was loaded from another path.
        /// </summary>
        public static string cfgPath = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Renlelia\\EVDERIA\\EVDERIAConfiguration.xml");
        /// <summary>
        /// Static, so it is shared by every instance; SetupWebClient and ResetBaseuri overwrite it.
        /// Relative archive paths are resolved against it, so it must end in a separator; otherwise
        /// URI resolution replaces its last segment instead of extending it.
        /// </summary>
        static Uri baseuri = null;
        /// <summary>
        /// One client per instance, and it runs one operation at a time, which is why the drawing
        /// getters wait on IsBusy before starting a download.
        /// </summary>
        private WebClient client;
        /// <summary>
        /// Dirty flag, set to true by every persisted setter.
        /// </summary>
        bool isChanged = false;

        /// <summary>
        /// Raises PropertyChanged only when the flag actually flips, so repeated edits notify once.
        /// </summary>
        public bool IsChanged
        {
            get { return isChanged; }
            set
            {
                if (isChanged != value)
                {
                    isChanged = value;
                    OnPropertyChanged("IsChanged");
                }
            }
        }

        bool alwaysShowStartFirst;
        string localLibraryLocation;
        string tempLocation;
        /// <summary>
        /// Constructed instances get a fresh collection; LoadConfiguration replaces a null left by
        /// deserialization.
        /// </summary>
        AutoCADConfigurations autoCADConfigs = null;
        bool useDVDMode;
        string dvdLocation = "";
        /// <summary>
        /// Mirror of UseDVDMode kept by OnUseDVDModeChanged and recomputed at the end of
        /// LoadConfiguration, since it is not serialized.
        /// </summary>
        bool notUseDVDMode;

        /// <summary>
        /// Must run before any download, because it creates client and sets baseuri. Each call
        /// makes a new WebClient with the completion handler attached.
        /// </summary>
        private void SetupWebClient()
        {
            if (!Directory.Exists(LocalLibraryLocation))
            {
                Directory.CreateDirectory(LocalLibraryLocation);
            }

            if (!Directory.Exists(TempLocation))
            {
                Directory.CreateDirectory(TempLocation);
            }

            client = new WebClient();
            client.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(client_DownloadFileCompleted);
            // The test is case-insensitive and also matches "https", which gets "/". Any other
            // location, such as a drive or share path, gets "\\".
            if (WebLibraryLocation.ToUpper().StartsWith("HTTP"))
            {
                if (!WebLibraryLocation.EndsWith("/")) WebLibraryLocation += "/";
            }
            else
            {
                if (!WebLibraryLocation.EndsWith("\\")) WebLibraryLocation += "\\";
            }

            // The DVD folder is used only when the mode is on, a path is set and the folder
            // exists. Otherwise it falls back to the web location without a message.
            if (UseDVDMode && !string.IsNullOrEmpty(DvdLocation) && Directory.Exists(DvdLocation))
            {
                // Appending through the property raises IsChanged, so preparing the path marks the
                // settings dirty.
                if (!DvdLocation.EndsWith("\\")) DvdLocation += "\\";
                baseuri = new Uri(DvdLocation);
            }
            else
            {
                baseuri = new Uri(WebLibraryLocation);
            }
        }

        /// <summary>
        /// When DvdLocation is empty, this returns the web location without checking UseDVDMode.
        /// The web location gets a trailing separator, as in SetupWebClient, if it has none.
        /// </summary>
        public Uri ResetBaseuri()
        {
            // Unlike SetupWebClient, this creates no folders or client; it only recomputes baseuri
            // and returns it.
            if (!WebLibraryLocation.EndsWith("/") && !WebLibraryLocation.EndsWith("\\"))
                WebLibraryLocation += WebLibraryLocation.ToUpper().StartsWith("HTTP") ? "/" : "\\";
            if (string.IsNullOrEmpty(DvdLocation))
            {
                baseuri = new Uri(WebLibraryLocation);
                return baseuri;
            }
            // The backslash is appended before UseDVDMode is checked, so DvdLocation is normalized
            // and IsChanged set even when DVD mode is off.
            if (!DvdLocation.EndsWith("\\")) DvdLocation += "\\";
            if (UseDVDMode && !string.IsNullOrEmpty(DvdLocation) && Directory.Exists(DvdLocation))
            {
                baseuri = new Uri(DvdLocation);
            }
            else
            {
                baseuri = new Uri(WebLibraryLocation);
            }
            return baseuri;
        }
        

        Queue<string> fileQueue = new Queue<string>();
        
        /// <summary>
        /// Each location setter sees a null field, so a new instance starts with IsChanged true.
        /// Since useDVDMode is already false, the UseDVDMode assignment raises nothing.
        /// </summary>
        public EVDERIAConfiguration()
        {
            LocalLibraryLocation = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Renlelia\\EVDERIA\\Catalogs");
            TempLocation = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Renlelia\\EVDERIA\\Temp");
            AlwaysShowStartFirst = true;
            AutoCADConfigs = new AutoCADConfigurations();
            UseDVDMode = false;
            // Runs last because it creates the folders named by the locations just assigned.
            SetupWebClient();
        }

        /// <summary>
        /// The comparison is ordinal, so a change only in letter case still counts as a change.
        /// GetSifFileName, Get2dFileName and Get3dFileName all build paths from this folder.
        /// </summary>
        [DataMember(Order = 1)]
        public string LocalLibraryLocation
        {
            get
            {
                return localLibraryLocation;
            }
            set
            {
                if (!String.Equals(localLibraryLocation, value, StringComparison.Ordinal))
                {
                    localLibraryLocation = value;
                    IsChanged = true;
                    OnPropertyChanged("LocalLibraryLocation");
                }
            }
        }

        [DataMember(Order = 2)]
        public string TempLocation
        {
            get
            {
                return tempLocation;
            }
            set
            {
                if (!String.Equals(tempLocation, value, StringComparison.Ordinal))
                {
                    tempLocation = value;
                    IsChanged = true;
                    OnPropertyChanged("TempLocation");
                }
            }
        }

        [DataMember(Order = 3)]
        public bool AlwaysShowStartFirst
        {
            get { return alwaysShowStartFirst; }
            set
            {
                if (alwaysShowStartFirst != value)
                {
                    alwaysShowStartFirst = value;
                    IsChanged = true;
                    OnPropertyChanged("AlwaysShowStartFirst");
                }
            }
        }

        [DataMember(Order = 4)]
        public AutoCADConfigurations AutoCADConfigs
        {
            get { return autoCADConfigs; }
            set
            {
                if (autoCADConfigs != value)
                {
                    autoCADConfigs = value;
                    IsChanged = true;
                    OnPropertyChanged("AutoCADConfigs");
                }
            }
        }

        /// <summary>
        /// OnUseDVDModeChanged runs before PropertyChanged, so listeners already see NotUseDVDMode
        /// updated. baseuri is not recomputed here; ResetBaseuri or SetupWebClient must be called
        /// to switch the download source.
        /// </summary>
        [DataMember(Order = 5)]
        public bool UseDVDMode
        {
            get { return useDVDMode; }
            set
            {
                if (useDVDMode != value)
                {
                    useDVDMode = value;
                    IsChanged = true;
                    OnUseDVDModeChanged();
                    OnPropertyChanged("UseDVDMode");
                }
            }
        }

        [DataMember(Order = 6)]
        public string DvdLocation
        {
            get { return dvdLocation; }
            set
            {
                if (!String.Equals(dvdLocation, value, StringComparison.Ordinal))
                {
                    dvdLocation = value;
                    IsChanged = true;
                    OnPropertyChanged("DvdLocation");
                }
            }
        }

        /// <summary>
        /// Setting this directly does not touch UseDVDMode; the link runs only from UseDVDMode to
        /// this property.
        /// </summary>
        public bool NotUseDVDMode
        {
            get { return notUseDVDMode; }
            set
            {
                if (notUseDVDMode != value)
                {
                    notUseDVDMode = value;
                    IsChanged = true;
                    OnPropertyChanged("NotUseDVDMode");
                }
            }
        }

        /// <summary>
        /// Yields lazily, so each enumeration reflects Libraries at the time it runs.
        /// </summary>
        public IEnumerable<FurnitureLibraryConfiguration> LibraryConfigurations 
        {
            get
            {
                foreach (FurnitureLibraryConfiguration lbc in this.Libraries)
                {
                    yield return lbc;
                }
            } 
        }

        private void OnUseDVDModeChanged()
        {
            NotUseDVDMode = !UseDVDMode;
        }

        /// <summary>
        /// Only libraries whose status begins with "Will" or "Update" count; a null, empty or other
        /// status adds nothing. Example: a PreDownload library with status "Will…", FileSize2D 10,
        /// Include3D true and FileSize3D 20 adds 10 + FileSizeSIF + 20. An OnDemandDownload library
        /// with status "Update…" adds only FileSizeSIF. Any other load mode adds nothing.
        /// </summary>
        public double TotalDownloadSize
        {
            get 
            {
                double dsize = 0;
                foreach (FurnitureLibraryConfiguration fcfg in this.Libraries)
                {
                    if (fcfg.LoadMode == DownloadMode.PreDownload && !string.IsNullOrEmpty(fcfg.status))
                    {
                        if (fcfg.status.StartsWith("Will") || fcfg.status.StartsWith("Update"))
                        {
                            dsize += fcfg.FileSize2D + FurnitureLibraryConfiguration.FileSizeSIF;
                            if (fcfg.Include3D)
                            dsize += fcfg.FileSize3D;
                        }
                    }
                    else if (fcfg.LoadMode == DownloadMode.OnDemandDownload && !string.IsNullOrEmpty(fcfg.status))
                    {
                        if (fcfg.status.StartsWith("Will") || fcfg.status.StartsWith("Update"))
                        {
                            dsize += FurnitureLibraryConfiguration.FileSizeSIF;
                        }
                    }
                }
                return dsize; 
            }
        }

        /// <summary>
        /// Example: CatCode "AB" gives "ABsif.zip" in LocalLibraryLocation; the 2D and 3D variants
        /// below give "AB2d.zip" and "AB3d.zip".
        /// </summary>
        public string GetSifFileName(string CatCode)
        {
            return Path.Combine(LocalLibraryLocation, string.Format("{0}sif.zip", CatCode));
        }

        public string Get2dFileName(string CatCode)
        {
            return Path.Combine(LocalLibraryLocation, string.Format("{0}2d.zip", CatCode));
        }

        public string Get3dFileName(string CatCode)
        {
            return Path.Combine(LocalLibraryLocation, string.Format("{0}3d.zip", CatCode));
        }

        /// <summary>
        /// Builds a new SIFData on each call from the local sif archive.
        /// </summary>
        public SIFData GetSIFData(string CatCode)
        {
            return new SIFData(GetSifFileName(CatCode), CatCode);
        }

        /// <summary>
        /// Deletes one file; a null, empty or missing path is a no-op.
        /// </summary>
        public static void CleanTemp(string file)
        {
            if ((! string.IsNullOrEmpty(file)) &&  File.Exists(file))
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// Deletes only the files directly in TempLocation, not subfolders; a missing folder is a
        /// no-op.
        /// </summary>
        public void CleanTemp()
        {
            if (! Directory.Exists(TempLocation))
            {
                return;
            }
            foreach (string file in Directory.GetFiles(TempLocation))
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// If the download was cancelled or failed, onfail receives the error text; otherwise
        /// oncompletion runs. Both come with the download, as LoadDrawingAsync handed them on.
        /// </summary>
        void client_DownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            // The cast relies on the user state that LoadDrawingAsync passes to DownloadFileAsync,
            // the only asynchronous download in this class.
            Tuple<Action, Action<string>> callbacks = (Tuple<Action, Action<string>>)e.UserState;
            if (e.Cancelled || e.Error != null)
            {
                callbacks.Item2.Invoke(e.Error.ToString());
            }else 
                callbacks.Item1.Invoke();
        }

        /// <summary>
        /// Synchronously makes sure zipfn holds dname + ".dwg". It returns true when the entry was
        /// already there or has just been downloaded and merged. It returns false outside
        /// OnDemandDownload mode, for an empty name, on a download exception or for an empty
        /// downloaded archive.
        /// </summary>
        private bool LoadDrawing(string dname, string zipfn, string dziploc, FurnitureLibraryConfiguration fcfg)
        {
            if (fcfg.LoadMode == DownloadMode.OnDemandDownload)
            {
                if (string.IsNullOrEmpty(dname))
                {
                    MessageBox.Show("There is no graphic available for this part, there is nothing to insert.","Renlelia EVDERIA");
                    return false;
                }

                // An empty archive is created first so ZipFile.Read below always has a file to
                // open; it then grows by one entry per fetched drawing.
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
                        return true;
                    }
                    string zpath = Path.Combine(TempLocation, dname + ".zip");
                    // Example: dziploc "AB2d/chair.zip" is resolved against baseuri and saved as
                    // "chair.zip" in TempLocation, and its "chair.dwg" entry is copied into the
                    // catalog's local 2D archive.
                    Uri source = new Uri(baseuri, new Uri(dziploc, UriKind.Relative));
                    try
                    {
                        // Blocks until the download finishes; any exception becomes a message box
                        // and a false result.
                        client.DownloadFile(source, zpath);
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show("There was a problem downloading the file.\r\n" + e.Message, "Renlelia EVDERIA");
                        return false;
                    }
                    using (ZipFile tempzip = ZipFile.Read(zpath))
                    {
                        if (tempzip.Count == 0)
                        {
                            MessageBox.Show("There was a problem downloading the file, there is nothing to insert.", "Renlelia EVDERIA");
                            return false;
                        }
                        ZipEntry ze = tempzip[dname + ".dwg"];
                        using (var sr = ze.OpenReader())
                        {
                            // The entry is added from an open stream, and the archive library
                            // reads that stream when saving, so Save must run before the reader
                            // and the temporary archive are disposed.
                            zip.AddEntry(ze.FileName, sr);
                            zip.Save(zipfn);
                        }
                    }
                    // The temporary download is removed once the merged archive is saved.
                    CleanTemp(zpath);
                }
                return true;
            }
            return false;
        }

        
        /// <summary>
        /// Same checks as LoadDrawing, but it starts the download and returns at once with no
        /// result. The merge happens later in the completion handler, and every outcome is reported
        /// only by message boxes.
        /// </summary>
        private void LoadDrawingAsync(string dname, string zipfn, string dziploc, FurnitureLibraryConfiguration fcfg)
        {
            if (fcfg.LoadMode == DownloadMode.OnDemandDownload)
            {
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
                    string zpath = Path.Combine(TempLocation, dname + ".zip");
                    Uri source = new Uri(baseuri, new Uri(dziploc, UriKind.Relative));
                    try
                    {
                        // oncompletion and onfail go with this download to
                        // client_DownloadFileCompleted. The completion action copies only the entry
                        // named dname + ".dwg" into the local archive, reopened since zip is
                        // disposed by then, and then deletes the temporary zip.
                        Action oncompletion = () =>
                            {
                                using (ZipFile tempzip = ZipFile.Read(zpath))
                                {
                                    if (tempzip.Count == 0)
                                    {
                                        MessageBox.Show("There was a problem downloading the file the 3D part is not available.", "Renlelia EVDERIA");
                                        return;
                                    }
                                    ZipEntry ze = tempzip[dname + ".dwg"];
                                    using (ZipFile target = ZipFile.Read(zipfn))
                                    using (var sr = ze.OpenReader())
                                    {
                                        target.AddEntry(ze.FileName, sr);
                                        target.Save(zipfn);
                                    }
                                }
                                CleanTemp(zpath);
                            };
                        Action<string> onfail = (string msg) =>
                            {
                                MessageBox.Show("Could not download file.\r\n" + msg, "Renlelia EVDERIA");
                                return;
                            };
                        // WebClient does not run two operations at once; starting one while
                        // another is pending throws, and the catch below reports it.
                        client.DownloadFileAsync(source, zpath, Tuple.Create(oncompletion, onfail));
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show("There was a problem downloading the file.\r\n" + e.Message, "Renlelia EVDERIA");
                        // Breaks into an attached debugger; without one, only the message is
                        // shown.
                        if (Debugger.IsAttached)
                            Debugger.Break();
                        return;
                    }
                }
            }
        }
 
        /// <summary>
        /// Removes every DxfText entity, collected into a list first so the model is not changed
        /// while being enumerated. Program.SaveType, matched case-sensitively, picks the output.
        /// "Dwg" overwrites the file in place and returns the same path, and "Dxf" writes a sibling
        /// .dxf and returns that path. Any other value returns null.
        /// </summary>
        private string ProcessFile(string dwgfilename)
        {
            DxfModel model = DwgReader.Read(dwgfilename);
            List<DxfText> attdef = model.Entities.OfType<DxfText>().ToList();
            foreach (DxfText atdef in attdef)
                model.Entities.Remove(atdef);
            switch (Program.SaveType)
            {
                case "Dwg":
                    DwgWriter.Write(dwgfilename, model);
                    return dwgfilename;
                case "Dxf":
                    string dxfPath = Path.Combine(Path.GetDirectoryName(dwgfilename), Path.GetFileNameWithoutExtension(dwgfilename) + ".dxf");
                    DxfWriter.Write(dxfPath, model);
                    return dxfPath;
                default:
                    return null;
            }
        }


        /// <summary>
        /// In on-demand mode, the 2D drawing is fetched if needed, then the 3D companion is
        /// requested. In any other mode, the 2D archive is expected to exist already, and a missing
        /// entry returns null.
        /// </summary>
        public string Get2dDrawing(string dname, string dname3d, string CatCode)
        {
            string tdwg =  dname + ".dwg";
            string tfile = Path.Combine(TempLocation, tdwg);
            string dxfPath = Path.Combine(TempLocation, dname + ".dxf");
            // Earlier extractions of the same name are removed so the extract below writes a fresh
            // copy.
            CleanTemp(tfile);
            CleanTemp(dxfPath);
            // Polls every 100 ms until a pending companion download and its completion handler
            // have finished with the client, blocking the calling thread meanwhile.
            while (client.IsBusy)
            {
                Thread.Sleep(100);
            }
            FurnitureLibraryConfiguration fcfg = GetLibrary(CatCode);
            string zipfn = Get2dFileName(CatCode);
            if (fcfg.LoadMode == DownloadMode.OnDemandDownload)
            {
                if (!LoadDrawing(dname, zipfn, string.Format("{0}2d/{1}.zip", CatCode, dname), fcfg))
                {
                    return null;
                }
                using (ZipFile zip = ZipFile.Read(zipfn))
                {
                    // LoadDrawing returned true, so the archive contains this entry.
                    ZipEntry ze = zip[tdwg];
                    ze.Extract(TempLocation);
                    if (!string.IsNullOrEmpty(dname3d))
                    {
                        // The 3D companion is started in the background and not awaited; the
                        // processed 2D path is returned straight away.
                        LoadDrawingAsync(dname3d, Get3dFileName(CatCode), string.Format("{0}3d/{1}.zip", CatCode, dname3d), fcfg);
                    }
                    return ProcessFile(tfile);
                }
            }
            using (ZipFile zip = ZipFile.Read(zipfn))
            {
                ZipEntry ze = zip[tdwg];
                if (ze == null)
                    return null;
                ze.Extract(TempLocation);
                return ProcessFile(tfile);
            }
        }

        /// <summary>
        /// Mirror of Get2dDrawing with the roles swapped: dname3d is fetched synchronously from the
        /// 3D archive and processed, and dname is the 2D companion fetched in the background.
        /// </summary>
        public string Get3dDrawing(string dname, string dname3d, string CatCode)
        {
            string tdwg = dname + ".dwg";
            string tdwg3d = dname3d + ".dwg";
            
            string tfile = Path.Combine(TempLocation, tdwg);
            string tfile3d = Path.Combine(TempLocation, tdwg3d);
            CleanTemp(tfile);
            CleanTemp(tfile3d);
            while (client.IsBusy)
            {
                Thread.Sleep(100);
            }

            FurnitureLibraryConfiguration fcfg = GetLibrary(CatCode);
            string zipfn = Get3dFileName(CatCode);
            if (fcfg.LoadMode == DownloadMode.OnDemandDownload)
            {
                if (!LoadDrawing(dname3d, zipfn, string.Format("{0}3d/{1}.zip", CatCode, dname3d), fcfg))
                {
                    return null;
                }
                using (ZipFile zip = ZipFile.Read(zipfn))
                {
                    ZipEntry ze = zip[dname3d + ".dwg"];
                    ze.Extract(TempLocation);
                    if (!string.IsNullOrEmpty(dname))
                    {
                        LoadDrawingAsync(dname, Get2dFileName(CatCode), string.Format("{0}2d/{1}.zip", CatCode, dname), fcfg);
                    }
                    return ProcessFile(tfile3d);
                }
            }
            using (ZipFile zip = ZipFile.Read(zipfn))
            {
                ZipEntry ze = zip[dname3d + ".dwg"];
                if (ze == null)
                    return null;
                ze.Extract(TempLocation);
                return ProcessFile(tfile3d);
            }
        }

        /// <summary>
        /// Refreshes every library against the local catalog folder; Merge calls it last so
        /// statuses reflect the merged data.
        /// </summary>
        public void GetStatus()
        {
            foreach (FurnitureLibraryConfiguration lcfg in Libraries)
            {
                lcfg.GetStatus(LocalLibraryLocation);
            }
        }

        /// <summary>
        /// Creates the settings, library and temp folders first, so a later SetupWebClient or
        /// download finds them. Every exported type marked [DataContract] in this object's
        /// assembly, including inherited attributes, is passed as a known type, so derived types
        /// held in members can be serialized.
        /// </summary>
        public virtual void Write()
        {
            string dir = Path.GetDirectoryName(cfgPath);
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            if (!Directory.Exists(LocalLibraryLocation))
            {
                Directory.CreateDirectory(LocalLibraryLocation);
            }
            if (!Directory.Exists(TempLocation))
            {
                Directory.CreateDirectory(TempLocation);
            }
            List<Type> knownTypes = new List<Type>();
            Assembly assembly = this.GetType().Assembly;
            foreach (Type type in assembly.GetExportedTypes())
            {
                object[] dataContract = type.GetCustomAttributes(typeof(DataContractAttribute), true);
                if (dataContract.Length != 0)
                    knownTypes.Add(type);
            }
            using (MemoryStream ms = new MemoryStream())
            {
                using (XmlTextWriter xmlWriter = new XmlTextWriter(ms, System.Text.Encoding.UTF8))
                {
                    DataContractSerializer serializer = new DataContractSerializer(this.GetType(), knownTypes);

                    // Pretty print the XML
                    xmlWriter.Formatting = System.Xml.Formatting.Indented;

                    serializer.WriteObject(xmlWriter, this);
                    xmlWriter.Flush();
                    // The stream is rewound so the reader starts at the serialized XML rather than
                    // at its end.
                    ms.Position = 0;
                    // Round-tripping through XElement writes the document to cfgPath, replacing
                    // any existing file.
                    System.Xml.Linq.XElement xml = System.Xml.Linq.XElement.Load(new XmlTextReader(ms));
                    xml.Save(cfgPath);
                }
            }
        }

        public static EVDERIAConfiguration LoadConfiguration()
        {
            return LoadConfiguration(cfgPath);
        }

        /// <summary>
        /// A missing file yields a default instance. Known types come from the executing assembly,
        /// whereas Write takes them from the object's runtime type's assembly.
        /// </summary>
        public static EVDERIAConfiguration LoadConfiguration(string pCfgPath)
        {
            EVDERIAConfiguration cfg = null;
            if (File.Exists(pCfgPath))
            {
                List<Type> knownTypes = new List<Type>();
                Assembly assembly = Assembly.GetExecutingAssembly();
                foreach (Type type in assembly.GetExportedTypes())
                {
                    object[] dataContract = type.GetCustomAttributes(typeof(DataContractAttribute), true);
                    if (dataContract.Length != 0)
                        knownTypes.Add(type);
                }
                using (FileStream fs = File.Open(pCfgPath, FileMode.Open, FileAccess.Read))
                {
                    DataContractSerializer serializer = new DataContractSerializer(typeof(EVDERIAConfiguration), knownTypes);
                    // DataContractSerializer does not run constructors or field initializers, so a
                    // loaded object has no client and its defaults come only from the fix-ups
                    // below and the final SetupWebClient call.
                    cfg = serializer.ReadObject(fs) as EVDERIAConfiguration;
                }
            }
            else
            {
                cfg = new EVDERIAConfiguration();
            }
            // Covers a file without this member.
            if (cfg.AutoCADConfigs == null)
                cfg.AutoCADConfigs = new AutoCADConfigurations();
            // Collects only what the registry lists now; it drives the pruning below.
            AutoCADConfigurations cfgs = new AutoCADConfigurations();
            try
            {
                // If the key is absent, OpenSubKey returns null and the exception that follows is
                // swallowed by the empty catch. That leaves cfgs empty, so the pruning removes
                // every saved entry.
                RegistryKey AcadKey = Registry.LocalMachine.OpenSubKey(AutoCADConfiguration.basekey);
                foreach (string version in AcadKey.GetSubKeyNames())
                {
                    // The first character of the subkey name is dropped before parsing, and
                    // versions below 18, or names that don't parse, are skipped.
                    double vnum;
                    // Example: a subkey "X19.1" parses as 19.1 and is kept; "X17.2" is skipped.
                    if (!double.TryParse(version.Substring(1), NumberStyles.Float, CultureInfo.InvariantCulture, out vnum) || vnum < 18)
                    {
                        continue;
                    }
                    RegistryKey vkey = AcadKey.OpenSubKey(version);
                    foreach (string lang in vkey.GetSubKeyNames())
                    {
                        // One entry per language subkey; entries with an empty Description are
                        // neither collected nor added.
                        AutoCADConfiguration acfg = new AutoCADConfiguration(version, lang, vkey);
                        if (string.IsNullOrEmpty(acfg.Description))
                        {
                            continue;
                        }
                        cfgs.Add(acfg);
                        // Only unknown entries are added, so an entry already stored keeps its
                        // saved settings.
                        if (!cfg.HasAutoCADConfig(acfg))
                        {
                            cfg.AutoCADConfigs.Add(acfg);
                        }
                    }
                    vkey.Close();
                }
                AcadKey.Close();
            }
            catch (Exception)
            {
            }

            // Saved entries with no == match in cfgs are removed. Removal is done in a second loop
            // so AutoCADConfigs is not changed while it is being enumerated.
            AutoCADConfigurations cfgs2remove = new AutoCADConfigurations();
            foreach (AutoCADConfiguration acfg in cfg.AutoCADConfigs)
            {
                bool found = false;
                foreach (AutoCADConfiguration acfg1 in cfgs)
                {
                    if (acfg == acfg1)
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    cfgs2remove.Add(acfg);
                }
            }
            foreach (AutoCADConfiguration acfg in cfgs2remove)
            {
                cfg.AutoCADConfigs.Remove(acfg);
            }
            cfg.NotUseDVDMode = !cfg.UseDVDMode;
            // Recreates the client and baseuri, which deserialization leaves unset; for a new
            // default instance this repeats the constructor's call.
            cfg.SetupWebClient();
            return cfg;
        }

        /// <summary>
        /// Linear scan using == on each stored entry.
        /// </summary>
        public bool HasAutoCADConfig(AutoCADConfiguration acfg)
        {
            foreach (AutoCADConfiguration cfg in AutoCADConfigs)
            {
                if (cfg == acfg)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Version must match exactly, while regloc is compared case-insensitively; the first match
        /// is returned, or null.
        /// </summary>
        public AutoCADConfiguration GetAutoCADConfig(string version, string productkeyRegLoc)
        {
            foreach (AutoCADConfiguration cfg in AutoCADConfigs)
            {
                if (cfg.Version == version && 0 == string.Compare(cfg.regloc, productkeyRegLoc, true))
                {
                    return cfg;
                }
            }
            return null;
        }

        /// <summary>
        /// A differing publication date is stored in newPublicationDate, not PublicationDate, and
        /// makes the result true. Sizes and description are always overwritten, and the result does
        /// not reflect added libraries. WebLibraryLocation changes here, but baseuri is not
        /// recomputed until ResetBaseuri or SetupWebClient runs.
        /// </summary>
        public bool Merge(MasterEVDERIAConfiguration mfslcfg)
        {
            bool changesIdentified = false;
            this.WebLibraryLocation = mfslcfg.WebLibraryLocation;
            this.DownloadTestFile = mfslcfg.DownloadTestFile;
            foreach (FurnitureLibraryConfiguration lcfg in Libraries)
            {
                FurnitureLibraryConfiguration lcfg1 = mfslcfg.GetLibrary(lcfg.CatalogCode);
                if (lcfg1 != null)
                {
                    if (lcfg.PublicationDate != lcfg1.PublicationDate)
                    {
                        lcfg.newPublicationDate = lcfg1.PublicationDate;
                        changesIdentified = true;
                    }
                    lcfg.FileSize2D = lcfg1.FileSize2D;
                    lcfg.FileSize3D = lcfg1.FileSize3D;
                    lcfg.Description = lcfg1.Description;
                }
            }
            // With no local libraries, all master libraries are taken. Otherwise missing codes are
            // added only when the local count is smaller, so with equal counts no new catalog is
            // added even if codes differ.
            if (Libraries.Count == 0)
            {
                foreach (FurnitureLibraryConfiguration lcfg in mfslcfg.Libraries)
                {
                    Libraries.Add(lcfg);
                }
            }
            else if (Libraries.Count < mfslcfg.Libraries.Count)
            {
                foreach (FurnitureLibraryConfiguration lcfg in mfslcfg.Libraries)
                {
                    FurnitureLibraryConfiguration lcfg1 = GetLibrary(lcfg.CatalogCode);
                    if (lcfg1 == null)
                    {
                        Libraries.Add(lcfg);
                    }
                }
            }
            GetStatus();
            return changesIdentified;
        }
    }
}

using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using EVDERIADataManager;
using System.IO;

namespace EVDERIADataManager
{
    /// <summary>
    /// Class containing all the metadata for a given FL (either installed or on the server)
    /// </summary>
    [DataContract()]
    public class FurnitureLibraryConfiguration : INotifyPropertyChanged
    {
        #region Constructors
        /// <summary>
        /// default blank constructor
        /// </summary>
        public FurnitureLibraryConfiguration()
        {
            //initialize class with default values, so that if you try to save it
            //it saves out default data instead of nulls
            LoadMode = DownloadMode.NotDownloaded;
            Include3D = false;
        }

        /// <summary>
        /// Constructor for a new FurnitureLibrary off of the server
        /// </summary>
        /// <param name="CatCode">Catalog Code</param>
        /// <param name="Desc">Human readable FL name</param>
        /// <param name="PubDate">Publication date, rest of files should look like (MM/DD/YYYY)</param>
        /// <param name="LMode">download mode, how to get the catalog, locally or on demand</param>
        /// <param name="Inc3D">Whether to download 3D files</param>
        public FurnitureLibraryConfiguration(string CatCode, string Desc,
                                        string PubDate, DownloadMode LMode,
                                        bool Inc3D)
        {
            CatalogCode = CatCode;
            Description = Desc;
            PublicationDate = PubDate;
            LoadMode = LMode;
            // Set after LoadMode on purpose. An on-demand LoadMode forces Include3D to true, and
            // this assignment then replaces that with Inc3D.
            Include3D = Inc3D;
            FileSize2D = 0f;
            FileSize3D = 0f;
            progress = 0;
            showProgress = false;
        }

        /// <summary>
        /// Constructor for an Local file 
        /// </summary>
        /// <param name="tocFile">path of the table of contents file</param>
        public FurnitureLibraryConfiguration(string tocFile)
        {
            PublicationDate = "XX/XX/XXXX";
            LoadMode = DownloadMode.NotDownloaded;
            Include3D = false;
            FileSize2D = 0.0f; FileSize3D = 0.0f;

            // The code comes from the file name, upper-cased. For example, "abc.1" gives "ABC".
            CatalogCode = Path.GetFileNameWithoutExtension(tocFile).ToUpper();

            using (StreamReader toc = new StreamReader(tocFile))
            {
                if (toc == null) return;

                string line = toc.ReadLine();
                if (string.IsNullOrEmpty(line)) return;
                line = line.Trim();

                string[] tokens = line.Split('=');  // remove header info
                // Description is the text between the first '=' and any second '='. An empty first
                // line returns early and leaves it null.
                Description = tokens[1];
            }

            progress = 0;
            showProgress = false;
        }
        #endregion

        #region Notification stuff

        /// <summary>
        /// Notification for UI updates
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = (s, e) => { };

        /// <summary>
        /// Notifies mode that the object changed
        /// </summary>
        public bool IsChanged
        {
            // Every public setter sets this to true, including progress, status and showProgress.
            // Nothing here sets it back to false.
            get { return _changed; }
            set
            {
                if (_changed == value) return;
                _changed = value;

                OnPropertyChanged("IsChanged");
            }
        }
        #endregion

        #region Class Properties

        private bool _changed = false;

        private string _catalogCode;
        private string _description;
        private string _pubDate;

        private DownloadMode _loadMode;

        private bool _include3d;

        private double _fileSize2d;
        private double _fileSize3d;

        private int _progress;
        private bool _showProgress;

        private string _newPubDate;

        private string _status;

        private bool isNotBusy;
        #endregion

        #region Property Acessor

        /// <summary>
        /// Raises notices for every file and folder name derived from the code, since those are
        /// getters.
        /// </summary>
        private string _catcode
        {
            get { return _catalogCode; }
            set
            {
                if (string.Equals(_catalogCode, value)) return;
                _catalogCode = value;

                IsChanged = true;          //set changed only for public properties.

                OnPropertyChanged("CatalogCode");
                OnPropertyChanged("Zip2DFileName");
                OnPropertyChanged("Zip3DFileName");
                OnPropertyChanged("ZipSIFFileName");
                OnPropertyChanged("Zip2DFolderName");
                OnPropertyChanged("Zip3DFolderName");
                OnPropertyChanged("TocFileName");
                OnPropertyChanged("ProductFileName");
                OnPropertyChanged("_catcode");
            }
        }

        /// <summary>
        /// gets and sets the Catalog Code for the given Furniture library.
        /// </summary>
        [DataMember(Order = 1)]
        public string CatalogCode
        {
            get
            {
                // An empty code reads back as null, not as an empty string.
                if (string.IsNullOrEmpty(_catcode)) return null;
                return _catcode.ToUpper(); 
            }
            set
            {
                // This compares the upper-cased stored code with the raw value, so "abc" over
                // "ABC" gets past here. _catcode then skips the store, but the notices below still
                // fire. A null value throws on ToUpper.
                if (string.Equals(CatalogCode, value)) return;
                _catcode = value.ToUpper();

                IsChanged = true;          //set changed only for public properties.

                OnPropertyChanged("Zip2DFileName");
                OnPropertyChanged("Zip3DFileName");
                OnPropertyChanged("ZipSIFFileName");
                OnPropertyChanged("Zip2DFolderName");
                OnPropertyChanged("Zip3DFolderName");
                OnPropertyChanged("TocFileName");
                OnPropertyChanged("ProductFileName");
                OnPropertyChanged("CatalogCode");
            }
        }

        /// <summary>
        /// gets and sets the Description of the FL
        /// </summary>
        [DataMember(Order = 2)]
        public string Description
        {
            get { return _description; }
            set
            {
                if (string.Equals(_description, value)) return;
                _description = value;

                IsChanged = true;          //set changed only for public properties.

                OnPropertyChanged("Description");
            }
        }

        /// <summary>
        /// Gets and sets the PublicationDate for the catalogue
        /// </summary>
        [DataMember(Order = 3)]
        public string PublicationDate
        {
            get { return _pubDate; }
            set
            {
                if (string.Equals(_pubDate, value)) return;
                _pubDate = value;

                IsChanged = true;          //set changed only for public properties.

                OnPropertyChanged("PublicationDate");
            }
        }

        /// <summary>
        /// Gets and sets the LoadMode for the Furniture Library Configuration
        /// </summary>
        [DataMember(Order = 4)]
        public DownloadMode LoadMode
        {
            get { return _loadMode; }
            set
            {
                if (_loadMode == value) return;
                _loadMode = value;

                IsChanged = true;          //set changed only for public properties.

                // enable3D depends on LoadMode, and OnLoadModeChanged may also switch Include3D
                // on.
                OnPropertyChanged("enable3D");
                OnLoadModeChanged();
                OnPropertyChanged("LoadMode");
            }
        }

        /// <summary>
        /// int of the size of the progress bar for loading
        /// </summary>
        public int progress
        {
            get { return _progress; }
            set
            {
                if (_progress == value) return;
                _progress = value;

                IsChanged = true;          //set changed only for public properties.

                OnPropertyChanged("progress");
            }
        }

        /// <summary>
        /// whether or not to show the progress
        /// </summary>
        public bool showProgress
        {
            get { return _showProgress; }
            set
            {
                if (_showProgress == value) return;
                _showProgress = value;

                IsChanged = true;          //set changed only for public properties.

                OnPropertyChanged("showProgress");
            }
        }

        /// <summary>
        /// New Publication Date
        /// </summary>
        public string newPublicationDate
        {
            get { return _newPubDate; }
            set
            {
                if (string.Equals(_newPubDate, value)) return;
                _newPubDate = value;

                IsChanged = true;          //set changed only for public properties.

                OnPropertyChanged("newPublicationDate");
            }
        }
        /// <summary>
        /// status text
        /// </summary>
        public string status
        {
            get { return _status; }
            set
            {
                if (string.Equals(_status, value)) return;
                _status = value;

                IsChanged = true;          //set changed only for public properties.

                OnPropertyChanged("status");
            }
        }

        /// <summary>
        /// whether the 3D files are included for the library
        /// </summary>
        [DataMember(Order = 5)]
        public bool Include3D
        {
            get { return _include3d; }
            set
            {
                if (_include3d == value) return;
                _include3d = value;

                IsChanged = true;          //set changed only for public properties.

                OnPropertyChanged("Include3D");
            }
        }

        public bool IsNotBusy
        {
            get { return isNotBusy; }
            set
            {
                if (isNotBusy == value) return;
                isNotBusy = value;

                IsChanged = true;          //set changed only for public properties.

                OnPropertyChanged("enable3D");
                OnPropertyChanged("IsNotBusy");
            }
        }

        public bool enable3D
        {
            // The 3D choice is locked while busy and for on-demand libraries, where
            // OnLoadModeChanged already forces Include3D to true.
            get { return IsNotBusy && LoadMode != DownloadMode.OnDemandDownload; }
        }

        /// <summary>
        /// Sizes are in MiB, matching the byte lengths divided by 1024*1024 in GetStatus. Only the
        /// DataMember properties, CatalogCode through FileSize3D, are persisted. Progress, status,
        /// newPublicationDate and IsNotBusy are not.
        /// </summary>
        [DataMember(Order = 6)]
        public double FileSize2D
        {
            get { return _fileSize2d; }
            set
            {
                if (_fileSize2d == value) return;
                _fileSize2d = value;
                IsChanged = true;

                OnPropertyChanged("FileSize2D");
            }
        }

        [DataMember(Order = 7)]
        public double FileSize3D
        {
            get { return _fileSize3d; }
            set
            {
                if (_fileSize3d == value) return;
                _fileSize3d = value;
                IsChanged = true;

                OnPropertyChanged("FileSize3D");
            }
        }

        /// <summary>
        /// 0.78125 MiB is 800 KiB, or 819,200 bytes, about 0.82 MB. Being static and writable, a
        /// change here applies to every configuration.
        /// </summary>
        public static double FileSizeSIF = 0.78125;           //0.82mb (0.78125MiB) as per SIF data tools reference doc

        #endregion

        #region Helper Functions

        private void OnLoadModeChanged()
        {
            if (LoadMode == DownloadMode.OnDemandDownload) Include3D = true;

        }

        /// <summary>
        /// Works out the status text from the files in libraryLocation, LoadMode, Include3D and
        /// newPublicationDate.
        /// </summary>
        public void GetStatus(string libraryLocation)
        {
            string furnZip2DFile = string.Format("{0}2d.zip", CatalogCode);
            string furnZip3DFile = string.Format("{0}3d.zip", CatalogCode);
            string furnZipSIFFile = string.Format("{0}sif.zip", CatalogCode);

            string furnZip2DFileFull = Path.Combine(libraryLocation, furnZip2DFile);
            string furnZip3DFileFull = Path.Combine(libraryLocation, furnZip3DFile);
            string furnZipSIFFileFull = Path.Combine(libraryLocation, furnZipSIFFile);

            // check for downloaded library
            if (LoadMode == DownloadMode.PreDownload)
            {
                // The expected total is 2D + SIF, plus 3D only when Include3D is set.
                double size = FileSize2D + FileSizeSIF;
                if (Include3D) size += FileSize3D;

                FileInfo fi2d = new FileInfo(furnZip2DFileFull);
                FileInfo fi3d = new FileInfo(furnZip3DFileFull);

                // The local total starts from the fixed SIF size, because the SIF archive is only
                // checked for existence, never measured.
                double localSize = FileSizeSIF;                            //Not accounted for in the larger SIF files
                if (System.IO.File.Exists(furnZip2DFileFull))               //Adding small intervals to prevent catalogs
                    localSize += (fi2d.Length / (double)(1024*1024));       //that are off by a small amount getting
                                                                            //downloaded.
                if (Include3D && System.IO.File.Exists(furnZip3DFileFull))
                    localSize += (fi3d.Length / (double)(1024 * 1024));


                if (System.IO.File.Exists(furnZip2DFileFull))
                {
                    // A required 3D archive is missing, so the size check is skipped and the
                    // status falls through to Will Download.
                    if (Include3D && !System.IO.File.Exists(furnZip3DFileFull)) { }//Keep going
                    else if (System.IO.File.Exists(furnZipSIFFileFull) &&
                        Math.Abs(size - localSize) < 0.1)//Catch issues with rounding
                    {
                        if (string.IsNullOrEmpty(newPublicationDate))
                        {
                            status = "Downloaded";
                            return;
                        }
                        else
                        {
                            // Math.Round rounds halves to even, so 12.5 shows as 12 and 13.5 as
                            // 14.
                            status = string.Format("Update Available [{0}MB]", Convert.ToInt32(Math.Round(size)));
                            return;
                        }
                    }
                }

                // Reached when the 2D archive is missing, a required 3D archive is missing, the
                // SIF archive is missing, or the sizes differ by 0.1 MiB or more.
                status = string.Format("Will Download [{0}MB]", Convert.ToInt32(Math.Round(size)));
                return;
            }
            else if (LoadMode == DownloadMode.OnDemandDownload)
            {
                // On demand, only the SIF archive decides the status; the 2D and 3D archives are
                // not looked at.
                if (System.IO.File.Exists(furnZipSIFFileFull))
                {
                    //Set Status as active if no update available
                    if (string.IsNullOrEmpty(newPublicationDate))
                    {
                        status = "Active";
                        return;
                    }

                        else
                    {
                        status = "Update Available";
                        return;
                    }
                }

                status = "Will Download Menu data";
                return;
            }

            // Any other LoadMode, such as NotDownloaded, shows an empty status.
            status = "";
            return;
        }
        #endregion

        #region Filename helper methods

        /// <summary>
        /// For code "ABC" these give "ABC2d.zip", "ABC3d.zip", "ABCsif.zip", "ABC.1" and "ABC.2".
        /// GetStatus builds the zip names inline, so the two must stay in step.
        /// </summary>
        public string Zip2DFileName { get { return string.Format("{0}2d.zip", CatalogCode); } }
        public string Zip3DFileName { get { return string.Format("{0}3d.zip", CatalogCode); } }
        public string ZipSIFFileName { get { return string.Format("{0}sif.zip", CatalogCode); } }

        public string Zip2DFolderName { get { return string.Format("{0}2d", CatalogCode); } }
        public string Zip3DFolderName { get { return string.Format("{0}3d", CatalogCode); } }

        public string TocFileName { get { return string.Format("{0}.1", CatalogCode); } }
        public string ProductFileName { get { return string.Format("{0}.2", CatalogCode); } }

        #endregion

        #region INotification overrides

        public virtual void OnPropertyChanged(string propertyName)
        {
            // Loading settings builds the object without its field initialisers, so PropertyChanged
            // can be null here.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }

    /// <summary>
    /// A collection of multiple FL configuration objects
    /// </summary>
    [CollectionDataContract(Name="Libraries" , ItemName="Library")]
    public class FurnitureLibraries : System.Collections.ObjectModel.ObservableCollection<FurnitureLibraryConfiguration>
    {
        /// <summary>
        /// Name and ItemName set the element names "Libraries" and "Library" in the serialized
        /// data, so renaming them changes the stored format.
        /// </summary>
        public FurnitureLibraries() : base() { }
    }
}

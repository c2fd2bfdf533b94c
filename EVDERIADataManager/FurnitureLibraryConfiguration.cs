/*
 * Holds one furniture library's settings and download state, and tells listeners through
 * INotifyPropertyChanged whenever a value passes its change check. Instances come from one of
 * three sources: the empty or full constructors, a table-of-contents file whose name gives the
 * catalog code and whose first line gives the description, or deserialization of the data members
 * ordered 1 to 7. Every file and folder name is derived from CatalogCode, so a code change
 * announces them all again. GetStatus compares the library's expected sizes with the zip files in
 * a given folder and writes the result into status.
 */
using System;
using System.ComponentModel;
using System.IO;

namespace EVDERIADataManager
{
    [System.Runtime.Serialization.DataContractAttribute]
    public class FurnitureLibraryConfiguration : INotifyPropertyChanged
    {
        /// <summary>
        /// Fixed size, in the same megabyte units as FileSize2D and FileSize3D, that GetStatus
        /// counts for the SIF zip on both the expected and measured sides instead of reading that
        /// file's length. It is a mutable static, so changing it affects every instance.
        /// </summary>
        public static double FileSizeSIF = 0.78125;

        /// <summary>
        /// DataContractSerializer does not run this constructor when loading, so deserialized
        /// instances keep field defaults instead of these assignments.
        /// </summary>
        public FurnitureLibraryConfiguration()
        {
            LoadMode = DownloadMode.NotDownloaded;
            Include3D = false;
        }

        /// <summary>
        /// Values go through the property setters, so a non-null CatCode is uppercased and each
        /// change sets IsChanged to true. A null CatCode compares equal to the unset code and
        /// leaves it null.
        /// </summary>
        public FurnitureLibraryConfiguration(string CatCode, string Desc, string PubDate, DownloadMode LMode,
                bool Inc3D)
        {
            CatalogCode     = CatCode;
            Description     = Desc;
            PublicationDate = PubDate;
            LoadMode        = LMode;
            Include3D       = Inc3D;
            // The sizes, progress and showProgress already hold these values on a new object, so
            // these lines raise no events.
            FileSize2D      = 0;
            FileSize3D      = 0;
            progress        = 0;
            showProgress    = false;
        }

        /// <summary>
        /// Takes the catalog code from the file name, e.g. abc.1 gives ABC, and the description
        /// from the first line of the file.
        /// </summary>
        public FurnitureLibraryConfiguration(string tocFile)
        {
            PublicationDate = "XX/XX/XXXX";
            LoadMode        = DownloadMode.NotDownloaded;
            Include3D       = false;
            FileSize2D      = 0;
            FileSize3D      = 0;
            CatalogCode     = Path.GetFileNameWithoutExtension(tocFile).ToUpper();

            using( var sr = new StreamReader( tocFile ) )
            {
                if( sr == null ) { return; }

                string line = sr.ReadLine();

                // An empty or missing first line ends the constructor here and leaves Description
                // null.
                if (string.IsNullOrEmpty( line ) ) { return; }

                line = line.Trim();

                // Only the text between the first and second '=' is kept: Name=Office Chairs gives
                // Office Chairs, and Name=A=B gives A. The value itself is not trimmed, so spaces
                // after '=' stay. A first line with no '=' yields one segment, so segments[1]
                // throws IndexOutOfRangeException.
                var segments = line.Split( '=' );

                Description = segments[1];
            }

            progress     = 0;
            showProgress = false;
        }

        /// <summary>
        /// Backing accessor for the stored code. An ordinal change stores the value as given, sets
        /// IsChanged, and announces CatalogCode, each derived file and folder name, and this
        /// accessor's own name.
        /// </summary>
        private string _catcode
        {
            get => _catalogCode;
            set
            {
                if( !string.Equals( _catalogCode, value, StringComparison.Ordinal ) )
                {
                    _catalogCode = value;
                    IsChanged = true;
                    RaisePropertyChanged(PropertyChangeArgs.CatalogCode);
                    RaisePropertyChanged(PropertyChangeArgs.Zip2DFileName);
                    RaisePropertyChanged(PropertyChangeArgs.Zip3DFileName);
                    RaisePropertyChanged(PropertyChangeArgs.ZipSIFFileName);
                    RaisePropertyChanged(PropertyChangeArgs.Zip2DFolderName);
                    RaisePropertyChanged(PropertyChangeArgs.Zip3DFolderName);
                    RaisePropertyChanged(PropertyChangeArgs.TocFileName);
                    RaisePropertyChanged(PropertyChangeArgs.ProductFileName);
                    RaisePropertyChanged(PropertyChangeArgs._catcode);
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Order = 1)]
        public string CatalogCode
        {
            get
            {
                // Empty and null both read back as null, and any stored code reads back
                // uppercased.
                if( !string.IsNullOrEmpty( _catcode ) )
                { return _catcode.ToUpper(); }
                return null;
            }
            set
            {
                // The comparison is against the uppercased current code, so setting abc while ABC
                // is stored still passes this test. In that case _catcode sees no change, but
                // IsChanged is set and the names are announced again. Once a code is stored, value
                // must not be null, since it is uppercased here.
                if( !string.Equals( CatalogCode, value, StringComparison.Ordinal ) )
                {
                    _catcode = value.ToUpper();
                    IsChanged = true;
                    RaisePropertyChanged( PropertyChangeArgs.Zip2DFileName );
                    RaisePropertyChanged( PropertyChangeArgs.Zip3DFileName );
                    RaisePropertyChanged( PropertyChangeArgs.ZipSIFFileName );
                    RaisePropertyChanged( PropertyChangeArgs.Zip2DFolderName );
                    RaisePropertyChanged( PropertyChangeArgs.Zip3DFolderName );
                    RaisePropertyChanged( PropertyChangeArgs.TocFileName );
                    RaisePropertyChanged( PropertyChangeArgs.ProductFileName );
                    RaisePropertyChanged( PropertyChangeArgs.CatalogCode );
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(Order = 2)]
        public string Description
        {
            get => _description;
            set
            {
                if( !string.Equals( _description, value, StringComparison.Ordinal ) )
                {
                    _description = value;
                    IsChanged    = true;
                    RaisePropertyChanged( PropertyChangeArgs.Description );
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(Order = 3)]
        public string PublicationDate
        {
            get => _publicationDate;
            set
            {
                if( !string.Equals( _publicationDate, value, StringComparison.Ordinal ) )
                {
                    _publicationDate = value;
                    IsChanged        = true;
                    RaisePropertyChanged( PropertyChangeArgs.PublicationDate );
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(Order = 4)]
        public DownloadMode LoadMode
        {
            get => _loadMode;
            set
            {
                // Order matters to listeners: enable3D is announced first, then switching to
                // OnDemandDownload may flip Include3D and announce it, and LoadMode itself is
                // announced last.
                if( _loadMode == value ) { return; }
                _loadMode = value;
                IsChanged = true;
                RaisePropertyChanged(PropertyChangeArgs.enable3D);
                OnLoadModeChanged();
                RaisePropertyChanged( PropertyChangeArgs.LoadMode );
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(Order = 5)]
        public bool Include3D
        {
            get => _include3D;
            set
            {
                if( _include3D == value ) { return; }
                _include3D = value;
                IsChanged  = true;
                RaisePropertyChanged( PropertyChangeArgs.Include3D );
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(Order = 6)]
        public double FileSize2D
        {
            get => _fileSize2D;
            set
            {
                // Exact double comparison: any difference, however small, counts as a change.
                if( _fileSize2D == value ) { return; }
                _fileSize2D = value;
                IsChanged   = true;
                RaisePropertyChanged( PropertyChangeArgs.FileSize2D );
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(Order = 7)]
        public double FileSize3D
        {
            get => _fileSize3D;
            set
            {
                if( _fileSize3D == value ) { return; }
                _fileSize3D = value;
                IsChanged   = true;
                RaisePropertyChanged( PropertyChangeArgs.FileSize3D );
            }
        }

        /// <summary>
        /// progress, showProgress, newPublicationDate, status and IsNotBusy are not data members,
        /// so Write does not save them, yet each still sets IsChanged.
        /// </summary>
        public int progress
        {
            get => _progress;
            set
            {
                if( _progress == value ) { return; }
                _progress = value;
                IsChanged = true;
                RaisePropertyChanged( PropertyChangeArgs.progress );
            }
        }

        public bool showProgress
        {
            get => _showProgress;
            set
            {
                if( _showProgress == value ) { return; }
                _showProgress = value;
                IsChanged     = true;
                RaisePropertyChanged( PropertyChangeArgs.showProgress );
            }
        }

        /// <summary>
        /// A non-empty value makes GetStatus report an update instead of a downloaded or active
        /// state.
        /// </summary>
        public string newPublicationDate
        {
            get => _newpublicationDate;
            set
            {
                if( !string.Equals( _newpublicationDate, value, StringComparison.Ordinal ) )
                {
                    _newpublicationDate = value;
                    IsChanged           = true;
                    RaisePropertyChanged( PropertyChangeArgs.newPublicationDate );
                }
            }
        }

        /// <summary>
        /// Written by GetStatus; because that goes through this setter, a status change also sets
        /// IsChanged.
        /// </summary>
        public string status
        {
            get => _status;
            set
            {
                if( !string.Equals( _status, value, StringComparison.Ordinal ) )
                {
                    _status   = value;
                    IsChanged = true;
                    RaisePropertyChanged( PropertyChangeArgs.status );
                }
            }
        }

        /// <summary>
        /// A new object starts with this false, so enable3D stays false until a caller sets it to
        /// true. enable3D is computed from this flag, so it is announced before IsNotBusy itself.
        /// </summary>
        public bool IsNotBusy
        {
            get => _isNotBusy;
            set
            {
                if( _isNotBusy == value ) { return; }
                _isNotBusy = value;
                IsChanged  = true;
                RaisePropertyChanged( PropertyChangeArgs.enable3D );
                RaisePropertyChanged( PropertyChangeArgs.IsNotBusy );
            }
        }

        /// <summary>
        /// True only when not busy and the mode is not OnDemandDownload; that mode also forces
        /// Include3D to true.
        /// </summary>
        public bool enable3D
        {
            get => IsNotBusy && LoadMode != DownloadMode.OnDemandDownload;
        }

        /// <summary>
        /// Leaving OnDemandDownload does not clear Include3D; it stays true until set otherwise.
        /// </summary>
        private void OnLoadModeChanged()
        {
            if( LoadMode == DownloadMode.OnDemandDownload )
            {
                Include3D = true;
            }
        }

        /// <summary>
        /// Sets status from the files found in libraryLocation; it reads the disk but changes no
        /// files. PreDownload checks the 2D zip, the 3D zip when included, the SIF zip and their
        /// sizes. OnDemandDownload checks only the SIF zip, and any other mode sets status to an
        /// empty string.
        /// </summary>
        public void GetStatus( string libraryLocation )
        {
            var zip2DPath    = Path.Combine( libraryLocation, Zip2DFileName );
            var zip3DPath    = Path.Combine( libraryLocation, Zip3DFileName );
            var zipsifPath   = Path.Combine( libraryLocation, ZipSIFFileName );

            if( LoadMode == DownloadMode.PreDownload )
            {
                // Expected size in MB: for example, FileSize2D 12.4, FileSize3D 30 and Include3D
                // true give 12.4 + 0.78125 + 30 = 43.18125.
                double totalLibSize = FileSize2D + FileSizeSIF;
                if( Include3D ) { totalLibSize += FileSize3D; }

                // Creating FileInfo for a missing path is allowed. Length is read only after
                // File.Exists confirms the file, since Length throws for a missing file.
                var f2DInfo = new FileInfo( zip2DPath );
                var f3DInfo = new FileInfo( zip3DPath );

                // Get Actual Size on Disk
                double actualSize = FileSizeSIF;
                
                // Bytes are divided by 1048576 (2^20) to get MB, so a 13002342-byte 2D zip adds
                // about 12.4. The SIF zip's length is never measured, so FileSizeSIF sits on both
                // sides and cancels out of the comparison.
                if (File.Exists(zip2DPath))
                {
                    actualSize += f2DInfo.Length / 1048576.0;
                }

                if( Include3D && File.Exists( zip3DPath ) ) 
                { actualSize += f3DInfo.Length / 1048576.0; }

                if( File.Exists( zip2DPath ) )
                {
                    // && binds tighter than ||, so the 3D zip is required only when Include3D is
                    // true. The measured total must lie within 0.1 MB of the expected one. With
                    // the example above, a 3D zip of 31457280 bytes brings the total to about
                    // 43.18125, which matches.
                    if( ( Include3D && File.Exists( zip3DPath ) || !Include3D )
                        && File.Exists( zipsifPath ) && Math.Abs( totalLibSize - actualSize ) < 0.1 )
                    {
                        if( string.IsNullOrEmpty( newPublicationDate ) )
                        {
                            status = "Downloaded";
                        }
                        else
                        {
                            // Math.Round rounds halves to even by default, so 43.18125 shows as
                            // 43MB and 42.5 would show as 42MB.
                            status =
                                $"Update Available [{Convert.ToInt32( Math.Round( totalLibSize ) )}MB]";

                        }
                    }
                    else
                    {
                        // Reached when the SIF zip or a required 3D zip is missing, or when the
                        // sizes differ by 0.1 MB or more.
                        status =
                               $"Will Download [{Convert.ToInt32( Math.Round( totalLibSize ) )}MB]";
                    }
                }
                else
                {
                    // Without the 2D zip the other files and the sizes are not compared at all.
                    status =
                           $"Will Download [{Convert.ToInt32( Math.Round( totalLibSize ) )}MB]";
                }
            }
            else
            if( LoadMode == DownloadMode.OnDemandDownload )
            {
                // Check for .sif file
                if( File.Exists( zipsifPath ) )
                {
                    // The SIF zip alone marks an on-demand library as present; its size and the 2D
                    // and 3D zips are not checked.
                    if( string.IsNullOrEmpty( newPublicationDate ) )
                    {
                        status = "Active";
                    }
                    else
                    {
                        status = "Update Available";
                    }
                }
                else
                {
                    // Mark for initial SIF download
                    status = "Will Download Menu data";
                }
            }
            else
            {
                // Covers NotDownloaded and any other mode.
                status = "";
            }
        }
        
        /// <summary>
        /// With code ABC these give ABC2d.zip, ABC3d.zip and ABCsif.zip; a null code leaves only
        /// the suffix, e.g. 2d.zip.
        /// </summary>
        public string Zip2DFileName { get => $"{CatalogCode}2d.zip"; }
        
        public string Zip3DFileName { get => $"{CatalogCode}3d.zip"; }
        
        public string ZipSIFFileName { get => $"{CatalogCode}sif.zip"; }

        /// <summary>
        /// Folder names use the same code prefix without .zip, e.g. ABC2d and ABC3d.
        /// </summary>
        public string Zip2DFolderName { get => $"{CatalogCode}2d"; }
        
        public string Zip3DFolderName { get => $"{CatalogCode}3d"; }

        /// <summary>
        /// Table of Contents File Name
        /// </summary>
        public string TocFileName { get => $"{CatalogCode}.1"; }

        /// <summary>
        /// ABC gives ABC.2, just as TocFileName gives ABC.1; the tocFile constructor turns ABC.1
        /// back into ABC by dropping the extension.
        /// </summary>
        public string ProductFileName { get => $"{CatalogCode}.2"; }
        
        #region Private Variables

        /// <summary>
        /// Initializers here are skipped when DataContractSerializer creates an instance, which
        /// leaves the same default values.
        /// </summary>
        private bool _isChanged = false;
        private string _catalogCode;
        private string _description;
        private string _publicationDate;
        private DownloadMode _loadMode;
        private bool _include3D;
        private double _fileSize2D;
        private double _fileSize3D;
        private int _progress = 0;
        private bool _showProgress = false;
        private string _newpublicationDate;
        private string _status;
        private bool _isNotBusy;

        #endregion

        #region IsChanged Property

        /// <summary>
        /// Every other setter sets this to true whenever its value check passes. Nothing in this
        /// class sets it back to false, so a caller must clear it.
        /// </summary>
        public bool IsChanged
        {
            get { return _isChanged; }
            set
            {
                if( _isChanged == value ) { return; }
                _isChanged = value;
                RaisePropertyChanged( PropertyChangeArgs.IsChanged );
            }
        }
#endregion

        /// <summary>
        /// The attribute targets the compiler-generated delegate field, so subscribers are not
        /// carried into [Serializable]-based serialization; the event is not a data member either.
        /// </summary>
        [field: NonSerialized ()]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged( PropertyChangedEventArgs eventArgs )
        {
            // Copying the delegate first means an unsubscribe after the null check cannot make the
            // call fail.
            var handler = PropertyChanged;
            if( handler != null )
            {
                handler( this, eventArgs );
            }
        }
    }
}

/*
 * Keeps one shared PropertyChangedEventArgs per property name, so the RaisePropertyChanged calls
 * in the configuration classes pass a cached object instead of allocating one each time. Each
 * string is the PropertyName that listeners receive, and in every entry it equals the field's own
 * name.
 */
namespace EVDERIADataManager
{
    using System.ComponentModel;

    [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
#pragma warning disable 169, 414
    static internal class PropertyChangeArgs
        {
            /// <summary>
            /// Raised only from the private _catcode accessor, so listeners also get a notification
            /// named after that non-public member.
            /// </summary>
            internal static readonly PropertyChangedEventArgs _catcode = new PropertyChangedEventArgs("_catcode");
            internal static readonly PropertyChangedEventArgs AlwaysShowStartFirst = new PropertyChangedEventArgs("AlwaysShowStartFirst");
            internal static readonly PropertyChangedEventArgs AutoCADConfigs = new PropertyChangedEventArgs("AutoCADConfigs");
            internal static readonly PropertyChangedEventArgs AutoLoad = new PropertyChangedEventArgs("AutoLoad");
            /// <summary>
            /// CatalogCode and the seven derived name entries (Zip2DFileName, Zip3DFileName,
            /// ZipSIFFileName, Zip2DFolderName, Zip3DFolderName, TocFileName, ProductFileName) are
            /// raised together whenever the code setter passes its check.
            /// </summary>
            internal static readonly PropertyChangedEventArgs CatalogCode = new PropertyChangedEventArgs("CatalogCode");
            internal static readonly PropertyChangedEventArgs Description = new PropertyChangedEventArgs("Description");
            internal static readonly PropertyChangedEventArgs dllName = new PropertyChangedEventArgs("dllName");
            /// <summary>
            /// Raised by MasterEVDERIAConfiguration, as are Libraries and WebLibraryLocation.
            /// </summary>
            internal static readonly PropertyChangedEventArgs DownloadTestFile = new PropertyChangedEventArgs("DownloadTestFile");
            internal static readonly PropertyChangedEventArgs DvdLocation = new PropertyChangedEventArgs("DvdLocation");
            /// <summary>
            /// enable3D has no setter. The LoadMode and IsNotBusy setters announce it because its
            /// value is computed from those two properties.
            /// </summary>
            internal static readonly PropertyChangedEventArgs enable3D = new PropertyChangedEventArgs("enable3D");
            internal static readonly PropertyChangedEventArgs FileSize2D = new PropertyChangedEventArgs("FileSize2D");
            internal static readonly PropertyChangedEventArgs FileSize3D = new PropertyChangedEventArgs("FileSize3D");
            internal static readonly PropertyChangedEventArgs Include3D = new PropertyChangedEventArgs("Include3D");
            /// <summary>
            /// IsChanged is announced only when the flag actually flips, so repeated edits raise it
            /// once until a caller clears it.
            /// </summary>
            internal static readonly PropertyChangedEventArgs IsChanged = new PropertyChangedEventArgs("IsChanged");
            internal static readonly PropertyChangedEventArgs IsNotBusy = new PropertyChangedEventArgs("IsNotBusy");
            internal static readonly PropertyChangedEventArgs Libraries = new PropertyChangedEventArgs("Libraries");
            /// <summary>
            /// The LoadMode setter raises this last, after enable3D and any Include3D change.
            /// </summary>
            internal static readonly PropertyChangedEventArgs LoadMode = new PropertyChangedEventArgs("LoadMode");
            internal static readonly PropertyChangedEventArgs LocalLibraryLocation = new PropertyChangedEventArgs("LocalLibraryLocation");
            internal static readonly PropertyChangedEventArgs newPublicationDate = new PropertyChangedEventArgs("newPublicationDate");
            internal static readonly PropertyChangedEventArgs NotUseDVDMode = new PropertyChangedEventArgs("NotUseDVDMode");
            internal static readonly PropertyChangedEventArgs ProductFileName = new PropertyChangedEventArgs("ProductFileName");
            internal static readonly PropertyChangedEventArgs ProductKey = new PropertyChangedEventArgs("ProductKey");
            internal static readonly PropertyChangedEventArgs progress = new PropertyChangedEventArgs("progress");
            internal static readonly PropertyChangedEventArgs PublicationDate = new PropertyChangedEventArgs("PublicationDate");
            internal static readonly PropertyChangedEventArgs regloc = new PropertyChangedEventArgs("regloc");
            internal static readonly PropertyChangedEventArgs ShowPaletteOnStart = new PropertyChangedEventArgs("ShowPaletteOnStart");
            internal static readonly PropertyChangedEventArgs showProgress = new PropertyChangedEventArgs("showProgress");
            /// <summary>
            /// Raised whenever status takes a new text, which includes each GetStatus call that
            /// produces a different result.
            /// </summary>
            internal static readonly PropertyChangedEventArgs status = new PropertyChangedEventArgs("status");
            internal static readonly PropertyChangedEventArgs TempLocation = new PropertyChangedEventArgs("TempLocation");
            internal static readonly PropertyChangedEventArgs TocFileName = new PropertyChangedEventArgs("TocFileName");
            internal static readonly PropertyChangedEventArgs UseDVDMode = new PropertyChangedEventArgs("UseDVDMode");
            internal static readonly PropertyChangedEventArgs Version = new PropertyChangedEventArgs("Version");
            internal static readonly PropertyChangedEventArgs WebLibraryLocation = new PropertyChangedEventArgs("WebLibraryLocation");
            /// <summary>
            /// This and the other Zip entries name computed properties with no setters; they are
            /// raised only when the catalog code changes.
            /// </summary>
            internal static readonly PropertyChangedEventArgs Zip2DFileName = new PropertyChangedEventArgs("Zip2DFileName");
            internal static readonly PropertyChangedEventArgs Zip2DFolderName = new PropertyChangedEventArgs("Zip2DFolderName");
            internal static readonly PropertyChangedEventArgs Zip3DFileName = new PropertyChangedEventArgs("Zip3DFileName");
            internal static readonly PropertyChangedEventArgs Zip3DFolderName = new PropertyChangedEventArgs("Zip3DFolderName");
            /// <summary>
            /// A new property added to either configuration class needs an entry here, since
            /// RaisePropertyChanged takes an event-args object and the setters pass these cached
            /// ones.
            /// </summary>
            internal static readonly PropertyChangedEventArgs ZipSIFFileName = new PropertyChangedEventArgs("ZipSIFFileName");
        }
#pragma warning restore 169, 414
}

/*
 * Keeps a set of furniture catalog libraries in a local folder in step with a master configuration
 * that is read from a web location or from a local disc folder, through one WPF window. A single
 * WebClient carries every transfer. Its completion, failure and progress events go to three
 * replaceable delegates, so each operation (update check, speed test, catalog queue) installs its
 * own handlers before it starts its download. The update check fetches the master XML, merges it
 * into Configuration and rebuilds the bound library list. A download run then walks a library
 * queue and a per-library file queue one file at a time, and ends by saving. Header controls push
 * a mode or checkbox value to every row, and a row that disagrees puts the header back into a
 * mixed state.
 */
using System;
using System.Windows;
using EVDERIADataManager;
using Ookii.Dialogs;
using System.Net;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Navigation;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Controls;

namespace JaldaTra
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// The text begins with "Local", which is what OnstatusChanged tests to paint both status
        /// labels red; changing its first word changes that color rule.
        /// </summary>
        public static string NotFoundStatus = "Local Library Source not found! On Libraries tab, click on browse button and select the local source location (i.e. D:\\Catalogs).";
        /// <summary>
        /// Times only the speed-test download started in BeginDownloads_Click; its elapsed ticks
        /// become DownloadSpeed.
        /// </summary>
        private Stopwatch watch = new Stopwatch();
        /// <summary>
        /// Libraries waiting for NextInQueue, filled by ProceedButtonClick in the order of the
        /// libraries collection.
        /// </summary>
        Queue<FurnitureLibraryConfiguration> downloadQueue = new Queue<FurnitureLibraryConfiguration>();
        /// <summary>
        /// Local paths of the current library's files still to handle, enqueued in SIF, 2D, 3D
        /// order; NextInQueue refills it only once it is empty.
        /// </summary>
        Queue<string> fileQueue = new Queue<string>();
        /// <summary>
        /// Root that every relative file name (master XML, test file, catalog zips) is resolved
        /// against; set from WebLibraryLocation on load and replaced by ResetBaseuri when DVD
        /// settings change.
        /// </summary>
        private static Uri baseuri = null;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Set in the constructor from whether DVDMode.txt sits beside the executable; when false,
        /// CheckForDVD passes at once and the DVD checks never block.
        /// </summary>
        public bool EnableDVDMode
        {
            get
            {
                return _EnableDVDMode;
            }
            set
            {
                if( _EnableDVDMode != value )
                {
                    _EnableDVDMode = value;
                    RaisePropertyChanged(new PropertyChangedEventArgs("EnableDVDMode"));
                }
            }
        }
		private bool _EnableDVDMode;
    	/// <summary>
    	/// Follows IsNotBusy through OnIsNotBusyChanged, but each not-found path sets it back to
    	/// true right after making the window busy, so the DVD controls stay usable while
    	/// everything else is locked.
    	/// </summary>
    	public bool IsDvdModeEnabled
        	{
            	get
                	{
                    	return _IsDvdModeEnabled;
                	}
            	set
                	{
                    	if( _IsDvdModeEnabled != value )
                        	{
                            	_IsDvdModeEnabled = value;
                            	RaisePropertyChanged(new PropertyChangedEventArgs("IsDvdModeEnabled"));
                        	}
                	}
        	}
        		private bool _IsDvdModeEnabled;
    	/// <summary>
    	/// Captured after InitializeComponent so that CheckForDVD can queue work onto the window's
    	/// own thread.
    	/// </summary>
    	private System.Windows.Threading.Dispatcher disp
        	{
            	get
                	{
                    	return _disp;
                	}
            	set
                	{
                    	if( _disp != value )
                        	{
                            	_disp = value;
                            	RaisePropertyChanged(new PropertyChangedEventArgs("disp"));
                        	}
                	}
        	}
        		private System.Windows.Threading.Dispatcher _disp;
    	/// <summary>
    	/// Shows the download-time panel; the cancel button or any key press while it is shown
    	/// hides it again.
    	/// </summary>
    	public bool ShowDownloadTest
        	{
            	get
                	{
                    	return _ShowDownloadTest;
                	}
            	set
                	{
                    	if( _ShowDownloadTest != value )
                        	{
                            	_ShowDownloadTest = value;
                            	RaisePropertyChanged(new PropertyChangedEventArgs("ShowDownloadTest"));
                        	}
                	}
        	}
        		private bool _ShowDownloadTest;
    	public bool ShowDownloadTestProgress
        	{
            	get
                	{
                    	return _ShowDownloadTestProgress;
                	}
            	set
                	{
                    	if( _ShowDownloadTestProgress != value )
                        	{
                            	_ShowDownloadTestProgress = value;
                            	RaisePropertyChanged(new PropertyChangedEventArgs("ShowDownloadTestProgress"));
                        	}
                	}
        	}
        		private bool _ShowDownloadTestProgress;
    	public int DownLoadTestProgress
        	{
            	get
                	{
                    	return _DownLoadTestProgress;
                	}
            	set
                	{
                    	if( _DownLoadTestProgress != value )
                        	{
                            	_DownLoadTestProgress = value;
                            	RaisePropertyChanged(new PropertyChangedEventArgs("DownLoadTestProgress"));
                        	}
                	}
        	}
        		private int _DownLoadTestProgress;
    	public string DownloadTestlabel
        	{
            	get
                	{
                    	return _DownloadTestlabel;
                	}
            	set
                	{
                    	if( _DownloadTestlabel != value )
                        	{
                            	_DownloadTestlabel = value;
                            	RaisePropertyChanged(new PropertyChangedEventArgs("DownloadTestlabel"));
                        	}
                	}
        	}
        		private string _DownloadTestlabel;
    	/// <summary>
    	/// Time per megabyte, in ticks, measured by the speed test; 0 means not measured, which
    	/// makes BeginDownloads_Click run the test, and a measured value is reused for later
    	/// estimates.
    	/// </summary>
    	public double DownloadSpeed
        	{
            	get
                	{
                    	return _DownloadSpeed;
                	}
            	set
                	{
                    	if( _DownloadSpeed != value )
                        	{
                            	_DownloadSpeed = value;
                            	RaisePropertyChanged(new PropertyChangedEventArgs("DownloadSpeed"));
                        	}
                	}
        	}
        		private double _DownloadSpeed;
    	/// <summary>
    	/// Library folder in use before the first browse since the last save; MoveCache copies from
    	/// here and then clears it.
    	/// </summary>
    	private string oldLibLoc
        	{
            	get
                	{
                    	return _oldLibLoc;
                	}
            	set
                	{
                    	if( _oldLibLoc != value )
                        	{
                            	_oldLibLoc = value;
                            	RaisePropertyChanged(new PropertyChangedEventArgs("oldLibLoc"));
                        	}
                	}
        	}
        		private string _oldLibLoc;
    	/// <summary>
    	/// Replaced as a whole after each update check; "Changed" is raised as well because Changed
    	/// reads the objects held here.
    	/// </summary>
    	public System.Collections.ObjectModel.ObservableCollection<EVDERIADataManager.FurnitureLibraryConfiguration> libraries
        	{
            	get
                	{
                    	return _libraries;
                	}
            	set
                	{
                    	if( _libraries != value )
                        	{
                            	_libraries = value;
                            	RaisePropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Changed"));
                            	RaisePropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("libraries"));
                        	}
                	}
        	}
        		private System.Collections.ObjectModel.ObservableCollection<EVDERIADataManager.FurnitureLibraryConfiguration> _libraries;
    	public EVDERIADataManager.EVDERIAConfiguration Configuration
        	{
            	get
                	{
                    	return _Configuration;
                	}
            	set
                	{
                    	if( _Configuration != value )
                        	{
                            	_Configuration = value;
                            	RaisePropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Changed"));
                            	RaisePropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Configuration"));
                        	}
                	}
        	}
        		private EVDERIADataManager.EVDERIAConfiguration _Configuration;
    	/// <summary>
    	/// Value applied to every library row; NotSet stands for a mixed or unapplied state and
    	/// pushes nothing.
    	/// </summary>
    	public EVDERIADataManager.DownloadMode HeaderDLMode
        	{
            	get
                	{
                    	return _HeaderDLMode;
                	}
            	set
                	{
                    	if( _HeaderDLMode != value )
                        	{
                            	_HeaderDLMode = value;
                            	OnHeaderDLModeChanged();
                            	RaisePropertyChanged(new PropertyChangedEventArgs("HeaderDLMode"));
                        	}
                	}
        	}
        		private EVDERIADataManager.DownloadMode _HeaderDLMode;
    	/// <summary>
    	/// Header 3D checkbox; null is the mixed state set when a row differs, and only true or
    	/// false is pushed down to the rows.
    	/// </summary>
    	public System.Nullable<bool> All3D
        	{
            	get
                	{
                    	return _All3D;
                	}
            	set
                	{
                    	if( _All3D != value )
                        	{
                            	_All3D = value;
                            	OnAll3DChanged();
                            	RaisePropertyChanged(new PropertyChangedEventArgs("All3D"));
                        	}
                	}
        	}
        		private System.Nullable<bool> _All3D;
    	/// <summary>
    	/// Same three-state rule as All3D, applied to AutoLoad of each AutoCAD configuration.
    	/// </summary>
    	public System.Nullable<bool> LoadInAll
        	{
            	get
                	{
                    	return _LoadInAll;
                	}
            	set
                	{
                    	if( _LoadInAll != value )
                        	{
                            	_LoadInAll = value;
                            	OnLoadInAllChanged();
                            	RaisePropertyChanged(new PropertyChangedEventArgs("LoadInAll"));
                        	}
                	}
        	}
        		private System.Nullable<bool> _LoadInAll;
    	/// <summary>
    	/// Same three-state rule as All3D, applied to ShowPaletteOnStart of each AutoCAD
    	/// configuration.
    	/// </summary>
    	public System.Nullable<bool> ShowInAll
        	{
            	get
                	{
                    	return _ShowInAll;
                	}
            	set
                	{
                    	if( _ShowInAll != value )
                        	{
                            	_ShowInAll = value;
                            	OnShowInAllChanged();
                            	RaisePropertyChanged(new PropertyChangedEventArgs("ShowInAll"));
                        	}
                	}
        	}
        		private System.Nullable<bool> _ShowInAll;
    	/// <summary>
    	/// Setting the text also recolors MainStatus and LibStatus, so it is first assigned in
    	/// Window_Loaded, after InitializeComponent has created those elements.
    	/// </summary>
    	public string status
        	{
            	get
                	{
                    	return _status;
                	}
            	set
                	{
                    	if( _status != value )
                        	{
                            	_status = value;
                            	OnstatusChanged();
                            	RaisePropertyChanged(new PropertyChangedEventArgs("status"));
                        	}
                	}
        	}
        		private string _status;
    	/// <summary>
    	/// Size still to download, copied from Configuration.TotalDownloadSize after each status
    	/// pass; DownloadButtonTitle is computed from it, which is why that name is raised too.
    	/// </summary>
    	public double TotalDownload
        	{
            	get
                	{
                    	return _TotalDownload;
                	}
            	set
                	{
                    	if( _TotalDownload != value )
                        	{
                            	_TotalDownload = value;
                            	RaisePropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("DownloadButtonTitle"));
                            	RaisePropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("TotalDownload"));
                        	}
                	}
        	}
        		private double _TotalDownload;
    	/// <summary>
    	/// Any positive TotalDownload gives "Begin Downloads", zero or less gives "Check For
    	/// Updates", matching the two branches of BeginDownloads_Click; the setter stores nothing
    	/// and only raises the event.
    	/// </summary>
    	public string DownloadButtonTitle
        	{
            	get
                	{
                    	if (TotalDownload > 0) 
                    	{
                        	return "Begin Downloads";
                    	} else
                    		{
                        		return "Check For Updates";
                    		}
                	}
            	set
                	{
                    	if(  DownloadButtonTitle != value )
                        	{
                            	RaisePropertyChanged(new PropertyChangedEventArgs("DownloadButtonTitle"));
                        	}
                	}
        	}
        	/// <summary>
        	/// True when the configuration, any library or any AutoCAD configuration has IsChanged
        	/// set; the first set flag ends the scan. Setting it writes the same value to every one
        	/// of those flags, so assigning false clears them all at once. Configuration and
        	/// libraries must both be non-null.
        	/// </summary>
        	public bool Changed { get { 
                if (Configuration.IsChanged) { return true; }
                foreach(FurnitureLibraryConfiguration cfg in libraries) {
                    if (cfg.IsChanged) { return true; }
                }
                foreach (AutoCADConfiguration cfg in Configuration.AutoCADConfigs) {
                    if (cfg.IsChanged) { return true; }
                }
                return false;
        	} set {
                if(Changed != value ) {
                    Configuration.IsChanged = value;
                    foreach (FurnitureLibraryConfiguration cfg in libraries) {
                        cfg.IsChanged = value;
                    }
                    foreach (AutoCADConfiguration cfg in Configuration.AutoCADConfigs) {
                        cfg.IsChanged = value;
                    }
                    RaisePropertyChanged(new PropertyChangedEventArgs("Changed"));
                }
            } }
    	/// <summary>
    	/// False while a transfer or a not-found state holds the window; each change is copied to
    	/// every library row and to IsDvdModeEnabled.
    	/// </summary>
    	public bool IsNotBusy
        	{
            	get
                	{
                    	return _IsNotBusy;
                	}
            	set
                	{
                    	if( _IsNotBusy != value )
                        	{
                            	_IsNotBusy = value;
                            	OnIsNotBusyChanged();
                            	RaisePropertyChanged(new PropertyChangedEventArgs("IsNotBusy"));
                        	}
                	}
        	}
        		private bool _IsNotBusy;

        /// <summary>
        /// Walks libraries, so IsNotBusy must not change before Window_Loaded has built that
        /// collection.
        /// </summary>
        private void OnIsNotBusyChanged() {
            foreach (FurnitureLibraryConfiguration cfg in libraries) {
               cfg.IsNotBusy = IsNotBusy;
            }
            IsDvdModeEnabled = IsNotBusy;
        }

        private void OnstatusChanged()
        {
            if (status.StartsWith("Local")) {
                MainStatus.Foreground = Brushes.Red;
                LibStatus.Foreground = Brushes.Red;
            }
            else
            {
                MainStatus.Foreground = Brushes.Black;
                LibStatus.Foreground = Brushes.Black;
            }
        }
        /// <summary>
        /// One client serves every transfer, and a WebClient runs one asynchronous operation at a
        /// time, so downloads are chained through completion handlers instead of being started
        /// together.
        /// </summary>
        WebClient client;
        /// <summary>
        /// These delegates are the current receivers of the client's events: whichever operation
        /// assigned them last gets the next completion, failure or progress report, so each one
        /// must be set before DownloadFileAsync is called.
        /// </summary>
        Action oncompletion;
        Action<string> onfail;
        Action<System.Net.DownloadProgressChangedEventArgs> onprogress;
        public MainWindow()
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            Configuration = new EVDERIAConfiguration();
            // TotalDownload is taken from the saved size so the button title is right before the
            // first update check finishes.
            Configuration = EVDERIAConfiguration.LoadConfiguration();
            TotalDownload=Configuration.TotalDownloadSize;
            // DVD mode exists only when DVDMode.txt is in the executable's folder; without that
            // file, a saved UseDVDMode of true is switched off in memory.
            string dvdLoc = System.IO.Path.Combine(Path.GetDirectoryName(asm.Location),"DVDMode.txt");
            EnableDVDMode=File.Exists(dvdLoc);
            if (!EnableDVDMode && Configuration.UseDVDMode) {
                Configuration.UseDVDMode = false;
            }
            InitializeComponent();
            disp=this.Dispatcher;
        }

        /// <summary>
        /// Prepares state only; the update check itself is started by Window_ContentRendered, which
        /// runs after this.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            status = "Status: Checking for updates...";
            // NotSet makes OnHeaderDLModeChanged return early, which matters here because libraries
            // is still null at this point.
            HeaderDLMode = DownloadMode.NotSet;
            // Must come before IsNotBusy = true at the end, whose change handler walks this
            // collection; setting HeaderDLMode earlier works only because NotSet skips the walk.
            libraries=new ObservableCollection<FurnitureLibraryConfiguration>(Configuration.LibraryConfigurations);
            if (!Configuration.AlwaysShowStartFirst)
            {
                tabLibraries.IsSelected = true;
            } 
            // Handlers are attached once here, and every later transfer reuses this client and
            // routes through them.
            client = new WebClient();
            client.DownloadFileCompleted +=new AsyncCompletedEventHandler(client_DownloadFileCompleted );
            client.DownloadProgressChanged +=new System.Net.DownloadProgressChangedEventHandler(client_DownloadProgressChanged);
            baseuri=new Uri( Configuration.WebLibraryLocation );
            Configuration.GetStatus();
            IsNotBusy = true;
            this.PreviewKeyDown += new System.Windows.Input.KeyEventHandler( MainWindow_PreviewKeyDown );
        }

        private void TabControl_SelectionChanged( object sender, SelectionChangedEventArgs e )
        {
            // Index 2 is the Libraries tab in the XAML order, so reordering the tabs means
            // updating this number. The event also bubbles up from the lists inside the tabs.
            if( e.Source != sender || (e.Source as TabControl).SelectedIndex != 2 )
            {
                return;
            }

            // Opening the Libraries tab on a DVD-capable install with no location chosen turns DVD
            // mode on, which exposes the DVD browse button.
            if( EnableDVDMode && String.IsNullOrEmpty( Configuration.DvdLocation ) )
            {
                Configuration.UseDVDMode = true;
            }
        }

        /// <summary>
        /// Any key while the test panel is visible dismisses it exactly as the cancel button would.
        /// </summary>
        private void MainWindow_PreviewKeyDown(object sender, KeyEventArgs e) {
            if (ShowDownloadTest) {
                CancelButtonClick(null, null);
            }
        }

        private void OnHeaderDLModeChanged()
        {
            if (HeaderDLMode == DownloadMode.NotSet) {
                return;
            }
            // Each row takes the header's mode, replacing whatever the row held before.
            foreach (FurnitureLibraryConfiguration lib in libraries) {
                lib.LoadMode = HeaderDLMode;
            }
        }

        private void OnAll3DChanged()
        {
            // Null means the rows are mixed and nothing is pushed. For example, checking the
            // header sets every Include3D to true; unchecking one row then makes
            // OnHeaderCheckChanged set All3D to null, and this method returns without touching the
            // rows.
            if (!All3D.HasValue) return;
            foreach (FurnitureLibraryConfiguration lib in libraries)
            {
                lib.Include3D = (bool)All3D;
            }
        }

        private void OnLoadInAllChanged()
        {
            if (!LoadInAll.HasValue) return;
            foreach (AutoCADConfiguration lib in Configuration.AutoCADConfigs)
            {
                lib.AutoLoad = (bool)LoadInAll;
            }
        }

        private void OnShowInAllChanged()
        {
            if (!ShowInAll.HasValue) return;
            foreach (AutoCADConfiguration lib in Configuration.AutoCADConfigs)
            {
                lib.ShowPaletteOnStart = (bool)ShowInAll;
            }
        }

        private void OnRadioChanged(object sender, RoutedEventArgs e) {
            Configuration.GetStatus();
            TotalDownload = Configuration.TotalDownloadSize;
            // The header mode drops to NotSet only when the radio checked in a row differs from the
            // mode the header holds. The size is recalculated first so the button title can switch
            // between its two texts.
            switch (HeaderDLMode) {
                // For example, with the header on PreDownload, checking a radio named
                // RadioButtonOnDemandDownload sets the header to NotSet, while checking
                // RadioButtonPreDownload or unchecking any radio leaves it as it is.
                case DownloadMode.PreDownload:
                    RadioButton rbp = sender as RadioButton;
                    if (rbp != null && rbp.Name != "RadioButtonPreDownload") {
                        if (rbp.IsChecked != null && (bool)rbp.IsChecked) {
                            HeaderDLMode = DownloadMode.NotSet;
                        }
                    }
                    break;
                case DownloadMode.OnDemandDownload:
                    RadioButton rbd = sender as RadioButton;
                    if (rbd != null && rbd.Name != "RadioButtonOnDemandDownload") {
                        if (rbd.IsChecked != null && (bool)rbd.IsChecked ) {
                            HeaderDLMode = DownloadMode.NotSet;
                        }
                    }
                    break;
                case DownloadMode.NotDownloaded:
                    RadioButton rbn = sender as RadioButton;
                    if (rbn != null && rbn.Name != "RadioButtonNotDownloaded") {
                        if (rbn.IsChecked != null && (bool)rbn.IsChecked ) {
                            HeaderDLMode = DownloadMode.NotSet;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// The size is recounted because 3D inclusion changes the total. The header goes to null
        /// only while it holds a value and this row's checkbox differs from it; once null it stays
        /// null until the user sets it.
        /// </summary>
        private void OnHeaderCheckChanged(object sender, RoutedEventArgs e) {
            Configuration.GetStatus();
            TotalDownload = Configuration.TotalDownloadSize;
            CheckBox cb = sender as CheckBox;
            if( cb == null || All3D == null ) 
            return;
            if( cb.IsChecked != All3D ) {
                All3D = null;
            }
        }

        /// <summary>
        /// Same mixed-state rule as OnHeaderCheckChanged for the AutoLoad header, without
        /// recounting the download size.
        /// </summary>
        private void OnAutoCADHeaderCheckChanged( object sender, RoutedEventArgs e )
        {
            CheckBox cb = sender as CheckBox;
            if( cb == null || LoadInAll == null )
                return;
            if( cb.IsChecked != LoadInAll )
            {
                LoadInAll = null;
            }
        }

        /// <summary>
        /// Same mixed-state rule for the ShowPaletteOnStart header.
        /// </summary>
        private void OnShowHeaderCheckChanged( object sender, RoutedEventArgs e )
        {
            CheckBox cb = sender as CheckBox;
            if( cb == null || ShowInAll == null )
                return;
            if( cb.IsChecked != ShowInAll )
            {
                ShowInAll = null;
            }
        }

        /// <summary>
        /// Reads the saved file fresh and writes only this one setting back, so other unsaved edits
        /// in Configuration stay unsaved.
        /// </summary>
        private void OnShowStartCheckChanged(object sender, RoutedEventArgs e)
        {
            EVDERIAConfiguration temp = EVDERIAConfiguration.LoadConfiguration();
            if (Configuration.AlwaysShowStartFirst != temp.AlwaysShowStartFirst)
            {
                temp.AlwaysShowStartFirst = Configuration.AlwaysShowStartFirst;
                temp.Write();
            }
        }
        
        /// <summary>
        /// Compared with the saved value, so a toggle that returns to the saved state does nothing
        /// at all.
        /// </summary>
        private void OnDVDModeCheckChanged(object sender, RoutedEventArgs e) {
            EVDERIAConfiguration temp = EVDERIAConfiguration.LoadConfiguration();
            if (temp.UseDVDMode == Configuration.UseDVDMode) {
                return;
            }

            if (Configuration.UseDVDMode) {
                // Counts in Configuration.Libraries, not in the bound libraries collection; the
                // result only produces a warning and no mode is changed.
                int OnDemandCount = 0;
                foreach (FurnitureLibraryConfiguration lib in Configuration.Libraries) {
                    if (lib.LoadMode == DownloadMode.OnDemandDownload) {
                        OnDemandCount++;
                    }
                }
                if (OnDemandCount > 0) {
                    System.Windows.MessageBox.Show(String.Format("There are {0} libraries set to download on demand.\nThis option is not available while using a local library source.\nPlease change the effected librarie's download mode.",OnDemandCount),"Warning!",MessageBoxButton.OK);
                }
            }

            // Persists only the DVD flag and location, leaving other pending edits unsaved.
            if (temp.UseDVDMode != Configuration.UseDVDMode) {
                temp.UseDVDMode = Configuration.UseDVDMode;
                temp.DvdLocation = Configuration.DvdLocation;
                temp.Write();
            }
            
            // A missing location gives the same not-found state as CheckForDVD, and the update
            // check is not run.
            if (Configuration.UseDVDMode) {
                if (String.IsNullOrEmpty(Configuration.DvdLocation) || !Directory.Exists(Configuration.DvdLocation))
                {
                    status = NotFoundStatus;
                    IsNotBusy = false;
                    IsDvdModeEnabled = true;
                    return;
                }
            }
            else
            {
                // Leaving DVD mode frees the window from the not-found state.
                IsNotBusy = true;
            }
            // Rebuilds the root for the new source, then reruns the update check against it.
            baseuri = Configuration.ResetBaseuri();
            Window_ContentRendered(null, null);
        }

        /// <summary>
        /// MoveCache runs before Write because a failed copy puts LocalLibraryLocation back to the
        /// old folder, and the written configuration must name the folder that really holds the
        /// files.
        /// </summary>
        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            MoveCache();
            Configuration.Write();
            // Each AutoCAD configuration is given the folder of the running process.
            string currentPath = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
            foreach (AutoCADConfiguration acad in Configuration.AutoCADConfigs)
            {
                acad.SetAutoLoad(currentPath);
            }
            foreach (FurnitureLibraryConfiguration lib in libraries)
            {
                // NotSet is handled like NotDownloaded here: all three local files are removed.
                // Clearing 3D removes only the 3D file.
                if (lib.LoadMode == DownloadMode.NotDownloaded || lib.LoadMode == DownloadMode.NotSet)
                {
                    if (File.Exists(Configuration.GetSifFileName(lib.CatalogCode)))
                    {
                        File.Delete(Configuration.GetSifFileName(lib.CatalogCode));
                    }
                    if (File.Exists(Configuration.Get2dFileName(lib.CatalogCode)))
                    {
                        File.Delete(Configuration.Get2dFileName(lib.CatalogCode));
                    }
                    if (File.Exists(Configuration.Get3dFileName(lib.CatalogCode)))
                    {
                        File.Delete(Configuration.Get3dFileName(lib.CatalogCode));
                    }
                }
                // Applies in any mode, so a PreDownload library without 3D loses only its 3D file.
                if (!lib.Include3D)
                {
                    if (File.Exists(Configuration.Get3dFileName(lib.CatalogCode)))
                    {
                        File.Delete(Configuration.Get3dFileName(lib.CatalogCode));
                    }
                }
            }
            // Clears every IsChanged flag, so closing afterward does not ask to save.
            Changed = false;
        }

        /// <summary>
        /// Nothing moves when no browse happened or when the chosen folder equals the old one,
        /// compared case-insensitively; oldLibLoc is cleared in every outcome.
        /// </summary>
        private void MoveCache() {
            if (String.IsNullOrEmpty(oldLibLoc) || String.Compare( oldLibLoc, Configuration.LocalLibraryLocation, true) == 0) {
                oldLibLoc = null;
                return;
            }

            try {
                // Copies only top-level files, overwriting files of the same name at the
                // destination. Any failure stops the copy, restores the old location and leaves
                // the old files in place.
                string[] files = Directory.GetFiles(oldLibLoc);
                foreach (string file in files) {
                    string dest = Path.Combine(Configuration.LocalLibraryLocation, Path.GetFileName( file ) );
                    File.Copy(file, dest, true);
                }
            } catch(Exception ex) {
            System.Windows.MessageBox.Show(String.Format("Encountered a problem moving the local cache:\n{0}\nThe local cache will not be moved.",ex.Message),"Renlelia EVDERIA Library Manager");
                Configuration.LocalLibraryLocation = oldLibLoc;
                oldLibLoc = null;
                return;
            }
            try {
                // Deleting starts only after every copy succeeded; a delete failure is reported,
                // but the new location is kept.
                string[] files = Directory.GetFiles(oldLibLoc);
                foreach( string file in files ) {
                    File.Delete( file );
                }
                } catch (Exception ex) {
                    System.Windows.MessageBox.Show( String.Format( "Encountered a problem cleaning up old cache location:\n{0}\nSome of the original files may still exist.", ex.Message ), "Renlelia EVDERIA Library Manger" );
                }
            oldLibLoc = null;
        }

        private void ButtonBrowseClick(object sender, RoutedEventArgs e)
        {
            // Captured only on the first browse since the last save, so several browses in a row
            // still move files from the original folder.
            if (String.IsNullOrEmpty(oldLibLoc)) {
                oldLibLoc = Configuration.LocalLibraryLocation;
            }
            try
            {
                using (VistaFolderBrowserDialog dialog = new VistaFolderBrowserDialog())
                {
                    dialog.SelectedPath = Configuration.LocalLibraryLocation;
                    // The location changes only when the dialog result reads "OK"; the files move
                    // at the next save.
                    if (dialog.ShowDialog().ToString() == "OK")
                    {
                        Configuration.LocalLibraryLocation = dialog.SelectedPath;
                    }
                }
            } catch ( Exception ex ) {
                MessageBox.Show( ex.Message, "Renlelia EVDERIA Library Manger" );
            }
        }
        /// <summary>
        /// Cancellation and errors go to onfail, success to oncompletion. onprogress is cleared
        /// only after the handler returns, even if that handler has already started the next
        /// download.
        /// </summary>
        private void client_DownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            if (e.Cancelled || e.Error != null )
            {
                onfail( e.Error.ToString());
                
             }else {
                oncompletion();
            }
            onprogress = null;
        }

        /// <summary>
        /// The speed test supplies onprogress; otherwise progress goes to the current library. For
        /// example, 300 of 1200 bytes gives 25, and an unknown length (TotalBytesToReceive of -1)
        /// parks the bar at 50.
        /// </summary>
        private void client_DownloadProgressChanged(object sender, System.Net.DownloadProgressChangedEventArgs e)
        {
            if (onprogress != null)
            {
                onprogress(e);
            } else {
                if (curLib == null)
                    return;
                double bytesin = e.BytesReceived;
                double totalbytes = e.TotalBytesToReceive;
                if( totalbytes > 0 ) {
                    double percentage = bytesin / totalbytes * 100;
                    curLib.progress = (int)Math.Truncate( percentage );
                } else {
                    curLib.progress = 50;
                }
            }
        }

        /// <summary>
        /// Library whose files NextInQueue is working on; it stays set after the run so
        /// FinishDownload can mark it done.
        /// </summary>
        FurnitureLibraryConfiguration curLib = null;
        /// <summary>
        /// Loops until it starts exactly one download or both queues are empty. Each started
        /// download comes back here through the oncompletion and onfail set by ProceedButtonClick,
        /// which keeps one transfer on the client at a time.
        /// </summary>
        private void NextInQueue()
        {
            Uri downloadUri = null;
            while (downloadUri == null && (fileQueue.Count > 0 || downloadQueue.Count > 0))
            {
                // The current library's files are used up, so it is finished, with its new
                // publication date promoted, and the next library is taken.
                if (fileQueue.Count == 0) 
                {
                    if (curLib != null)
                    {
                        curLib.status = "Done";
                        if (! String.IsNullOrEmpty( curLib.newPublicationDate ) )
                        {
                            curLib.PublicationDate = curLib.newPublicationDate;
                            curLib.newPublicationDate = "";
                        }
                        curLib.showProgress = false;
                    }
                    if (downloadQueue.Count == 0) break;
                    curLib = downloadQueue.Dequeue();
                    // NotDownloaded and NotSet libraries are dequeued without any files being
                    // queued, but they stay in curLib. The next pass, with fileQueue still empty,
                    // then marks them "Done".
                    if (curLib.LoadMode == DownloadMode.NotDownloaded || curLib.LoadMode == DownloadMode.NotSet)
                        continue;

                    curLib.status = "Downloading";
                    curLib.showProgress = true;
                    fileQueue.Enqueue(Configuration.GetSifFileName(curLib.CatalogCode));
                    fileQueue.Enqueue(Configuration.Get2dFileName(curLib.CatalogCode));
                    fileQueue.Enqueue(Configuration.Get3dFileName(curLib.CatalogCode));
                }
                string locfile = fileQueue.Dequeue();
                // Characters 3 and 4 of the lowercased file name select the case, so names from
                // the Get*FileName methods must keep that shape; a name under five characters
                // makes Substring throw. An unmatched name leaves downloadUri null and the loop
                // moves on.
                switch (Path.GetFileName(locfile).ToLower().Substring(3, 2))
                {
                    case "si":
                        curLib.status = "Downloading";
                        downloadUri = new Uri(baseuri, new Uri(curLib.ZipSIFFileName, UriKind.Relative));
                        break;
                    // Only PreDownload fetches 2D; for other modes the local 2D file is deleted
                    // and no request is made, so OnDemandDownload gets only its SIF file.
                    case"2d":
                        if (curLib.LoadMode == DownloadMode.PreDownload)
                        {
                            curLib.status = "Downloading 2D";
                            downloadUri = new Uri(baseuri, new Uri(curLib.Zip2DFileName, UriKind.Relative));
                        }
                        else 
                        {
                            File.Delete( locfile );
                            downloadUri = null;
                        }
                            break;
                    // 3D needs both PreDownload and Include3D; otherwise the local 3D file is
                    // deleted instead.
                    case "3d":
                        if (curLib.LoadMode == DownloadMode.PreDownload && curLib.Include3D)
                        {
                            curLib.status = "Downloading 3D";
                            downloadUri = new Uri(baseuri, new Uri(curLib.Zip3DFileName, UriKind.Relative));
                        }
                        else
                        {
                            File.Delete( locfile );
                            downloadUri = null;
                        }
                            break;
                    default:
                        break;
                }
                if (downloadUri != null)
                {
                    // Detects the library's last request: no file left, OnDemandDownload with 2D
                    // and 3D still queued (count 2), or PreDownload without 3D with only 3D left
                    // (count 1). If no library waits, oncompletion becomes FinishDownload so this
                    // file ends the run. For example, PreDownload without 3D: SIF starts at count
                    // 2, so no swap; 2D starts at count 1, so the swap happens.
                    if (fileQueue.Count == 0 || (
                        (curLib.LoadMode == DownloadMode.OnDemandDownload && fileQueue.Count == 2)
                        || (curLib.LoadMode == DownloadMode.PreDownload && !curLib.Include3D && fileQueue.Count == 1)
                        )) {
                        if( downloadQueue.Count == 0 ) {
                            oncompletion = () => {
                                FinishDownload();
                            };
                        } 
                    }
                    // The local path is the target, so the new file replaces the old copy in the
                    // library folder.
                    client.DownloadFileAsync(downloadUri, locfile);
                }
            }
            // Nothing was started: the queues are done, also when their last entries made no
            // request or the last file failed.
            if (downloadUri == null)
                FinishDownload();
        }

        /// <summary>
        /// Finishes the last library the same way the loop does, recounts the totals, then saves
        /// through ButtonSave_Click, which also deletes files for NotDownloaded or NotSet libraries
        /// and clears Changed.
        /// </summary>
        private void FinishDownload() {
            if (curLib != null) {
                curLib.status = "Done";
                if (!String.IsNullOrEmpty(curLib.newPublicationDate)) {
                    curLib.PublicationDate = curLib.newPublicationDate;
                    curLib.newPublicationDate = "";
                }
                curLib.showProgress = false;
            }
            Configuration.GetStatus();
            TotalDownload = Configuration.TotalDownloadSize;
            ButtonSave_Click(null, null);
            status = "Status: Libraries are up to date.";
            IsNotBusy = true;
        }
        /// <summary>
        /// Whole hours, days included, and the Minutes component are read. For example, 1 h 30 m 40 s
        /// gives "1 hours 30 minutes", and anything under a minute is reported as 1 minute.
        /// </summary>
        private string DownloadTime(TimeSpan totalTime)
        {
            if (totalTime.TotalHours >= 1)
            {
                return String.Format("Approximate Download Time is: {0} hours {1} minutes",(int)totalTime.TotalHours, totalTime.Minutes );
            }
            else if (totalTime.Minutes > 0)
            {
                return String.Format("Approximate Download Time is: {0} minutes", totalTime.Minutes );
            }
            return "Approximate Download Time is: 1 minute";
        }

        /// <summary>
        /// Without a usable DVD location it starts the watcher and stops. With a positive size it
        /// shows the test panel: a known speed gives an estimate at once, otherwise the test file
        /// download is timed. A size of zero reruns the update check. Catalog downloads start only
        /// from ProceedButtonClick.
        /// </summary>
        private void BeginDownloads_Click(object sender, RoutedEventArgs e)
        {
            if( !CheckForDVD( false ) ) {
                DVDWatcher.WatchForDVD( this );
                return;
            }
            ShowDownloadTest = true;
            if (TotalDownload > 0) {
                if (DownloadSpeed > 0)
                {
                    // DownloadSpeed is ticks per megabyte, so the product is in ticks only when
                    // TotalDownload is in megabytes. For example, 2 MB in 4 s is 40,000,000 ticks,
                    // giving 20,000,000 ticks per MB; 300 × 20,000,000 = 6,000,000,000 ticks,
                    // which is 10 minutes.
                    TimeSpan totalTime = new TimeSpan(Convert.ToInt64(DownloadSpeed * TotalDownload));
                    DownloadTestlabel = DownloadTime( totalTime );
                    ShowDownloadTestProgress = false;
                }
                else
                {
                    // These handlers stay installed until the next operation overwrites them, so
                    // they must be in place before DownloadFileAsync below.
                    oncompletion = () =>
                    {
                        watch.Stop();
                        string fn = Path.Combine(Configuration.TempLocation, Configuration.DownloadTestFile);
                        if (File.Exists(fn))
                        {
                            var fi = new FileInfo(fn);
                            long bytes = fi.Length;
                            double MBs = bytes / 1024.0 / 1024.0;
                            // Wall time from watch.Start to completion, connection setup included,
                            // divided by the file size in megabytes.
                            DownloadSpeed = Convert.ToDouble(watch.Elapsed.Ticks) / MBs;
                            TimeSpan totalTime = new TimeSpan(Convert.ToInt64(DownloadSpeed * TotalDownload));
                            DownloadTestlabel = DownloadTime( totalTime );
                            File.Delete(fn);
                        }
                        else
                        {
                            // A missing file after a reported success goes through onfail, after
                            // which the remaining lines of this handler still run.
                            onfail(String.Format("Unable to location {0}\r\nOn the local machine", fn));
                        }
                        onprogress = null;
                        ShowDownloadTestProgress = false;
                        IsNotBusy = true;
                    };
                    onfail = (string msg) =>
                    {
                        MessageBox.Show("Unable to test Download Speed:\r\n" + msg);
                        DownloadTestlabel = "Unable to Estimate Download Time.";
                        DownloadSpeed = 0;
                        watch.Stop();
                        ShowDownloadTestProgress = false;
                        onprogress = null;
                        IsNotBusy = true;
                    };
                    onprogress = (System.Net.DownloadProgressChangedEventArgs pe) =>
                    {
                        double bytesin = pe.BytesReceived;
                        double totalbytes = pe.TotalBytesToReceive;
                        // As for a catalog, an unknown length (-1) parks the bar at 50.
                        double percentage = totalbytes > 0 ? bytesin / totalbytes * 100 : 50;
                        DownLoadTestProgress = (int)Math.Truncate(percentage);
                    };
                    ShowDownloadTestProgress = true;
                    // With no test file named in the configuration, the estimate fails at once
                    // through onfail and no request is made.
                    if( !string.IsNullOrEmpty( Configuration.DownloadTestFile ) )
                    {
                        String fileToSave = Path.Combine( Configuration.TempLocation, Configuration.DownloadTestFile );
                        Uri downloadUri = new Uri( baseuri, new Uri( Configuration.DownloadTestFile, UriKind.Relative ) );
                        watch.Start();
                        IsNotBusy = false;
                        client.DownloadFileAsync( downloadUri, fileToSave );
                    } else
                        onfail( "Master configuration has not been updated yet. Time estimate is not available" );

                }
            }
            else
            {
                status = "Status: Checking for updates...";
                Window_ContentRendered(null, null);
            }
        }

        /// <summary>
        /// Returns true when DVD mode is impossible or the location is usable. It fails when DVD
        /// mode is on and the location is blank or missing, or when the install is DVD-capable and
        /// the location is blank even with DVD mode off; failure puts the window in the not-found
        /// state.
        /// </summary>
        public bool CheckForDVD( bool doReset ) {
            if (!EnableDVDMode) 
                return true;
            if( (Configuration.UseDVDMode && (String.IsNullOrEmpty( Configuration.DvdLocation ) || !Directory.Exists( Configuration.DvdLocation ))) 
                || (EnableDVDMode && String.IsNullOrEmpty( Configuration.DvdLocation )) )
            {
                status = NotFoundStatus;
                IsNotBusy = false;
                IsDvdModeEnabled = true;
                return false;
            }
            if (doReset) {
                // BeginInvoke queues the update check on the window's dispatcher thread, so the
                // check can be called from another thread.
                disp.BeginInvoke( new Action( reset ) );
            }
            return true;
        }

        private void reset() {
            Window_ContentRendered( null, null );
        }

        /// <summary>
        /// Also called directly after DVD or location changes, and through reset; the not-found
        /// test repeats CheckForDVD's but also starts the watcher.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            if( (Configuration.UseDVDMode && (String.IsNullOrEmpty( Configuration.DvdLocation ) || !Directory.Exists( Configuration.DvdLocation )))
                || (EnableDVDMode && String.IsNullOrEmpty( Configuration.DvdLocation )) )
            {
                status = NotFoundStatus;
                IsNotBusy = false;
                IsDvdModeEnabled = true;
                DVDWatcher.WatchForDVD( this );
                return;
            }
            // A valid DVD location rebuilds the root on every check, so a reinserted disc is
            // picked up.
            if (Configuration.UseDVDMode && !String.IsNullOrEmpty(Configuration.DvdLocation) && Directory.Exists(Configuration.DvdLocation))
            {
                baseuri = Configuration.ResetBaseuri();
            }

            // The master XML is downloaded into the local library folder, overwriting any earlier
            // copy, and loaded from there once the download completes.
            string mcfgFile = Path.Combine(Configuration.LocalLibraryLocation, "MasterEVDERIAConfiguration.xml");
            status = "Status: Checking for updates...";
            IsNotBusy = false;
            oncompletion= () =>
            {
                MasterEVDERIAConfiguration sCfg = MasterEVDERIAConfiguration.LoadConfiguration(mcfgFile);
                // Merge reports whether any library needs an update, which picks the status text.
                bool needsUpdate = Configuration.Merge(sCfg);
                if (needsUpdate)
                {
                    status = "Status: Updates are available.";
                } else {
                    status = "Status: Libraries are up to date.";
                }
                // A new collection is assigned so the bound list is replaced, and TotalDownload
                // updates the button title.
                libraries = new ObservableCollection<FurnitureLibraryConfiguration>(Configuration.LibraryConfigurations);
                TotalDownload = Configuration.TotalDownloadSize ;
                // Clears the IsChanged flags, so the close prompt reflects only edits made after
                // this check.
                Changed = false;
                IsNotBusy = true;
            };
            onfail = (string msg) =>
            {
                MessageBox.Show(String.Format("Could not access {0}.\r\n",Configuration.WebLibraryLocation) + msg);
                status = "Status: Error unable to check for updates.";
                Changed = false;
                IsNotBusy = true;
            };
            Uri downloadUri = new Uri(baseuri, new Uri("MasterEVDERIAConfiguration.xml", UriKind.Relative));
            client.DownloadFileAsync(downloadUri, mcfgFile);
            // Resets the test panel so the next Begin Downloads starts with the "testing" label
            // and an empty bar.
            ShowDownloadTest = false;
            ShowDownloadTestProgress = false;
            DownLoadTestProgress = 0;
            DownloadTestlabel = "Testing Download Speed, Please Wait...";
        }

        /// <summary>
        /// The PDF name is the base name, a DVD variant when EnableDVDMode is set, a "-autocad"
        /// suffix when any AutoCAD configuration exists, and ".pdf"; it is looked up beside the
        /// executable and opened with the shell's default program.
        /// </summary>
        private void Button_ClickTutorials(object sender, RoutedEventArgs e)
        {
            string fpdf;
            if (EnableDVDMode) {
                fpdf = "Renlelia EVDERIA TutorialDVD";
            } else {
                fpdf = "Renlelia EVDERIA Tutorial";
            }
            if (Configuration.AutoCADConfigs.Count > 0)
            {
                fpdf += "-autocad";
            }
            fpdf += ".pdf";

            string exploc = Assembly.GetExecutingAssembly().Location;
            exploc = System.IO.Path.GetDirectoryName(exploc);
            exploc = System.IO.Path.Combine(exploc, fpdf);
            if (System.IO.File.Exists(exploc))
            {
                Process.Start(exploc);
            }
            else
            {
                MessageBox.Show(String.Format("{0} could not be located.",exploc));
            }
        }

        /// <summary>
        /// Yes saves and closes, No closes without saving, Cancel keeps the window open; when
        /// closing goes ahead, a running DVD watcher is stopped.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e) {
            if (Changed) {
                MessageBoxResult res = MessageBox.Show("Save Changes?","Save?",MessageBoxButton.YesNoCancel,MessageBoxImage.Question);
                if (res == MessageBoxResult.Cancel)
                {
                    e.Cancel = true;
                    return;
                } else if (res == MessageBoxResult.Yes)
                {
                    ButtonSave_Click(null, null);
                }
            }
            if (DVDWatcher.running) {
                DVDWatcher.Stop();
            }
        }

        private void mailto_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Opens the link through the shell, and Handled stops WPF from navigating on its own.
            Process.Start(e.Uri.AbsoluteUri);
            e.Handled = true;
        }

        #region Download Check Code...

        /// <summary>
        /// Queues every library with a new publication date or a status starting with "Will". Both
        /// handlers advance the queue, so one failed file is reported without ending the run.
        /// </summary>
        private void ProceedButtonClick( object sender, RoutedEventArgs e )
        {
            ShowDownloadTest = false;
            foreach (FurnitureLibraryConfiguration lib in libraries) {
                if (!String.IsNullOrEmpty(lib.newPublicationDate) || lib.status.StartsWith("Will"))
                {
                    downloadQueue.Enqueue(lib);
                }
            }

            oncompletion = () =>
            {
                NextInQueue();
            };
            onfail = (string msg) => {
                MessageBox.Show("Could not download file.\r\n" + msg);
                NextInQueue();
            };
            // The window is made busy before the first request; FinishDownload frees it at the end
            // of the run.
            IsNotBusy = false;
            NextInQueue();
        }

        private void CancelButtonClick(object sender, RoutedEventArgs e)
        {
            ShowDownloadTest = false;
        }

        /// <summary>
        /// Works only in DVD mode. The picked folder is kept in Configuration; when it exists and
        /// differs from the saved one, only DvdLocation is persisted, then the root is rebuilt and
        /// the update check reruns. A dialog error is shown and ends the method.
        /// </summary>
        private void ButtonBrowseDvdClick(object sender, RoutedEventArgs e) {
            if (!Configuration.UseDVDMode) return;
               EVDERIAConfiguration temp;
            try {
                using (VistaFolderBrowserDialog dialog = new VistaFolderBrowserDialog()) {
                    dialog.Description = "Select location of DVD \\Catalogs folder";
                   dialog.UseDescriptionForTitle = true;
                if (! string.IsNullOrEmpty(Configuration.DvdLocation) ) { 
                         dialog.SelectedPath = Configuration.DvdLocation;
                }
                if (dialog.ShowDialog().ToString() == "OK") {
                    Configuration.DvdLocation = dialog.SelectedPath;
                    }
                }
            } catch (Exception ex) {
                MessageBox.Show(ex.Message, "Renlelia EVDERIA Library Manger");
                return;
            }
            if( !string.IsNullOrEmpty( Configuration.DvdLocation ) ) {
                if( Directory.Exists( Configuration.DvdLocation ) ) {
                    temp = EVDERIAConfiguration.LoadConfiguration();
                    if( ! string.IsNullOrEmpty( Configuration.DvdLocation ) ) {
                        if( Configuration.DvdLocation != temp.DvdLocation ) {
                            temp.DvdLocation = Configuration.DvdLocation;
                            temp.Write();
                            baseuri = Configuration.ResetBaseuri();
                            Window_ContentRendered( null, null );
                        }
                    }
                }
            }
        }
        #endregion Download Check Code...

        protected void RaisePropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // The handler is copied to a local first, so an unsubscription between the null test
            // and the call cannot leave a null delegate to invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, eventArgs);
            }
        }
    }
}

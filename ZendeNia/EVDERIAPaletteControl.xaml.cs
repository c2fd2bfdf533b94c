using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Controls.Primitives;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Input;
using appServices = Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices;

namespace ZendeNia
{
    /// <summary>
    /// Interaction logic for EVDERIAPaletteControl.xaml
    /// </summary>
    public partial class EVDERIAPaletteControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Starts with an empty delegate so PropertyChanged can be raised directly without a null
        /// check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = (s, e) => { };

        //If you are inserting products, you will need to know what scale factor to take into consideration.This should also be shared with the insertion block
        //command. Following will return back a scale value for either inch, centimeter or millimeter
        public double ScaleFactor
        {
            // Inches 1.0, centimeters 2.54, millimeters 25.4; e.g. a 30 inch desk at centimeters
            // scales to 76.2. Any other value falls back to 1.0.
            get
            {
                switch (SelectedUnit)
                {
                    case Unit.Inches:
                        return 1.0;
                    case Unit.Centimeters:
                        return 2.54;
                    case Unit.Millimeters:
                        return 25.4;
                }
                return 1.0; 
            }
        }

        //To create a interactive tree view control that will have products, these filtered items need to be set as observable collection. 
        //Whenever a product browser object property changes, setting it up as observable collection will notify or updates the Product browser user control display. 
        Point _startPoint;
        object _dragData;
        bool allowdrag = false;

        Unit _units;
        public Unit SelectedUnit
        {
            get { return _units; }
            set
            {
                if (Object.Equals(_units, value))
                    return;

                _units = value;
                // ScaleFactor is derived from SelectedUnit, so bindings to it are told to re-read
                // as well.
                PropertyChanged(this, new PropertyChangedEventArgs("ScaleFactor"));
                PropertyChanged(this, new PropertyChangedEventArgs("SelectedUnit"));
            }
        }

        #region Search
        // for searching using a key in a list of furniture libraries
        // type a keyword, i.e. chair, and it will show all the groups/folders that have keyword chair and expand
        string _searchstring;
        public string SearchString
        {
            get { return _searchstring; }
            set
            {
                if (string.Equals(_searchstring, value, StringComparison.Ordinal))
                    return;

                _searchstring = value;
                // The search runs before the notification, and the TextBox binding fires this on
                // every keystroke.
                OnSearchStringChanged();
                PropertyChanged(this, new PropertyChangedEventArgs("SearchString"));
            }
        }

        /// <summary>
        /// The order matters: Search sets the Show flags, the filters read them, nested views
        /// refresh before this view, then the first shown path is expanded. Assumes toc has been
        /// built by ProductTreeView_Loaded.
        /// </summary>
        void OnSearchStringChanged()
        {
            // loop through toc items and search...
            foreach (FurnitureLibrary fm in toc)
                fm.Search(SearchString);

            // now filter the visiual elements
            ICollectionView cm = CollectionViewSource.GetDefaultView(toc);
            // Hides libraries whose Search returned false.
            cm.Filter = delegate(object obj)
            {
                return ((FurnitureLibrary)obj).Show;
            };

            //You can cause a ListCollectionView to re-apply a filter, distribute filter-related changes to the view, and reorder the collection by calling the Refresh method, 
            //but only after setting a filter or sort or grouping property together. 
            foreach (FurnitureLibrary fm in toc)
                fm.Refresh();

            cm.Refresh();

            // open the first library in the toc that has at least one product shown.
            foreach (FurnitureLibrary fm in toc)
            {
                // Only the first library with a match is expanded; the rest keep their expand
                // state.
                if (fm.Show == true)
                {
                    fm.IsExpanded = true;
                    fm.ExpandShown();
                    break;
                }
            }
        }
        #endregion

        #region TOC
        ObservableCollection<FurnitureLibrary> _toc;
        public ObservableCollection<FurnitureLibrary> toc
        {
            get { return _toc; }
            set
            {
                if (_toc == value)
                    return;
                _toc = value;
                PropertyChanged(this, new PropertyChangedEventArgs("toc"));
            }
        }
        #endregion

        public EVDERIAPaletteControl()
        {
            InitializeComponent();

            // load treeview
            ProductTreeView.AddHandler(TreeView.LoadedEvent, new RoutedEventHandler(ProductTreeView_Loaded));
            ProductTreeView.AddHandler(TreeView.PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(ProductTreeView_PreviewMouseLeftButtonDown));
            ProductTreeView.AddHandler(TreeView.MouseMoveEvent, new MouseEventHandler(ProductTreeView_MouseMove));
        }

        // Load in the library triggered when the treeview loads
        private void ProductTreeView_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs each time the tree raises Loaded, resetting the unit to inches and rebuilding
            // toc from the current configuration.
            SelectedUnit = Unit.Inches;
            toc = new ObservableCollection<FurnitureLibrary>();

            // Libraries marked NotDownloaded are skipped, and invalid ones are neither shown nor
            // registered.
            foreach (EVDERIADataManager.FurnitureLibraryConfiguration lc in Program.EVDERIAConfig.LibraryConfigurations)
            {
                if (lc.LoadMode == EVDERIADataManager.DownloadMode.NotDownloaded)
                    continue;
                FurnitureLibrary flTemp = new FurnitureLibrary(lc);
                if (flTemp.IsValid)
                {
                    toc.Add(flTemp);
                    // Program.Libraries keeps one library per catalog code; a reload replaces the
                    // entry instead of adding a duplicate key.
                    if (Program.Libraries.ContainsKey(lc.CatalogCode))
                        Program.Libraries[lc.CatalogCode] = flTemp;
                    else
                        Program.Libraries.Add(lc.CatalogCode, flTemp);
                }
            }

            // With nothing valid loaded, a placeholder library carrying the "no libraries" message
            // is shown and registered under the empty key.
            if (toc.Count == 0)
            {
                FurnitureLibrary flTemp = new FurnitureLibrary();
                toc.Add(flTemp);
                if (Program.Libraries.ContainsKey(""))
                    Program.Libraries[""] = flTemp;
                else
                    Program.Libraries.Add("", flTemp);
            }
        }

        #region Drag and Drop Events
        // begin start point.
        private void ProductTreeView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Taken relative to the window, the same frame MouseMove uses for the distance check.
            _startPoint = e.GetPosition(null);

            IInputElement inputElement = this.InputHitTest(_startPoint);
            // A press on scrollbar chrome never starts a drag, so dragging the scrollbar does not
            // drag a product.
            allowdrag = !(inputElement is Microsoft.Windows.Themes.ScrollChrome);
        }

        // only drag and drop if the leftmousebutton is pressed and the differences is not smaller than the mindragdistance (prevent simple mouse movements)
        private void ProductTreeView_MouseMove(object sender, MouseEventArgs e)
        {
            if (!allowdrag)
                return;

            // Get the current mouse position
            Point mousePos = e.GetPosition(null);
            Vector diff = _startPoint - mousePos;

            // If mouse button is not pressed, we're not drag/dropping.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // A drag starts only once the mouse has moved past the system minimum drag
                // distance on either axis.
                if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    // Find the data behind the selected item
                    _dragData = ProductTreeView.SelectedItem;

                    // Initialize the drag & drop operation
                    if (_dragData is Product)
                    {
                        // launch the drag and drop i.e. insert methods.
                        Program.ScaleFactor = this.ScaleFactor;
                        // Scale and product are stored on Program before the drag, since the drop
                        // target only sends EVDERIAInsert and passes no data.
                        Program.SelectedProduct = _dragData as Product;

                        // AutoCAD's DoDragDrop is given a throwaway WinForms button as source and
                        // empty data; MyDropTarget handles the drop.
                        Autodesk.AutoCAD.ApplicationServices.Application.DoDragDrop(new System.Windows.Forms.Button(),
                            "", System.Windows.Forms.DragDropEffects.Copy, new MyDropTarget());
                        // Cleared so one press gives at most one drag; the next left-button press
                        // sets it again.
                        allowdrag = false;
                    }
                }
            }
        }
        #endregion

        #region Buttons Events
        void Button_ClickReport(object sender, RoutedEventArgs e)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            // The trailing space acts as Enter so the queued command runs; it executes after this
            // handler returns.
            doc.SendStringToExecute("EVDERIAReport ", true, false, false);
        }

        void Button_ClickInsert(object sender, RoutedEventArgs e)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            _dragData = ProductTreeView.SelectedItem;
            if (_dragData is Product)
            {
                // launch the drag and drop i.e. insert methods.
                Program.ScaleFactor = this.ScaleFactor;
                Program.SelectedProduct = _dragData as Product;
                doc.SendStringToExecute("EVDERIAInsert ", true, false, false);
                // Gives keyboard focus to the drawing window so the command's prompts get input
                // instead of the palette.
                SetFocus(doc.Window.Handle);
            }
        }


        void Button_ClickConvertTo2D(object sender, RoutedEventArgs e)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            doc.SendStringToExecute("EVDERIAConvertTo2D ", true, false, false);
            SetFocus(doc.Window.Handle);
        }

        private void Button_ConvertTo3D_Click(object sender, RoutedEventArgs e)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            doc.SendStringToExecute("EVDERIAConvertTo3D ", true, false, false);
            SetFocus(doc.Window.Handle);
        }

        /// <summary>
        /// Blocks the palette until the library manager exits, then reloads the configuration and
        /// rebuilds toc the same way as on load.
        /// </summary>
        private void buttonLibraryManager_Click(object sender, RoutedEventArgs e)
        {
            String dir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            System.Diagnostics.Process process = System.Diagnostics.Process.Start(System.IO.Path.Combine(dir, "JaldaTra.exe"));
            process.WaitForExit();
            process.Dispose();
            try
            {
                Program.EVDERIAConfig = EVDERIADataManager.EVDERIAConfiguration.LoadConfiguration();
                toc.Clear();

                foreach (EVDERIADataManager.FurnitureLibraryConfiguration lc in Program.EVDERIAConfig.LibraryConfigurations)
                {
                    if (lc.LoadMode == EVDERIADataManager.DownloadMode.NotDownloaded)
                        continue;
                    FurnitureLibrary flTemp = new FurnitureLibrary(lc);
                    if (flTemp.IsValid)
                    {
                        toc.Add(flTemp);
                        if (Program.Libraries.ContainsKey(lc.CatalogCode))
                            Program.Libraries[lc.CatalogCode] = flTemp;
                        else
                            Program.Libraries.Add(lc.CatalogCode, flTemp);
                    }
                }
                if (toc.Count == 0)
                {
                    FurnitureLibrary flTemp = new FurnitureLibrary();
                    toc.Add(flTemp);
                    if (Program.Libraries.ContainsKey(""))
                        Program.Libraries[""] = flTemp;
                    else
                        Program.Libraries.Add("", flTemp);
               }

            }
            catch (Exception ex)
            {
                // Any error while reloading is shown in a message box rather than passed up to
                // AutoCAD.
                System.Windows.MessageBox.Show(ex.Message, "Fabrikam EVDERIA");
            }
        }
        #endregion

        public virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        //http://pinvoke.net/default.aspx/user32.SetFocus
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        extern static IntPtr SetFocus(IntPtr hWnd);
    }
}

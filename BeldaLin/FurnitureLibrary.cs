using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System;
using System.ComponentModel;
using EVDERIADataManager;
using System.Windows.Threading;
using GongSolutions.Wpf.DragDrop;
using System.Windows.Data;

namespace BeldaLin
{
    /// <summary>
    /// Class which contains all information contained in the 1 file.
    /// </summary>
    public class FurnitureLibrary : ISearchable, INotifyPropertyChanged
    {
        #region Private Class Properties

        /// <summary>
        /// The configuration behind CatCode, IsValid and Include3D. The LibraryConfig setter also
        /// raises change notices for those three getters, which have no setters of their own.
        /// </summary>
        private FurnitureLibraryConfiguration _libraryConfig;

        private bool _show = false;
        private bool _isExpanded = false;

        private Dictionary<string, Product> _productMap;
        private ObservableCollection<ProductGroup> _groups;

        private string _name;

        #endregion

        #region Property Accessors

        private FurnitureLibraryConfiguration LibraryConfig
        {
            get { return _libraryConfig; }
            set
            {
                if (_libraryConfig == value) return;
                _libraryConfig = value;

                //OnPropertyChanged doesn't work for getters
                OnPropertyChanged("CatCode");
                OnPropertyChanged("IsValid");
                OnPropertyChanged("Include3D");
                OnPropertyChanged("LibraryConfig");
            }
        }

        #endregion

        #region Interface Implementations

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged = (s, e) => { };

        #endregion

        public bool Show
        {
            get { return _show; }
            set
            {
                if (_show == value) return;
                _show = value;

                OnPropertyChanged("Show");
            }
        }
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (_isExpanded == value) return;
                _isExpanded = value;

                OnPropertyChanged("IsExpanded");
            }
        }

        /// <summary>
        /// Map of all the products in the library
        /// </summary>
        public Dictionary<string, Product> ProductMap
        {
            get { return _productMap; }
            set
            {
                if (_productMap == value) return;
                _productMap = value;

                OnPropertyChanged("IsValid");
                OnPropertyChanged("ProductMap");
            }
        }

        /// <summary>
        /// Finds all the groups and children who are defined in the library
        /// </summary>
        public ObservableCollection<ProductGroup> Groups
        {
            get { return _groups; }
            private set
            {
                if (_groups == value) return;
                _groups = value;

                OnPropertyChanged("IsValid");
                OnPropertyChanged("Groups");
            }
        }

        /// <summary>
        /// Gets the Catalog Code associated with the Library
        /// </summary>
        public string CatCode { get { return LibraryConfig.CatalogCode; } }

        /// <summary>
        /// Gets or sets the name of the library 
        /// </summary>
        public string name
        {
            get { return _name; }
            set
            {
                if (string.Equals(_name, value)) return;
                _name = value;

                OnPropertyChanged("name");
            }
        }

        /// <summary>
        /// Gets a value indicating whether the Catalog file is valid
        /// </summary>
        public bool IsValid
        {
            get
            {
                // A library with at least one product and one group is valid. Otherwise validity
                // rests on the catalog code being longer than three characters, so an empty
                // library with a code like "ABCD" still counts as valid.
                if (ProductMap.Count > 0 && Groups.Count > 0) return true;
                if (LibraryConfig.CatalogCode.Length <= 3) return false;
                return true;
            }
        }

        /// <summary>
        /// find out if we are looking for 3D files. 
        /// </summary>
        public bool Include3D {
            get {
                return LibraryConfig.Include3D;
            }
        }
        #endregion


        /// <summary>
        /// Creates an empty dummy library
        /// </summary>
        public FurnitureLibrary()
        {
            // Set first because CatCode, IsValid and Include3D all read from the configuration.
            LibraryConfig = new FurnitureLibraryConfiguration();
            name = "No libraries were found, please use the library manager to add libraries";
            ProductMap = new Dictionary<string, Product>();
            Groups = new ObservableCollection<ProductGroup>();

            Show = true;
        }

        /// <summary>
        /// Constructor to create library from toc and product files
        /// </summary>
        /// <param name="flConfig">study configuration</param>
        public FurnitureLibrary(FurnitureLibraryConfiguration flConfig)
        {
            // Assigned before anything else: CatCode below and the IsValid notices raised by the
            // next two setters read from it.
            LibraryConfig = flConfig;
            ProductMap = new Dictionary<string, Product>();       //initialize Product map
            Groups = new ObservableCollection<ProductGroup>();

            Show = true;

            using (SIFData SIF = Program.EVDERIAConfig.GetSIFData(CatCode))
            {
                // An invalid SIF leaves this library with no groups or products. It stays shown,
                // and IsValid then rests on the catalog code length alone.
                if (!SIF.IsValid) return;

                // create table of contents, check for valid instance
                using (StreamReader toc = new StreamReader(SIF.GetToc()))
                { 
                    if (toc == null) return;

                    string[] tokens = null;   // reused to hold string tokens that have been stripped
                    string cmd = "";           // holds the command (tag) from the toc file

                    // first line of Toc file has Study description in it.
                    // parse it, and store away for the database
                    string line = toc.ReadLine();

                    // An empty first line ends loading with no groups, no products and the name
                    // left unset.
                    if (string.IsNullOrEmpty(line)) return;

                    line = line.Trim();

                    // Only the text between the first '=' and any second '=' is used. For example,
                    // a header "X=Office Seating" with catalog code "ABC" gives the name "ABC -
                    // Office Seating".
                    tokens = line.Split('=');                       // remove header info
                    
                    name = string.Format("{0} - {1}", CatCode, tokens[1]);           // set title bar

                    // The last group opened by an SL line. PN lines are added to it, and the next
                    // SL line's level is compared against it.
                    ProductGroup currentGroup = null;

                    // start reading toc
                    while (true)
                    {
                        ProductGroup group = null;

                        line = toc.ReadLine();                  // read next line from file
                        if (line == null) break;                // check for EOF
                        if (string.IsNullOrEmpty(line)) continue;
                        line = line.Trim();                     // trim off whitespace
                        if (string.IsNullOrEmpty(line)) continue;   // skip blank lines

                        tokens = line.Split('=');               // get the command out of the line
                        cmd = tokens[0];                        // store away the command

                        switch (cmd)                            // evaluate command
                        {
                            case "SL":                          // start new shelf/group

                                group = new ProductGroup(tokens[1], currentGroup);

                                // Level 0, or no group open yet, always starts a root group, with
                                // no parent. A deeper level nests directly under the current group
                                // whatever the gap, so level 1 followed by level 3 still makes a
                                // direct child.
                                if (group.level == 0 || currentGroup == null)
                                {
                                    group.Parent = null;
                                    Groups.Add(group);
                                }
                                else if (group.level > currentGroup.level)
                                    currentGroup.Groups.Add(group);
                                else if (group.level == currentGroup.level)
                                {
                                    // Same level: the new group becomes a sibling and shares the
                                    // current group's parent, or is a root beside a root.
                                    group.Parent = currentGroup.Parent;
                                    (currentGroup.Parent == null ? Groups : currentGroup.Parent.Groups).Add(group);
                                }
                                else if (group.level < currentGroup.level)
                                {
                                    // Shallower level: climb to the ancestor at the new group's
                                    // level and attach beside it. If no ancestor has that level,
                                    // the group becomes a root.
                                    while ((currentGroup != null) && (group.level != currentGroup.level))
                                    {
                                        currentGroup = currentGroup.Parent;
                                    }
                                    if (currentGroup == null)
                                    {
                                        group.Parent = null;
                                        Groups.Add(group);
                                    }
                                    else
                                    {
                                        group.Parent = currentGroup.Parent;
                                        (currentGroup.Parent == null ? Groups : currentGroup.Parent.Groups).Add(group);
                                    }
                                }

                                // Every SL line becomes the current group, so following PN lines
                                // and the next SL line's level are relative to it.
                                currentGroup = group;

                                break;

                            case "PN":                          // add new part number to map

                                // The map is keyed by the trimmed part number.
                                string l = tokens[1].Trim();     // store part number, strip off whitespace

                                // check to see if the map already has the part
                                if (ProductMap.ContainsKey(l) )
                                {
                                    currentGroup.Products.Add( ProductMap[l] );
                                    continue;
                                }

                                Product item = new Product(tokens[1], CatCode);    // create object and store it
                                currentGroup.Products.Add(item);
                                ProductMap.Add(item.PartNumber, item);

                                break;
                        }
                    }
                }

                // product file is mainly statistics, but also has the part name, etc.  These come from the 
                // database, so there will only be a select few that we need to glean from the database.  Rest
                // will be skipped
                using (StreamReader pfile = new StreamReader(SIF.GetProduct()))
                { 
	                if (pfile == null) return;  // check for valid file handle

	                string[] tokens = null;     // reused to hold string tokens that have been stripped
	                string cmd = "";            // holds the command (tag) from the toc file
	                string line = null;
	                // Set by each PN line. Tags before the first PN are ignored, and later tags
	                // apply to the last part number seen.
	                Product item = null;

                    while (true)                    // read line at a time
	                {
	                    line = pfile.ReadLine();    // get next line from the file

	                    if (line == null) break;    // end of file?

	                    if (string.IsNullOrEmpty(line)) continue;
	                    line = line.Trim();         // trim off whitespace

	                    if (string.IsNullOrEmpty(line)) continue;   // skip blank lines
	                    tokens = line.Split('=');   // get the command out of the line

	                    cmd = tokens[0];            // store away the command

	                    switch (cmd)                // evaluate command
	                    {
                            case "DH":              // Default height
                                if (item == null) break;
                                item.DefaultHeight = tokens[1].Trim();
                                break;

                            case "PD":              // product description
                                if (item == null) break;
                                item.Description = tokens[1].Trim();
                                break;

                            case "PV":              // 2D Side elevation
                                if (item == null) break;
                                // Compared before trimming, so only the exact placeholder with two
                                // leading spaces after '=' is skipped; that leaves the file name
                                // unset.
                                if (tokens[1] == "  ----") break;
                                item.dname2d = tokens[1].Trim();
                                break;

                            case "3D":              // 3D File
                                if (item == null) break;
                                if (tokens[1] == "  ----") break;
                                item.dname3d = tokens[1].Trim();
                                break;

                            case "GC":              // Generic Cat Code
                                if (item == null) break;
                                item.GenericCode = tokens[1].Trim();
                                break;

                            case "PN":              // Part number
                                // The part must already be in ProductMap from the table of
                                // contents. An unknown part number throws KeyNotFoundException.
                                item = ProductMap[tokens[1].Trim()];
                                break;

                            case "NT":              // Package count
                                // A non-numeric count throws FormatException from Convert.ToInt32.
                                if (item != null)
                                    item.PackageCount = Convert.ToInt32(tokens[1].Trim());
                                break;
	                    }
                    }
                }
            }
            
        }

        /// <summary>
        /// Interface method to search through and pick the products and groups
        /// </summary>
        /// <param name="searchString"> Current search string </param>
        /// <returns> true - if the group or its children have a match, show this group, false - hide this group</returns>
        public bool Search(string searchString)
        {
            bool state = false; //state showing if any productgroup were valid.

            // Every group is searched without stopping at the first match, so each one updates its
            // own Show.
            foreach (ISearchable s in Groups)
            {
                if (s.Search(searchString))
                    state = true;
            }

            // Also shown when the search string is empty or appears in the library name, if it has
            // one; both sides are upper-cased so case is ignored.
            if (state || string.IsNullOrEmpty(searchString) || (name != null && name.ToUpper().Contains(searchString.ToUpper())))
                state = true; 


            Show = state;

            return state;
        }

        /// <summary>
        /// part of the ISearchable interface, refreshes the datatemplates to reflect all the changes in the search
        /// </summary>
        public void Refresh()
        {
            ICollectionView view = CollectionViewSource.GetDefaultView(Groups);
            // Filters the default view of Groups so that groups whose Show is false are hidden.
            // Children refresh before the view is rebuilt.
            view.Filter = obj => ((ISearchable)obj).Show;

            foreach (ISearchable s in Groups)
            {
                s.Refresh();
            }

            view.Refresh();
        }

        /// <summary>
        /// Used after a search operation to expand all the children containing the search string
        /// </summary>
        public void ExpandShown()
        {
            // Expands this library and only the first shown group, then stops; later matching
            // groups stay collapsed.
            foreach (ISearchable p in Groups)
            {
                if (p.Show)
                {
                    IsExpanded = true;
                    p.ExpandShown();
                    break;
                }
            }
           
        }

        /// <summary>
        /// A library can not be dragged
        /// </summary>
        public bool CanDrag()
        {
            return false;
        }

        /// <summary>
        /// Nothing can be dropped on a library
        /// </summary>
        public bool CanDrop()
        {
            return false;
        }

        /// <summary>
        /// Data carried along when dragging
        /// </summary>
        public object DragData()
        {
            return this;
        }

        #region INotification overrides

        public virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate first means an unsubscribe between the check and the call
            // cannot leave it null.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

    }
}

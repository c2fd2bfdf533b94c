using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Data;

namespace BeldaLin
{   
    #region item interace
    /// <summary>
    /// The interface that enables users to use the same searching and refreshing methods
    /// </summary>
    public interface ISearchable
    {
        bool Show { get; set; }
        bool IsExpanded { get; set; }
        bool Search(string aText);
        void Refresh();
        void ExpandShown();
        bool CanDrag();
        bool CanDrop();
        object DragData();
    }

    #endregion
    #region Part class

    /// <summary>
    /// An individual Product, an item in KPRO or one of the "poorman" items
    /// </summary>
    public class Product : ISearchable, INotifyPropertyChanged
    {
        private bool show;
        private bool isExpanded;
        private string partNumber;
        private string description;
        private int quantity;
        private string defaultHeight;
        private string blockName2d;
        private string blockName3d;
        private string genericCode;
        private string catCode;
        private string dnameo2d;
        private string dnameo3d;
        private int packageCount;

        /// <summary>
        /// Message to display when a 2d drawing is not available.
        /// </summary>
        private string NoGraphicMsg2d
        {
            get
            {
                return string.Format("There is no 2D graphic available for {0} - {1},\nthere is nothing to insert.", PartNumber, Description);
            }
        }

        /// <summary>
        /// the message to display when a 3d drawing is not available
        /// </summary>
        private string NoGraphicMsg3d
        {
            get
            {
                return string.Format("There is no 3D graphic available for {0} - {1},\nthere is nothing to insert.", PartNumber, Description);
            }
        }

        #region Implements the INotifyPropertyChanged
        /// <summary>
        /// The event that gets fired when properties are changed on this object.  Most of this class's
        /// properties can be subscribed to to be notified when a WPF property changes on this object.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        /// <summary>
        /// To hide this item or not
        /// </summary>
        public bool Show
        {
            get { return show; }
            set
            {
                if (show == value) return;
                show = value;
                OnPropertyChanged("Show");
            }
        }

        /// <summary>
        /// Expanded or not
        /// </summary>
        public bool IsExpanded
        {
            get { return isExpanded; }
            set
            {
                if (isExpanded == value) return;
                isExpanded = value;
                OnPropertyChanged("IsExpanded");
            }
        }

        /// <summary>
        /// The part number for the Product
        /// </summary>
        public string PartNumber
        {
            get { return partNumber; }
            set
            {
                // Setters raise PropertyChanged only when the value really changes, which avoids
                // redundant binding updates.
                if (String.Equals(partNumber, value, StringComparison.Ordinal)) return;
                partNumber = value;
                // The no-graphic messages and Display are derived from PartNumber, so bindings to
                // them are notified as well.
                OnPropertyChanged("NoGraphicMsg2d");
                OnPropertyChanged("NoGraphicMsg3d");
                OnPropertyChanged("Display");
                OnPropertyChanged("PartNumber");
            }
        }

        /// <summary>
        /// The description of the Product
        /// </summary>
        public string Description
        {
            get { return description; }
            set
            {
                if (String.Equals(description, value, StringComparison.Ordinal)) return;
                description = value;
                // These derived values also depend on Description.
                OnPropertyChanged("NoGraphicMsg2d");
                OnPropertyChanged("NoGraphicMsg3d");
                OnPropertyChanged("Display");
                OnPropertyChanged("Description");
            }
        }
        
        /// <summary>
        /// the quantity to insert
        /// </summary>
        public int Quantity
        {
            get { return quantity; }
            set
            {
                if (quantity == value) return;
                quantity = value;
                OnPropertyChanged("Quantity");
            }
        }
        /// <summary>
        /// Height to insert the drawing in modelspace, only used w/ 3d drawings
        /// </summary>
        public string DefaultHeight
        {
            get { return defaultHeight; }
            set
            {
                if (String.Equals(defaultHeight, value, StringComparison.Ordinal)) return;
                defaultHeight = value;
                OnPropertyChanged("DefaultHeight");

            }
        }
        /// <summary>
        /// the block name to create for the 2d drawing, generally P_ + PartNumber
        /// </summary>
        public string BlockName2d
        {
            get { return blockName2d; }
            set
            {
                if (String.Equals(blockName2d, value, StringComparison.Ordinal)) return;
                blockName2d = value;
                OnPropertyChanged("BlockName2d");
            }
        }

        /// <summary>
        /// the block name to create for the 3d drawing, generally 3_ + PartNumber
        /// </summary>
        public string BlockName3d
        {
            get { return blockName3d; }
            set
            {
                if (String.Equals(blockName3d, value, StringComparison.Ordinal)) return;
                blockName3d = value;
                OnPropertyChanged("BlockName3d");
            }
        }
        
        /// <summary>
        /// When the manufacturer supplied code used, this is the code
        /// </summary>
        public string GenericCode
        {
            get { return genericCode; }
            set
            {
                if (String.Equals(genericCode, value, StringComparison.Ordinal)) return;
                genericCode = value;
                OnPropertyChanged("GenericCode");
            }
        }

        /// <summary>
        /// The code that will be inserted on drawings by inserting the catalog sheet, this is used
        /// to get the corresponding content.
        /// </summary>
        public string CatCode
        {
            get { return catCode; }
            set
            {
                if (String.Equals(catCode, value, StringComparison.Ordinal)) return;
                catCode = value;
                OnPropertyChanged("CatCode");
            }
        }

        /// <summary>
        /// The Display value that gets shown by the tree view
        /// </summary>
        public string Display
        {
            get
            {
                // For example, this gives "1234" with no description, or "1234 - Chair" with one.
                if (String.IsNullOrEmpty(Description))
                    return PartNumber;
                else
                    return String.Format("{0} - {1}", PartNumber, Description);
            }
        }

        /// <summary>
        /// The name of the drawing in EVDERIA's network folders
        /// </summary>
        public string dname2d
        {
            get { return dnameo2d; }
            set
            {
                if (String.Equals(dnameo2d, value, StringComparison.Ordinal)) return;
                dnameo2d = value;
                OnPropertyChanged("dname2d");
            }
        }

        /// <summary>
        /// the name of the 3d file in EVDERIA's network folders
        /// </summary>
        public string dname3d
        {
            get { return dnameo3d; }
            set
            {
                if (String.Equals(dnameo3d, value, StringComparison.Ordinal)) return;
                dnameo3d = value;
                OnPropertyChanged("dname3d");
            }
        }

        /// <summary>
        /// the version number of the package, increments each time it is updated
        /// </summary>
        public int PackageCount
        {
            get { return packageCount; }
            set
            {
                if (packageCount == value) return;
                packageCount = value;
                OnPropertyChanged("PackageCount");

            }
        }
        #endregion
        #region variables

        /// <summary>
        /// General constructor
        /// </summary>
        /// <param name="pPartNumber"></param>
        /// <param name="catCode"></param>
        public Product(string pPartNumber, string catCode)
        {
            // A null pPartNumber throws. The trimmed value is assigned first so the block names
            // below are built from the trimmed part number.
            this.PartNumber = pPartNumber.Trim();
            this.Description = "";
            // For example, part 1234 gives block names P_1234 and 3_1234. These names are not
            // updated if PartNumber changes later.
            this.BlockName2d = "P_" + PartNumber;
            this.BlockName3d = "3_" + PartNumber;
            this.GenericCode = "";
            this.DefaultHeight = "0";
            this.CatCode = catCode;
            this.Show = true;
            this.Quantity = 1;
            this.PackageCount = 1;
        }

        /// <summary>
        /// Determines if part should be shown in search.  C)Hecks the part number or description
        /// for a match, also checks for null.
        /// </summary>
        /// <param name="searchString"></param>
        /// <returns></returns>
        public bool Search(string searchString)
        {
            // A null or empty search shows every product. The match is a case-insensitive
            // substring test on the part number or the description. Description is set to "" in
            // the constructor, so it is not null here unless it is later assigned null.
            if (String.IsNullOrEmpty(searchString) ||
                PartNumber.ToUpper().Contains(searchString.ToUpper()) || Description.ToUpper().Contains(searchString.ToUpper()))
                Show = true;
            else
                Show = false;
            return Show;
        }
        /// <summary>
        /// Refreshes the view
        /// </summary>
        public void Refresh()
        {
        }
        /// <summary>
        /// Determines if it should be expanded or not.
        /// </summary>
        public void ExpandShown()
        {
            // A product is expanded exactly when it is shown by the last search.
            IsExpanded = Show;
        }
        #endregion

        #region file retrieval functions
        /// <summary>
        /// Gets the 2d drawing from EVDERIA's Network sharing, renames it to P_PartNumber
        /// </summary>
        /// <returns></returns>
        public string Get2d()
        {
            string fileName2d=Program.EVDERIAConfig.Get2dDrawing(this.dname2d, this.dname3d, this.CatCode);
            if (!String.IsNullOrEmpty(fileName2d)&&File.Exists(fileName2d))
            {
                // The fetched file is renamed in its own folder to P_ + PartNumber, keeping its
                // extension. For example, a fetched .dwg for part 1234 becomes P_1234.dwg.
                string newFile=Path.Combine(Path.GetDirectoryName(fileName2d),
                    "P_" + this.PartNumber+Path.GetExtension(fileName2d));
                // File.Move throws when the destination already exists. Any earlier P_ file is
                // deleted first, and File.Delete does nothing when the file is absent.
                File.Delete(newFile);
                File.Move(fileName2d, newFile);
                return newFile;
            }
            // Null means no 2D file was returned or it does not exist. DragData skips it.
            return null;
        }

        /// <summary>
        /// Gets the 3d drawing from EVDERIA's Network sharing, renames it to 3_PartNumber
        /// </summary>
        /// <returns></returns>
        public string Get3d()
        {
            string fileName3d = Program.EVDERIAConfig.Get3dDrawing(this.dname2d, this.dname3d, this.CatCode);
            if (!String.IsNullOrEmpty(fileName3d) && File.Exists(fileName3d))
            {
                // The same rename as Get2d, with the 3_ prefix. For example, part 1234 becomes
                // 3_1234 plus the fetched extension.
                string newFile = Path.Combine(Path.GetDirectoryName(fileName3d),
                    "3_" + this.PartNumber+Path.GetExtension(fileName3d));
                File.Delete(newFile);
                File.Move(fileName3d, newFile);
                return newFile;
            }
            return null;
        }
        /// <summary>
        /// Returns object stating whether it can be dragged
        /// </summary>
        /// <returns></returns>

        public bool CanDrag()
        {
            // Only products can start a drag. Groups return false.
            return true;
        }

        /// <summary>
        /// Returns true if an object can be dropped on this object.
        /// </summary>
        /// <returns></returns>
        public bool CanDrop()
        {
            return false;
        }

        /// <summary>
        /// The drag data when a drag event is initiated
        /// </summary>
        /// <returns></returns>
        public object DragData()
        {
            List<string> data = new List<string>();
            // Every drag fetches and renames the files again. The result holds 0, 1 or 2 paths, 2D
            // first, and can be an empty array.
            string fileName2d = this.Get2d();
            if (fileName2d != null)
                data.Add(fileName2d);
            fileName2d = this.Get3d();
            if (fileName2d != null)
                data.Add(fileName2d);
            // The returned paths are also recorded in Program.TempFiles.
            Program.TempFiles.AddRange(data);
            return data.ToArray();
        }
        #endregion
        /// <summary>
        /// Called when a properties values are changed
        /// </summary>
        /// <param name="propertyName"></param>
        public virtual void OnPropertyChanged(string propertyName)
        {
            // PropertyChanged starts with an empty delegate and is never null, so this call needs
            // no null check.
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
    #endregion
    #region Group Class
    /// <summary>
    /// An individual Group.  A group can contain Products or Subgroups, refer to 
    /// _subItems to get a collection of both products and subgroups.
    /// </summary>
    public class ProductGroup:ISearchable,INotifyPropertyChanged
    {
        private ObservableCollection<ISearchable> subItems;
        private bool show;
        private bool isExpanded;
        private ObservableCollection<ProductGroup> groups;
        private ObservableCollection<Product> products;
        private string namev;
        private int levelv;
        private ProductGroup parent;

        #region properties
        /// <summary>
        /// The collection of both groups and products.
        /// </summary>
        private ObservableCollection<ISearchable> _subItems {
            get { return subItems; }
            set
            {
                if (subItems == value) return;
                subItems = value;
                // The public SubItems is raised too, because that is the name bindings use for
                // this collection.
                OnPropertyChanged("SubItems");
                OnPropertyChanged("_subItems");
            }
        }
        #endregion
        #region Implements the INotifyPropertyChanged interface

        /// <summary>
        /// Tied to the Product class's properties, allows you to subscribe to wpf property change events
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate{};

        /// <summary>
        /// Whether item shows or not
        /// </summary>
        public bool Show
        {
            get { return show; }
            set
            {
                if (show == value) return;
                show = value;
                OnPropertyChanged("Show");
            }
        }

        /// <summary>
        /// Expanded or not
        /// </summary>
        public bool IsExpanded
        {
            get { return isExpanded; }
            set
            {
                if (isExpanded == value) return;
                isExpanded = value;
                OnPropertyChanged("IsExpanded");
            }
        }

        /// <summary>
        /// A list of subgroups
        /// </summary>
        public ObservableCollection<ProductGroup> Groups
        {
            get { return groups; }
            private set
            {
                if (groups == value) return;
                groups = value;
                OnPropertyChanged("SubItems"); ;
                OnPropertyChanged("Groups");
            }
        }

        /// <summary>
        /// A list of products
        /// </summary>
        public ObservableCollection<Product> Products
        {
            get { return products; }
            private set
            {
                if (products == value) return;
                products = value;
                OnPropertyChanged("SubItems"); ;
                OnPropertyChanged("Products");
            }
        }

        /// <summary>
        /// The group name, this is how it is determined what this group is for KPRO.
        /// </summary>
        public string name
        {
            get { return namev; }
            set
            {
                if (String.Equals(namev, value, StringComparison.Ordinal)) return;
                namev = value;
                OnPropertyChanged("name");
            }
        }

        /// <summary>
        /// The level of the group, determined by the group name structure.
        /// The toc (table of contents) is the highest group, and should be level=0.
        /// </summary>
        public int level
        {
            get { return levelv; }
            set
            {
                if (levelv == value) return;
                levelv = value;
                OnPropertyChanged("level");
            }
        }

        /// <summary>
        /// The parent group that this subgroup is within.  If this is the toc (table of contents)
        /// then the parent should be null.
        /// </summary>
        public ProductGroup Parent
        {
            get { return parent; }
            set
            {
                if (parent == value) return;
                parent = value;
                OnPropertyChanged("Parent");

            }
        }
        /// <summary>
        /// The collection of items that includes both Products and Groups.
        /// Gets all _subItems
        /// </summary>
        public ObservableCollection<ISearchable> SubItems
        {
            get
            {
                // SubItems is built once, on first read: groups first, then products. Items added
                // to Groups or Products after that first read do not appear in SubItems, so the
                // tree and the search never see them.
                if (_subItems == null)
                {
                    _subItems = new ObservableCollection<ISearchable>();
                    foreach (ISearchable grp in Groups)
                    {
                        _subItems.Add(grp);
                    }
                    foreach (ISearchable prod in Products)
                    {
                        _subItems.Add(prod);
                    }
                }
                return _subItems;
            }
        }
        #endregion

        #region variables

        /// <summary>
        /// General constructor
        /// </summary>
        /// <param name="pName"></param>
        /// <param name="pParent"></param>
        public ProductGroup(string pName, ProductGroup pParent)
        {
            // Parent is null for the top-level group, which is level 0.
            this.Parent = pParent;
            // Level must be computed from the untrimmed pName, because the leading whitespace
            // encodes the depth. Swapping this with the next line would make every group level 0.
            // A null pName throws here.
            this.level = TocLevel(pName);
            this.name = pName.Trim();
            // Groups and Products must exist before SubItems is first read, because its lazy build
            // enumerates both and would throw on null.
            this.Groups = new ObservableCollection<ProductGroup>();
            this.Products = new ObservableCollection<Product>();
            this.Show = true;
        }

        /// <summary>
        /// Determines the level of a group, based on the name structure (AKA KPRO)
        /// </summary>
        /// <param name="aSL"></param>
        /// <returns></returns>
        private int TocLevel(string aSL)
        {
            //determines the toc level, 
            int nLevel=0;
            int nLen1=aSL.Length;
            aSL=aSL.Trim();
            int nLen2=aSL.Length;
            // The level is ceil(whitespace count / 3), where the count is the characters that Trim
            // removes from both ends. For example, 6 spaces gives level 2, 7 gives 3, and none
            // gives 0. The subtraction of nLMod keeps the division exact before rounding up.
            int nLMod=(nLen1-nLen2)%3;
            nLevel=(nLen1-nLen2-nLMod)/3;
            if (nLMod > 0) nLevel++;
            return nLevel;
        }

        /// <summary>
        /// Recusrive search method, Will search all _subItems for matching Part Descriptions and Part Numbers
        /// </summary>
        /// <param name="searchString"></param>
        /// <returns></returns>
        public bool Search(string searchString)
        {
            //recursively determine if show should be true for a subitem
            bool show = false;
            // Every child is visited without stopping at the first match, so each child's Show is
            // recomputed. Stopping early would leave later children with a stale Show from the
            // previous search.
            foreach (ISearchable si in this.SubItems)
            {
                if (si.Search(searchString))
                show = true;
            }
            // A group stays shown when any child matches, when the search is null or empty, or
            // when its own name contains the text. In the last case its children keep whatever
            // Show their own search gave, so a matching group can be shown with all its children
            // hidden.
            if (show || String.IsNullOrEmpty(searchString) || name.ToUpper().Contains(searchString.ToUpper()))
                show = true;
            this.Show = show;
            return show;
        }
        /// <summary>
        /// Forces a refresh on the current item
        /// </summary>
        public void Refresh()
        {
            // GetDefaultView returns the one view shared by every binding to this collection. The
            // filter therefore hides items with Show false wherever SubItems is bound.
            ICollectionView view=CollectionViewSource.GetDefaultView(this.SubItems);            
            view.Filter=delegate(object obj){return ((ISearchable)obj).Show;};
            // Children are refreshed before this view, so nested filters are in place when this
            // level re-evaluates.
            foreach (ISearchable si in SubItems) si.Refresh();
            view.Refresh();

        }

        /// <summary>
        /// Sets the IsExpanded flag to the tree when the search return a result
        /// </summary>
        public void ExpandShown()
        {
            // Only the first shown child is descended into. The group is expanded only if at least
            // one child is shown. IsExpanded is never cleared here.
            foreach (ISearchable si in this.SubItems) { 
                if (si.Show) { 
                    IsExpanded = true;
                    si.ExpandShown();
                    break;
                }
            }
        }
        /// <summary>
        /// Returns object that states whether an event can be dragged.
        /// </summary>
        /// <returns></returns>

        public bool CanDrag()
        {
            return false;
        }
        /// <summary>
        /// Determines if an object can be dropped.
        /// </summary>
        /// <returns></returns>
        public bool CanDrop()
        {
            return false;
        }

        /// <summary>
        /// Data that is sent when a drag/drop event starts.
        /// </summary>
        /// <returns></returns>
        public object DragData()
        {
            return this;
        }
        #endregion

        /// <summary>
        /// Called whenever an object's property is changed.
        /// </summary>
        /// <param name="propertyName"></param>
        public virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

    }
    #endregion
}

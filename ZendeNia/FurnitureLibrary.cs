/*
 * Builds a searchable tree of product groups and products from one catalog's table-of-contents and
 * product streams, for binding to a WPF TreeView. The configuration constructor parses the TOC
 * into nested ProductGroup objects by comparing group levels and registers each part number once
 * in ProductMap. It then reads the product stream and fills in details on products found through
 * that map. The palette calls Search, then Refresh, then ExpandShown: Search sets Show on groups
 * and on the library, Refresh applies Show as a filter to the default collection views, and
 * ExpandShown opens the first visible branch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Data;
using Autodesk.AutoCAD.ApplicationServices;

// Tutorial total 6

// Part 1: writing a class structure that can be bound easily to the data
// https://msdn.microsoft.com/library/dd633455.aspx#view7

// Part 2: Style and implement a TreeView
// https://msdn.microsoft.com/library/dd633455.aspx#view8

// Part 3: Writing a Behavior
// https://msdn.microsoft.com/library/dd633455.aspx#view9

// Part 4: Setting Up Data Binding Model
// https://msdn.microsoft.com/library/dd633455.aspx#view10

// Part 5: Implementing a Filter
// https://msdn.microsoft.com/library/dd633455.aspx#view11

// Part 10: Implementing Drag and Drop
// https://msdn.microsoft.com/library/dd633455.aspx#view15
namespace ZendeNia
{
    public class FurnitureLibrary : ISearchable, INotifyPropertyChanged
    {
        #region member variables

        EVDERIADataManager.FurnitureLibraryConfiguration _libconfig;
        /// <summary>
        /// Replacing the configuration also raises CatCode, IsValid and Include3D, because those
        /// properties read through it.
        /// </summary>
        private EVDERIADataManager.FurnitureLibraryConfiguration LibraryConfig
        {
            get { return _libconfig; }
            set
            {
                if (_libconfig == value)
                    return;
                _libconfig = value;
                // PropertyChanged starts as an empty delegate and field initializers run before
                // any constructor body, so these calls work even during construction with no
                // subscribers.
                PropertyChanged(this, new PropertyChangedEventArgs("CatCode"));
                PropertyChanged(this, new PropertyChangedEventArgs("IsValid"));
                PropertyChanged(this, new PropertyChangedEventArgs("Include3D"));
                PropertyChanged(this, new PropertyChangedEventArgs("LibraryConfig"));
            }
        }
        bool _show;
        public bool Show
        {
            get { return _show; }
            set
            {
                if (object.Equals(_show, value))
                    return;
                _show = value;
                PropertyChanged(this, new PropertyChangedEventArgs("Show"));
            }
        }

        bool _isexpanded;
        public bool IsExpanded
        {
            get { return _isexpanded; }
            set
            {
                if (object.Equals(_isexpanded, value))
                    return;
                _isexpanded = value;
                PropertyChanged(this, new PropertyChangedEventArgs("IsExpanded"));
            }
        }

        // productmap
        Dictionary<string, Product> _productMap;
        /// <summary>
        /// Lookups use the trimmed text after '=' in the files; entries are added under each
        /// Product's PartNumber.
        /// </summary>
        public Dictionary<string, Product> ProductMap
        {
            get { return _productMap; }
            set
            {
                if (_productMap == value)
                    return;
                _productMap = value;
                PropertyChanged(this, new PropertyChangedEventArgs("IsValid"));
                PropertyChanged(this, new PropertyChangedEventArgs("ProductMap"));
            }
        }

        // group items
        ObservableCollection<ProductGroup> _groupitems;
        /// <summary>
        /// Holds only the top-level groups; deeper groups sit in each group's own Groups
        /// collection.
        /// </summary>
        public ObservableCollection<ProductGroup> Groups
        {
            get { return _groupitems; }
            private set
            {
                if (_groupitems == value) return;
                _groupitems = value;
                PropertyChanged(this, new PropertyChangedEventArgs("IsValid"));
                PropertyChanged(this, new PropertyChangedEventArgs("Groups"));
            }
        }
        
        // catalog name
        public String CatCode
        {
            // Reads straight through the configuration, so it follows any change to LibraryConfig.
            get { return LibraryConfig.CatalogCode; }
        }

        // the file name
        string _name;
        public string name
        {
            get { return _name; }
            set
            {
                if (string.Equals(_name, value, StringComparison.Ordinal))
                    return;
                _name = value;
                PropertyChanged(this, new PropertyChangedEventArgs("name"));
            }
        }

        public bool IsValid
        {
            get
            {
                // Valid when parsing produced both products and groups, or when the catalog code
                // is longer than three characters even if nothing was parsed. For example, a
                // four-character code with an empty TOC still counts as valid.
                if ((ProductMap.Count > 0 && Groups.Count > 0) || (LibraryConfig.CatalogCode.Length > 3))
                    return true;
                else
                    return false;
            }
        }

        public bool Include3D
        {
            get { return LibraryConfig.Include3D; }
        }

        #endregion

        #region Always Init
        public event PropertyChangedEventHandler PropertyChanged = (s, e) => { };

        // initialize blank
        public FurnitureLibrary()
        {
            // Placeholder used when no library loads; its name is the message the tree shows, and
            // Show is set so it passes the filter.
            LibraryConfig = new EVDERIADataManager.FurnitureLibraryConfiguration();
            name = "No libraries were found, please use the library manager to add libraries";

            ProductMap = new Dictionary<string, Product>();
            Groups = new ObservableCollection<ProductGroup>();
            Show = true;
        }

        public FurnitureLibrary(EVDERIADataManager.FurnitureLibraryConfiguration flConfig)
        {
            Stream stream;
            string line;
            string[] tokens = null;
            string code = "";
            string tempstring;

            // Set first because CatCode, used for GetSIFData and the display name, reads from it.
            LibraryConfig = flConfig;

            ProductMap = new Dictionary<string, Product>();
            Groups = new ObservableCollection<ProductGroup>();
            Show = true;

            // Disposing the SIFData ends both reads. When it is not valid, the library stays empty
            // with Show true.
            using (EVDERIADataManager.SIFData sd = Program.EVDERIAConfig.GetSIFData(CatCode))
            {
                if (!sd.IsValid)
                {
                    return;
                }
                // internally it reads the catalog and then starts looking into the products by that
                // get toc table 
                stream = sd.GetToc();
                using (StreamReader fs_Toc = new StreamReader(stream))
                {
                    if (fs_Toc != null)
                    {
                        // The first line is a header whose value becomes the display name. For
                        // example, "X=Office Chairs" in catalog ABC gives "ABC - Office Chairs".
                        line = fs_Toc.ReadLine();
                        // An empty or missing header ends construction with no groups or products.
                        if (string.IsNullOrEmpty(line))
                            return;
                        line = line.Trim();
                        tokens = line.Split('=');
                        name = string.Format("{0} - {1}", CatCode, tokens[1]);

                        // first group has no parent
                        ProductGroup parentgroup = null;

                        // loop
                        while ((line = fs_Toc.ReadLine()) != null)
                        {
                            if (string.IsNullOrEmpty(line))
                                continue;
                            line = line.Trim();
                            // Checked again after Trim so lines holding only whitespace are
                            // skipped too.
                            if (string.IsNullOrEmpty(line))
                                continue;
                            // Only the text between the first and second '=' is used as the value.
                            tokens = line.Split('=');
                            code = tokens[0];
                            // An SL line starts a group. parentgroup holds the previously parsed
                            // group, not necessarily the parent, and the new group's level
                            // compared with it decides where the new group is attached.
                            if (code == "SL")
                            {
                                ProductGroup parsedproductgroup = new ProductGroup(tokens[1], parentgroup);
                                // https://stackoverflow.com/questions/5456279/what-is-going-on-with-expand-collapse-all-behaviors-in-mvvm-based-wpf-treeview
                                if (parsedproductgroup.level == 0 || parentgroup == null)
                                {
                                    // Root Level 0 has no parent so add directly to Groups
                                    parsedproductgroup.Parent = null;
                                    // A level-0 group, or the first group in the file, goes to the
                                    // root.
                                    Groups.Add(parsedproductgroup);
                                }
                                else if (parsedproductgroup.level > parentgroup.level)
                                {
                                    // child level
                                    parentgroup.Groups.Add(parsedproductgroup);
                                }
                                else if (parsedproductgroup.level == parentgroup.level)
                                {
                                    // parent level up
                                    parsedproductgroup.Parent = parentgroup.Parent;
                                    (parentgroup.Parent == null ? Groups : parentgroup.Parent.Groups).Add(parsedproductgroup); // add it to grandparent's list, or the top
                                }
                                else if (parsedproductgroup.level < parentgroup.level)
                                {
                                    // go up levels until a match is found, if at grandparent, null it and add to grpitems
                                    for (; parentgroup != null && parsedproductgroup.level != parentgroup.level; //  keep going up
                                        parentgroup = parentgroup.Parent) { }
                                    // Example: after groups at levels 0, 1 and 2, a new level-1
                                    // group walks up from the level-2 group to the level-1 group
                                    // and is added beside it, under the level-0 group. A level
                                    // that never matches leaves parentgroup null, so the group
                                    // goes to the root.
                                    if (parentgroup == null)
                                    {
                                        parsedproductgroup.Parent = null; // parent is root
                                        Groups.Add(parsedproductgroup);
                                    }
                                    else // parent found
                                    {
                                        parsedproductgroup.Parent = parentgroup.Parent; // at the level of parent, so one value less
                                        (parentgroup.Parent == null ? Groups : parentgroup.Parent.Groups).Add(parsedproductgroup);
                                    }
                                }
                                // Every SL, whatever the branch, becomes the reference for the
                                // next group and the group that receives the following PN lines.
                                parentgroup = parsedproductgroup; // becomes new parent
                            }
                            else if (code == "PN")
                            {
                                // A part number listed under several groups shares one Product
                                // instance, so details read later apply everywhere it appears.
                                tempstring = tokens[1].Trim();

                                // Generate the product
                                if (!ProductMap.ContainsKey(tempstring))
                                {
                                    Product s = new Product(tokens[1], CatCode);
                                    parentgroup.Products.Add(s);
                                    ProductMap.Add(s.PartNumber, s);
                                }
                                else // found, only add top the current group
                                    parentgroup.Products.Add(ProductMap[tempstring]);
                            }
                        }
                    }
                }

                // Parse the product file, store the hashkeys for future lookup
                stream = sd.GetProduct();
                using (StreamReader fs_Product = new StreamReader(stream))
                {
                    if (fs_Product != null)
                    {
                        string[] tokens2;
                        string codeString = "";
                        string lineString;

                        // loop
                        Product sProduct = null; // will continuously update
                        // sProduct tracks the last PN line; the DH, PD, PV, 3D, GC and NT lines
                        // that follow apply to it, and such lines before any PN are skipped.
                        while ((lineString = fs_Product.ReadLine()) != null)
                        {
                            if (string.IsNullOrEmpty(lineString))
                                continue;
                            lineString = lineString.Trim();

                            if (string.IsNullOrEmpty(lineString))
                                continue;

                            tokens2 = lineString.Split('=');
                            codeString = tokens2[0];

                            if (codeString == "DH")
                            {
                                if (sProduct == null)
                                    continue;
                                sProduct.DefaultHeight = tokens2[1].Trim();
                            }
                            else if (codeString == "PD")
                            {
                                if (sProduct == null)
                                    continue;
                                sProduct.Description = tokens2[1].Trim();
                            }
                            else if (codeString == "PV")
                            {
                                if (sProduct == null)
                                    continue;
                                // Compared before trimming, so only a value of exactly two spaces
                                // and four dashes counts as having no 2D drawing, which leaves
                                // dname2d unchanged.
                                if (tokens2[1] != "  ----")
                                    sProduct.dname2d = tokens2[1].Trim();
                            }
                            else if (codeString == "3D")
                            {
                                if (sProduct == null)
                                    continue;
                                if (tokens2[1] != "  ----")
                                    sProduct.dname3d = tokens2[1].Trim();
                            }
                            else if (codeString == "GC")
                            {
                                if (sProduct == null)
                                    continue;
                                sProduct.GenericCode = tokens2[1].Trim();
                            }
                            else if (codeString == "PN")
                            {
                                tempstring = tokens2[1].Trim();
                                // Uses the indexer, so the product file may only list part numbers
                                // already read from the TOC.
                                sProduct = ProductMap[tempstring];
                            }
                            else if (codeString == "NT")
                            {
                                if (sProduct == null)
                                    continue;
                                // The NT value must be a whole number, or Convert.ToInt32 throws.
                                sProduct.PackageCount = Convert.ToInt32(tokens2[1].Trim());
                            }
                        } //end of parsing product file
                    }
                }
            }
        }
        #endregion

        #region Interface implementation for ISearchable

        // search for keyword from usercontrol
        public bool Search(string searchString)
        {
            // The loop never breaks, so Search runs on every group, not just the first match.
            bool matched = false;

            foreach (ProductGroup pg in Groups)
            {
                if (pg.Search(searchString))
                    matched = true;
            }

            // A library matches when a group matches, the search is empty, or its name (if it has
            // one) contains the text regardless of case.
            if (matched || String.IsNullOrEmpty(searchString) || (name != null && name.ToUpper().Contains(searchString.ToUpper())))
                matched = true;

            // Stored so the palette's filter on the library list hides non-matching libraries.
            Show = matched;
            return matched;
        }

        // refresh the collection for each product group
        public void Refresh()
        {
            // Items are cast to ISearchable, so every group must implement it; groups with Show
            // false are hidden.
            ICollectionView cg = CollectionViewSource.GetDefaultView(Groups);
            cg.Filter = delegate(object obj)
            {
                return ((ISearchable)obj).Show;
            };
            // Child views are refreshed before this view is refreshed.
            foreach (ProductGroup pg in Groups)
                pg.Refresh();
            cg.Refresh();
        }

        // expand the shown
        public void ExpandShown()
        {
            // Expands this library and only the first shown group, and lets that group expand its
            // own shown branch.
            foreach (ISearchable pg in Groups)
            {
                if (pg.Show)
                {
                    this.IsExpanded = true;
                    pg.ExpandShown();
                    break;
                }
            }
        }
        #endregion

        public virtual void OnPropertyChanged(string propertyName)
        {
            // The handler is never null here because of the empty-delegate initializer.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

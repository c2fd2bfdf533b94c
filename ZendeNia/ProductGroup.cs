/*
 * Models one node in a tree of product groups shown in a WPF view. Each group holds child groups
 * and products and exposes both through one combined SubItems list. It raises PropertyChanged so
 * bound controls update. Filtering runs in two passes: Search walks the tree and sets Show on
 * every node, then Refresh puts a filter on each level's default collection view that hides nodes
 * whose Show is false. ExpandShown can then open the first visible branch.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;

namespace ZendeNia
{
    public class ProductGroup : ISearchable, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing store for the private wrapper below, whose setter raises change notification for
        /// both SubItems and the wrapper itself.
        /// </summary>
        private ObservableCollection<ISearchable> _subItemsStore;
        private ObservableCollection<ISearchable> _subItems
		{
            get
            {
                return _subItemsStore;
            }
            set
            {
                if (_subItemsStore == value) return;
                _subItemsStore = value;
                OnPropertyChanged("SubItems");
                OnPropertyChanged("_subItems");
            }
        }

        private bool _show;
        public bool Show
		{
            get
            {
                return _show;
            }
            set
            {
                if (object.Equals(_show, value)) return;
                _show = value;
                OnPropertyChanged("Show");
            }
        }

        private bool _isExpanded;
        public bool IsExpanded
		{
            get
            {
                return _isExpanded;
            }
            set
            {
                if (object.Equals(_isExpanded, value)) return;
                _isExpanded = value;
                OnPropertyChanged("IsExpanded");
            }
        }

        private ObservableCollection<ProductGroup> _groups;
        public ObservableCollection<ProductGroup> Groups
		{
            get { return _groups; }
            private set
            {
                if (_groups == value) return;
                _groups = value;
                OnPropertyChanged("SubItems");
                OnPropertyChanged("Groups");
            }
        }

        private ObservableCollection<Product> _products;
        public ObservableCollection<Product> Products
		{
            get { return _products; }
            private set
            {
                if (_products == value) return;
                _products = value;
                OnPropertyChanged("SubItems");
                OnPropertyChanged("Products");
            }
        }

        private string _name;
        public string name
		{
            get { return _name; }
            set
            {
                if (string.Equals(_name, value, StringComparison.Ordinal)) return;
                _name = value;
                OnPropertyChanged("name");
            }
        }

        private int _level;
        public int level
		{
            get { return _level; }
            set
            {
                if (object.Equals(_level,value))  return;
                _level = value;
                OnPropertyChanged("level");
            }
        }

        private ProductGroup parent;
        public ProductGroup Parent
		{
            get 
            { 
                return parent;
            }
            set 
            { 
                if(parent == value) 
                    return;
			    parent = value; 
                OnPropertyChanged("Parent"); 
            }
        }

        /// <summary>
        /// Built on first read as all groups followed by all products. It is only filled while the
        /// store is null, so groups or products added after that first read do not appear here.
        /// </summary>
        public ObservableCollection<ISearchable> SubItems
        {
            get
            {
                if (_subItems == null)
                {
                    _subItems = new ObservableCollection<ISearchable>();
                    foreach (var pg in Groups)
                        _subItems.Add(pg);
                    foreach (var p in Products)
                        _subItems.Add(p);
                }
                return _subItems;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        /// <summary>
        /// The level is taken from the untrimmed name, so it must be set before name stores the
        /// trimmed text. A null pName throws inside TocLevel.
        /// </summary>
        public ProductGroup(string pName, ProductGroup pParent)
		{
            Parent = pParent;
            level = TocLevel(pName);
            name = pName.Trim();
            Groups = new ObservableCollection<ProductGroup>();
            Products = new ObservableCollection<Product>();
            Show = true;
        }

        /// <summary>
        /// Turns the whitespace removed by Trim into a nesting level at three characters per level,
        /// rounded up. Leading and trailing whitespace both count. For example, four leading spaces
        /// give trimmed 4 and mod 1, so (4 - 1) / 3 = 1, plus 1 for the remainder, which is level
        /// 2. Six spaces give exactly 2.
        /// </summary>
        private int TocLevel(string aSL)
		{
            int TocLevel = 0;
            int aSLLen = aSL.Length;
            aSL = aSL.Trim();
            int trimmed = aSLLen - aSL.Length;
            int mod = trimmed % 3;
            TocLevel = (trimmed - mod) / 3;
            if (mod > 0)
                TocLevel++;
            return TocLevel;
        }

        /// <summary>
        /// Checks the name of this group and all subitems for the searchString passed.
        /// </summary>
        /// <param name="searchString"></param>
        /// <returns>whether this item or any of its subitems contain the string passed.</returns>
        public bool Search(string searchString)
		{
            bool found = false;
            // Every subitem is searched without stopping at the first match, so each one has its
            // Show updated.
            foreach (ISearchable searchable in SubItems)
			{
                if (searchable.Search(searchString)) found = true; 
            }
            // A null or empty search string matches everything. Otherwise the name is compared
            // case-insensitively by upper-casing both sides. A group matches when it or any
            // descendant does, so the ancestors of a match stay visible.
            if (found || (string.IsNullOrEmpty(searchString)) || name.ToUpper().Contains(searchString.ToUpper()))
                found = true;

            Show = found;
            return found; 
        }

        /// <summary>
        /// Refreshes the filtering of *this* collection and all underlying ones.
        /// </summary>
        public void Refresh()
		{
            ICollectionView searchables = CollectionViewSource.GetDefaultView(SubItems);
            // The filter only reads Show, so Search must run before Refresh for the view to
            // reflect a new search.
            searchables.Filter = delegate (object obj)
			{
                return ((ISearchable)obj).Show;
            };
            // Children refresh their own views before this level's view is re-evaluated.
            foreach (ISearchable searchable in SubItems)
                searchable.Refresh();
            searchables.Refresh();
        }

        public void ExpandShown()
		{
            // Only the first visible subitem is followed, so one branch is opened down through its
            // first shown items. A group with no visible subitems is left unchanged.
            foreach(var searchable in SubItems)
			{
                if(searchable.Show)
				{
                    IsExpanded = true;
                    searchable.ExpandShown();
                    break;
				}
			}
		}

        public virtual void OnPropertyChanged(string propertyName)
        {
            // PropertyChanged starts with an empty delegate. The local copy means the null check
            // and the call use the same handler list.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
	}
}

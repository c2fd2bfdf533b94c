/*
 * Models one installed CAD product found under the registry's base key, keeps its settings
 * observable, and writes the registry entry that points the host at the plug-in DLL. The
 * constructor reads the product name from the product's own subkey. Each persisted setter sets
 * IsChanged and raises PropertyChanged for its own value and for any values derived from it, such
 * as regloc and dllName. Two instances are equal when Version, Description and ProductKey match,
 * and the registry sync in EVDERIAConfiguration relies on that. SetAutoLoad turns AutoLoad,
 * Version and a DLL folder into registry values.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Microsoft.Win32;


namespace EVDERIADataManager
{
    [DataContract]
    public class AutoCADConfiguration : INotifyPropertyChanged
    {
        /// <summary>
        /// Set by every persisted setter, including the ones the constructor calls; nothing in this
        /// class clears it.
        /// </summary>
        private bool isDirty;
        private string _version;
        private string _description;
        private bool _autoLoad;
        private bool _showPaletteOnStart;
        private string _productKey;

        public bool IsChanged
        {
            get { return isDirty; }
            set
            {
                if (isDirty != value)
                {
                    isDirty = value;
                    RaisePropertyChanged(PropertyChangeArgs.IsChanged);
                }
            }
        }

        /// <summary>
        /// DataContractSerializer builds instances without running field initializers or
        /// constructors, so on a deserialized object this stays null until something subscribes.
        /// RaisePropertyChanged checks for that.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = (s, e) => { };

        /// <summary>
        /// regkey is the open version key, such as the one named R19.1, and productKey names one of
        /// its children. The child's ProductName becomes Description, or null when the value is
        /// missing. Version and ProductKey change from null, so a new instance starts with
        /// IsChanged true. The caller keeps regkey; only the child key is closed here.
        /// </summary>
        public AutoCADConfiguration(string version, string productKey, RegistryKey regkey)
        {
            RegistryKey key = regkey.OpenSubKey(productKey);
            Version = version;
            ProductKey = productKey;
            Description = key.GetValue("ProductName") as string;
            AutoLoad = false;
            ShowPaletteOnStart = false;
            key.Close();
        }

        [DataMember(Order = 1)]
        public string Version
        {
            get { return _version; }
            set
            {
                if (string.Equals(_version, value, StringComparison.Ordinal))
                    return;

                _version = value;
                IsChanged = true;
                // regloc and dllName are computed from Version, so their listeners are told to
                // refresh too.
                RaisePropertyChanged(PropertyChangeArgs.regloc);
                RaisePropertyChanged(PropertyChangeArgs.dllName);
                RaisePropertyChanged(PropertyChangeArgs.Version);
            }
        }

        [DataMember(Order = 2)]
        public string Description
        {
            get { return _description; }
            set
            {
                if (string.Equals(_description, value, StringComparison.Ordinal))
                    return;

                _description = value;
                IsChanged = true;
                RaisePropertyChanged(PropertyChangeArgs.Description);
            }
        }

        [DataMember(Order = 3)]
        public bool AutoLoad
        {
            get { return _autoLoad; }
            set
            {
                if (_autoLoad == value)
                {
                    return;
                }

                _autoLoad = value;
                IsChanged = true;
                RaisePropertyChanged(PropertyChangeArgs.AutoLoad);
            }
        }

        [DataMember(Order = 4)]
        public bool ShowPaletteOnStart
        {
            get { return _showPaletteOnStart; }
            set
            {
                if (_showPaletteOnStart == value)
                {
                    return;
                }

                _showPaletteOnStart = value;
                IsChanged = true;
                // This runs before the ShowPaletteOnStart notification, so turning the palette on
                // first switches AutoLoad on and raises that change. Turning it off leaves
                // AutoLoad as it is.
                OnShowPaletteOnStartChanged();
                RaisePropertyChanged(PropertyChangeArgs.ShowPaletteOnStart);
            }
        }

        [DataMember(Order = 5)]
        public string ProductKey
        {
            get { return _productKey; }
            set
            {
                if (string.Equals(_productKey, value, StringComparison.Ordinal))
                    return;

                _productKey = value;
                IsChanged = true;
                // regloc includes ProductKey, so its listeners refresh as well.
                RaisePropertyChanged(PropertyChangeArgs.regloc);
                RaisePropertyChanged(PropertyChangeArgs.ProductKey);
            }
        }

        public string regloc
        {
            // Example: Version R19.1 and ProductKey X give basekey\R19.1\X, the path below HKLM
            // that SetAutoLoad writes under and GetAutoCADConfig matches against.
            get { return string.Format(@"{0}\{1}\{2}", basekey, Version, ProductKey); }
        }
        
        public string dllName
        {
            get
            {
                // Drops the first character and parses the rest, so Version must look like
                // "R19.1". For example, 19.1 selects ZendeNia19.dll, anything below 19 selects
                // the unsuffixed name, and 21 or above selects ZendeNia21.dll.
                double vnum = Convert.ToDouble(Version.Substring(1), CultureInfo.InvariantCulture);
                if (vnum < 19)
                {
                    return "ZendeNia.dll";
                }
                else if (vnum < 20)
                {
                    return "ZendeNia19.dll";
                }
                else if (vnum < 21)
                {
                    return "ZendeNia20.dll";
                }
                else
                {
                    return "ZendeNia21.dll";
                }
            }
        }

        private void OnShowPaletteOnStartChanged()
        {
            if (ShowPaletteOnStart)
            {
                AutoLoad = true;
            }
        }

        /// <summary>
        /// Only Version, Description and ProductKey are compared, so two entries that differ just
        /// in AutoLoad or ShowPaletteOnStart are equal. LoadConfiguration depends on this to keep
        /// the saved flags of a product that is still installed.
        /// </summary>
        public static bool operator ==(AutoCADConfiguration a, AutoCADConfiguration b)
        {
            // If both are null, or both are same instance, return true.
            if (ReferenceEquals(a, b))
            { return true; }

            // If one is null, but not both, return false.
            if (((object)a == null) || ((object)b == null))
            { return false; }

            return (a.Version == b.Version) && (a.Description == b.Description) && (a.ProductKey == b.ProductKey);
        }

        public static bool operator !=(AutoCADConfiguration a, AutoCADConfiguration b)
        {
            return !(a == b);
        }


        public override bool Equals(object obj)
        {
            // If parameter is null, return false.
            if (obj == null)
            {
                return false;
            }

            // If parameter cannot be cast to AutoCADConfiguration return false.
            AutoCADConfiguration p = obj as AutoCADConfiguration;
            if ((object)p == null)
            {
                return false;
            }

            // Reuses the operator, so Equals and == always agree.
            return this == p;
        }

        public override int GetHashCode()
        {
            // Mixes the same three fields that equality compares, starting from 13 * 7 = 91, so
            // equal instances give equal hashes.
            return (((13 * 7 + Version.GetHashCode()) * 7 + ProductKey.GetHashCode()) * 7 + Description.GetHashCode());
        }

        /// <summary>
        /// Writes the loader entry under HKLM\&lt;regloc&gt;\Applications\ZendeNia and creates
        /// the key when it is missing, which requires write access to HKLM. dllLocation is the
        /// folder holding the plug-in DLLs. Any exception is shown in a message box and is not
        /// rethrown.
        /// </summary>
        public void SetAutoLoad(String dllLocation)
        {
            try
            {
                if (string.IsNullOrEmpty(regloc))
                {
                    return;
                }

                string key = string.Format(@"{0}\Applications\ZendeNia", regloc);
                // The key is opened writable first, so an existing entry is updated in place;
                // CreateSubKey runs only when the key is absent.
                RegistryKey key2 = Registry.LocalMachine.OpenSubKey(key, true);
                if (key2 == null)
                {
                    key2 = Registry.LocalMachine.CreateSubKey(key);
                }

                if (key2 == null)
                {
                    return;
                }

                // The using closes the key whichever branch produced it.
                using (key2)
                {
                    key2.SetValue("DESCRIPTION", "Renlelia EVDERIA Module");
                    // AutoLoad selects LoadOnStart (2) or DoNotLoad (16).
                    key2.SetValue("LOADCTRLS", AutoLoad ? AutoCADConfiguration.LoadOnStart : DoNotLoad);
                    // The file name comes from dllName, so the loader path follows Version.
                    key2.SetValue("LOADER", Path.Combine(dllLocation, dllName));
                    key2.SetValue("MANAGED", 1);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Renlelia EVDERIA");
            }
        }

        static int LoadOnStart = 0x02;
        static int DoNotLoad = 0x10;

        /// <summary>
        /// Root under HKLM for both regloc paths and the installation scan in LoadConfiguration.
        /// </summary>
        public static string basekey = @"SOFTWARE\Autodesk\AutoCAD";

        protected void RaisePropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // The handler is copied to a local, so a handler removed between the check and the
            // call cannot cause a null invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, eventArgs);
            }
        }
    }
}

/*
 * Holds one installed product version's settings, taken from a registry key, and registers an
 * auto-load entry for it in the machine registry. The constructor reads ProductName from the
 * product subkey. Each data-member setter marks IsChanged and raises change notifications,
 * including those for the computed regloc and dllName. SetAutoLoad builds its registry path and
 * loader file from Version and ProductKey, so both must be set before it is called. It reports
 * errors in a message box rather than throwing.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using Microsoft.Win32;
using System.Windows;

namespace EVDERIADataManager
{
    [DataContract]
    public class AutoCADConfiguration : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Starts with an empty handler, so raising the event needs no subscriber.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        /// <summary>
        /// This value or DoNotLoad is written to LOADCTRLS by SetAutoLoad, chosen by AutoLoad.
        /// </summary>
        private static int LoadOnStart = 2;
        private static int DoNotLoad = 16;
        public static string basekey = @"SOFTWARE\Autodesk\AutoCAD";

        /// <summary>
        /// Data-member setters only ever set this to true, and only when a value actually changes;
        /// nothing here sets it back to false.
        /// </summary>
        public bool IsChanged { get { return m_changed; } set { if (m_changed == value) return; m_changed = value; OnPropertyChanged("IsChanged"); } }

        private bool m_changed = false;
        private string m_version;
        private string m_description;
        private bool m_autoLoad;
        private bool m_showPaletteOnStart;
        private string m_productKey;

        /// <summary>
        /// The productKey subkey must exist under regkey. Setting Version from null marks
        /// IsChanged, so a new instance usually starts changed. The two flag assignments change
        /// nothing, because the fields already default to false.
        /// </summary>
        public AutoCADConfiguration(string version, string productKey, RegistryKey regkey)
        {
            RegistryKey prodkey = regkey.OpenSubKey(productKey);

            Version = version;
            ProductKey = productKey;
            Description = prodkey.GetValue("ProductName") as string;
            AutoLoad = false;
            ShowPaletteOnStart = false;

            prodkey.Close();
        }

        /// <summary>
        /// Also notifies regloc and dllName, because both are computed from Version.
        /// </summary>
        [DataMember(Order = 1)]
        public string Version { get { return m_version; } set { if (string.Equals(m_version, value)) return; m_version = value; IsChanged = true; OnPropertyChanged("regloc"); OnPropertyChanged("dllName"); OnPropertyChanged("Version"); } }
        [DataMember(Order = 2)]
        public string Description { get { return m_description; } set { if (string.Equals(m_description, value)) return; m_description = value; IsChanged = true; OnPropertyChanged("Description"); } }
        [DataMember(Order = 3)]
        public bool AutoLoad { get { return m_autoLoad; } set { if (m_autoLoad == value) return; m_autoLoad = value; IsChanged = true; OnPropertyChanged("AutoLoad"); } }
        /// <summary>
        /// OnShowPaletteOnStartChanged runs before this property's own notification, so turning
        /// this on raises the AutoLoad change first.
        /// </summary>
        [DataMember(Order = 4)]
        public bool ShowPaletteOnStart { get { return m_showPaletteOnStart; } set { if (m_showPaletteOnStart == value) return; m_showPaletteOnStart = value; IsChanged = true; OnShowPaletteOnStartChanged(); OnPropertyChanged("ShowPaletteOnStart"); } }
        [DataMember(Order = 5)]
        public string ProductKey { get { return m_productKey; } set { if (string.Equals(m_productKey, value)) return; m_productKey = value; IsChanged = true; OnPropertyChanged("regloc"); OnPropertyChanged("ProductKey"); } }
        /// <summary>
        /// For example, Version "R19.1" and ProductKey "P1" give basekey followed by \R19.1\P1.
        /// </summary>
        public string regloc { get { return string.Format(@"{0}\{1}\{2}", basekey, Version, ProductKey); } }

        public string dllName
        {
            get
            {
                // Drops the first character and parses the rest with the invariant culture, so '.'
                // is the decimal separator. "R18.2" gives 18.2 and ZendeNia.dll, while "R19.0"
                // gives 19 and ZendeNia19.dll. A non-numeric remainder throws FormatException.
                double vnum = Convert.ToDouble(Version.Substring(1), CultureInfo.InvariantCulture);
                if (vnum < 19)
                    return "ZendeNia.dll";
                else
                    return "ZendeNia19.dll";
            }
        }



        void OnShowPaletteOnStartChanged()
        {
            if (ShowPaletteOnStart)
                AutoLoad = true;
        }

        #region == operations

        /// <summary>
        /// Equality compares Version, Description and ProductKey only, so configurations that
        /// differ only in AutoLoad or ShowPaletteOnStart are equal.
        /// </summary>
        public static bool operator ==(AutoCADConfiguration a, AutoCADConfiguration b)
        {
            if (object.ReferenceEquals(a, b))
                return true;

            // The casts to object stop this null test from calling this operator again.
            if ((object)a == null || (object)b == null)
                return false;

            return a.Version == b.Version && a.Description == b.Description && a.ProductKey == b.ProductKey;

        }

        public static bool operator !=(AutoCADConfiguration a, AutoCADConfiguration b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            AutoCADConfiguration testCfg = obj as AutoCADConfiguration;
            if (testCfg == null) return false;

            return this == testCfg;
        }

        /// <summary>
        /// Hashes the same three fields that == compares, so equal instances get equal hashes. The
        /// hash changes if those properties change.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 13;
            hash = (hash * 7) + Version.GetHashCode();
            hash = (hash * 7) + ProductKey.GetHashCode();
            hash = (hash * 7) + Description.GetHashCode();

            return hash;
        }

        #endregion

        /// <summary>
        /// Opens or creates HKLM\&lt;regloc&gt;\Applications\ZendeNia for writing, which needs
        /// write access to HKLM.
        /// </summary>
        public void SetAutoLoad(string dllLocation)
        {
            try
            {
                if (string.IsNullOrEmpty(regloc))
                    return;

                string applocation = string.Format(@"{0}\Applications\ZendeNia", regloc);
                RegistryKey acadkey = Registry.LocalMachine.OpenSubKey(applocation, true);
                if (acadkey == null)
                {
                    acadkey = Registry.LocalMachine.CreateSubKey(applocation);
                }

                if (acadkey == null) return;

                using (acadkey)
                {
                    acadkey.SetValue("DESCRIPTION", "Renlelia EVDERIA Module");
                    // AutoLoad decides whether LoadOnStart or DoNotLoad is stored.
                    acadkey.SetValue("LOADCTRLS", AutoLoad ? LoadOnStart : DoNotLoad);
                    // The loader path joins dllLocation with the version-dependent dllName.
                    acadkey.SetValue("LOADER", System.IO.Path.Combine(dllLocation, dllName));
                    acadkey.SetValue("MANAGED", 1);
                }
            }
            catch (Exception ex)
            {
                // Failures, such as registry access being denied, are shown to the user and not
                // rethrown.
                MessageBox.Show(ex.Message, "Renlelia EVDERIA");
            }
        }

        public virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}

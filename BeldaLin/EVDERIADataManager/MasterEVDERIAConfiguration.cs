/*
 * Holds the root settings: the furniture library collection, a web library location and a download
 * test file name. These are saved to and loaded from an XML file through DataContractSerializer.
 * Write and LoadConfiguration both pass as known types every exported type in the assembly that
 * carries DataContractAttribute, so nested contract types can be serialized. LoadConfiguration
 * returns a default instance when the file does not exist. GetLibrary searches the libraries by
 * catalog code, ignoring case.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace EVDERIADataManager
{
    [DataContract]
    public class MasterEVDERIAConfiguration : System.ComponentModel.INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        private FurnitureLibraries m_libraries;
        private string m_weblocation;
        private string m_downloadTest;

        /// <summary>
        /// These defaults apply only to instances built in code, because DataContractSerializer
        /// does not run constructors, so members missing from a file stay unset.
        /// </summary>
        public MasterEVDERIAConfiguration()
        {
            Libraries = new FurnitureLibraries();
            WebLibraryLocation = @"http://www.furniture-catalogs.example/EVDERIA/Catalogs/";
            DownloadTestFile = "DownloadTest.zip";
        }

        [DataMember(Order = 1)]
        public FurnitureLibraries Libraries { get { return m_libraries; } set { if (m_libraries == value) return; m_libraries = value; OnPropertyChanged("Libraries"); } }
        [DataMember(Order = 2)]
        public string WebLibraryLocation { get { return m_weblocation; } set { if (string.Equals(m_weblocation, value)) return; m_weblocation = value; OnPropertyChanged("WebLibraryLocation"); } }
        [DataMember(Order = 3)]
        public string DownloadTestFile { get { return m_downloadTest; } set { if (string.Equals(m_downloadTest, value)) return; m_downloadTest = value; OnPropertyChanged("DownloadTestFile"); } }

        /// <summary>
        /// Returns the first library whose CatalogCode matches after upper-casing both sides, or
        /// null when none matches.
        /// </summary>
        public FurnitureLibraryConfiguration GetLibrary(string catcode)
        {
            foreach(var lib in Libraries)
            {
                if (lib.CatalogCode.ToUpper() == catcode.ToUpper())
                {
                    return lib;
                }

            }
            return null;
        }

        public virtual void Write(string cfgPath)
        {
            List<Type> listTypes = new List<Type>();

            // Known types come from the assembly of the runtime type, while LoadConfiguration uses
            // the executing assembly; for a subclass these can differ.
            var assembly = GetType().Assembly;
            foreach (Type t in assembly.GetExportedTypes())
            {
                var customAtts = t.GetCustomAttributes(typeof(DataContractAttribute), true);
                if (customAtts.Length > 0)
                {
                    listTypes.Add(t);
                }
            }

            // Serializes to memory first and then reloads it as an XElement, so cfgPath is written
            // only after serialization has succeeded.
            using (MemoryStream memoryStream = new MemoryStream())
            using (XmlTextWriter writer = new XmlTextWriter(memoryStream, Encoding.UTF8))
            {
                DataContractSerializer serializer = new DataContractSerializer(this.GetType(), listTypes);

                writer.Formatting = Formatting.Indented;
                serializer.WriteObject(writer, this);
                writer.Flush();
                // Rewinds the stream so the reader starts from the beginning of the serialized
                // XML.
                memoryStream.Position = 0;

                XElement xml = XElement.Load(new XmlTextReader(memoryStream));
                // Saving replaces any existing file at cfgPath.
                xml.Save(cfgPath);
            }
        }

        /// <summary>
        /// Returns a new default instance when pCfgPath does not exist. If the file's root is not a
        /// MasterEVDERIAConfiguration, the as-cast yields null.
        /// </summary>
        public static MasterEVDERIAConfiguration LoadConfiguration(string pCfgPath)
        {
            MasterEVDERIAConfiguration config = null;
            if (System.IO.File.Exists(pCfgPath))
            {
                List<Type> listTypes = new List<Type>();

                var assembly = System.Reflection.Assembly.GetExecutingAssembly();
                foreach (Type t in assembly.GetExportedTypes())
                {
                    var customAtts = t.GetCustomAttributes(typeof(DataContractAttribute), true);
                    if (customAtts.Length > 0)
                    {
                        listTypes.Add(t);
                    }
                }
                // The file is opened read-only and closed as soon as deserialization finishes.
                using (FileStream filestream = System.IO.File.Open(pCfgPath, FileMode.Open, FileAccess.Read))
                {

                    DataContractSerializer serializer = new DataContractSerializer(typeof(MasterEVDERIAConfiguration), listTypes);
                    config = serializer.ReadObject(filestream) as MasterEVDERIAConfiguration;
                }
            }
            else
            {
                config = new MasterEVDERIAConfiguration();
            }

            return config;
        }

        public virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

/*
 * Holds the list of library configurations plus the remote library location and download test file
 * name, and saves or loads them as XML with DataContractSerializer. Write and LoadConfiguration
 * each build a known-type list from an assembly's exported types marked DataContract, so the
 * serializer can handle those types inside the list. GetLibrary looks up a library by code in the
 * current list. Only replacing a property value raises PropertyChanged; edits inside Libraries do
 * not.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Xml;
using System.Reflection;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace EVDERIADataManager
{

    [System.Runtime.Serialization.DataContractAttribute]
    public class MasterEVDERIAConfiguration : INotifyPropertyChanged
    {
        private FurnitureLibraries _libraries;
        private string _webLibraryLocation;
        private string _downloadTestFile;

        /// <summary>
        /// Defaults apply only to new objects. A loaded file bypasses this constructor, so members
        /// absent from the file stay null.
        /// </summary>
        public MasterEVDERIAConfiguration()
        {
            Libraries = new FurnitureLibraries();
            WebLibraryLocation = @"http://www.furniture-catalogs.example/EVDERIA/Catalogs/";
            DownloadTestFile = "DownloadTest.zip";
        }

        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public FurnitureLibraries Libraries
        {
            get => _libraries;
            set
            {
                // ObservableCollection does not override Equals, so this is a reference check.
                // Assigning the same instance raises nothing, and items added to it raise no
                // Libraries event here.
                if( Equals(_libraries, value) ) { return; }
                _libraries = value;
                RaisePropertyChanged(PropertyChangeArgs.Libraries);
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public string WebLibraryLocation
        {
            get => _webLibraryLocation;
            set
            {
                if( !string.Equals( _webLibraryLocation, value, StringComparison.Ordinal ) )
                {
                    _webLibraryLocation = value;
                    RaisePropertyChanged( PropertyChangeArgs.WebLibraryLocation );
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=3)]
        public string DownloadTestFile
        {
            get => _downloadTestFile;
            set
            {
                if( !string.Equals( _downloadTestFile, value, StringComparison.Ordinal ) )
                {
                    _downloadTestFile = value;
                    RaisePropertyChanged( PropertyChangeArgs.DownloadTestFile );
                }
            }
        }
        
        #region PropertyChanged event
        
        /// <summary>
        /// The empty handler keeps PropertyChanged non-null for constructed objects. A deserialized
        /// object skips this initializer, so RaisePropertyChanged still needs its null check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = ( sender, args ) => { };

        protected void RaisePropertyChanged( PropertyChangedEventArgs eventArgs )
        {
            var handler = PropertyChanged;
            if( handler != null )
            {
                handler( this, eventArgs );
            }
        }

        #endregion

        /// <summary>
        /// Linear search that matches codes without regard to case by uppercasing both sides; it
        /// returns the first match, or null when none matches.
        /// </summary>
        public FurnitureLibraryConfiguration GetLibrary( string catcode )
        {
            foreach( var cat in Libraries )
            {
                if( cat.CatalogCode.ToUpper() == catcode.ToUpper() )
                {
                    return cat;
                }
            }

            return null;
        }

        /// <summary>
        /// Uses the runtime type both to find the assembly for known types and as the root contract
        /// written to the file.
        /// </summary>
        public virtual void Write( string cfgPath )
        {
            var knownTypes = new List<Type>();

            // Every exported type marked DataContract, including types that inherit the mark, is
            // passed as a known type.
            foreach( var type in GetType().Assembly.GetExportedTypes() )
            {
                if( type.GetCustomAttributes( typeof(DataContractAttribute), true ).Length != 0 )
                {
                    knownTypes.Add( type );
                }
            }

            // The XML is first written to memory, then parsed into an XElement, and that element's
            // Save writes the file, replacing any existing one.
            using( var stream = new MemoryStream() )
            {
                using( var writer = new XmlTextWriter( stream, System.Text.Encoding.UTF8 ) )
                {
                    var serializer = new DataContractSerializer( GetType(), knownTypes );
                    writer.Formatting = Formatting.Indented;
                    serializer.WriteObject( writer, this );
                    writer.Flush();
                    // Flush pushes buffered text into the stream, and resetting Position lets the
                    // reader parse from the start. Without either step, Load would see incomplete
                    // or no XML.
                    stream.Position = 0;
                    var document    = System.Xml.Linq.XElement.Load( new XmlTextReader( stream ) );
                    document.Save( cfgPath );
                }
            }

            
        }

        /// <summary>
        /// A missing file yields a new default configuration, which is not written to disk. The
        /// file's root must be a MasterEVDERIAConfiguration, as Write saves it.
        /// </summary>
        public static MasterEVDERIAConfiguration LoadConfiguration( string pCfgPath )
        {
            MasterEVDERIAConfiguration result = null;

            if( File.Exists( pCfgPath ) )
            {
                var knownTypes = new List<Type>();

                // Known types come from the assembly that holds this class.
                foreach( var type in Assembly.GetExecutingAssembly().GetExportedTypes() )
                {
                    if( type.GetCustomAttributes( typeof(DataContractAttribute), true ).Length != 0 )
                    {
                        knownTypes.Add( type );
                    }
                }

                using( var stream = File.Open( pCfgPath, FileMode.Open, FileAccess.Read ) )
                {
                    var serializer = new DataContractSerializer( typeof(MasterEVDERIAConfiguration), knownTypes );
                    // A file whose root element does not match this contract makes ReadObject
                    // throw rather than return null.
                    result = serializer.ReadObject( stream ) as MasterEVDERIAConfiguration;
                }
            }
            else
            {
                result = new MasterEVDERIAConfiguration();
            }

            return result;
        }
    }
}

/*
 * An observable list of library configurations that serializes as a Libraries element whose
 * entries are Library elements.
 */
using System.Collections.ObjectModel;

namespace EVDERIADataManager
{
    [System.Runtime.Serialization.CollectionDataContractAttribute(Name = "Libraries", ItemName = "Library")]
    public class FurnitureLibraries : ObservableCollection<FurnitureLibraryConfiguration>
    {
        public FurnitureLibraries()
        {
        }
    }
}

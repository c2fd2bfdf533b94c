/*
 * Observable list of CAD product entries whose serialized element names are fixed by the contract
 * attribute rather than taken from the type names.
 */
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace EVDERIADataManager
{
    [CollectionDataContract(Name = "AutoCADConfigurations", ItemName = "AutoCADConfiguration")]
    public class AutoCADConfigurations : ObservableCollection<AutoCADConfiguration>
    {
    }
}

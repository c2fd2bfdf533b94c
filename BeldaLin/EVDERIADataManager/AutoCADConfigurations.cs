/*
 * Observable list of AutoCADConfiguration items, serialized by data contracts as
 * AutoCADConfigurations holding AutoCADConfiguration elements.
 */
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.Windows.Controls;

namespace EVDERIADataManager
{
    [CollectionDataContract(
    Name = "AutoCADConfigurations",
    ItemName = "AutoCADConfiguration")]
    public class AutoCADConfigurations : ObservableCollection<AutoCADConfiguration> { }
}

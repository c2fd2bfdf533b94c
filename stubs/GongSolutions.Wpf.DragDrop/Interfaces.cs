// Stand-in for the GongSolutions.Wpf.DragDrop package (not served here): the interfaces a drag
// handler implements and receives, with only the members that BeldaLin calls.
using System.Windows;

namespace GongSolutions.Wpf.DragDrop
{
    public interface IDragSource
    {
        bool CanStartDrag(IDragInfo dragInfo);
        void StartDrag(IDragInfo dragInfo);
        void Dropped(IDropInfo dropInfo);
        void DragCancelled();
    }

    public interface IDragInfo
    {
        /// <summary>The item under the mouse when the drag began.</summary>
        object SourceItem { get; }
        /// <summary>Set by StartDrag; with none set, no drag takes place.</summary>
        object DataObject { get; set; }
        object Data { get; set; }
        DragDropEffects Effects { get; set; }
    }

    /// <summary>
    /// The drop target lies in another program (the drawings are dropped as files), so no drop
    /// information is gathered: Dropped receives null.
    /// </summary>
    public interface IDropInfo
    {
    }

    internal class DragInfo : IDragInfo
    {
        public object SourceItem { get; set; }
        public object DataObject { get; set; }
        public object Data { get; set; }
        public DragDropEffects Effects { get; set; }
    }
}

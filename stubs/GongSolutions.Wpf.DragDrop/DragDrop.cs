// Stand-in for the GongSolutions.Wpf.DragDrop package (not served here): the attached properties
// that make an items control a drag source; the drag itself is WPF's DoDragDrop.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace GongSolutions.Wpf.DragDrop
{
    public static class DragDrop
    {
        public static readonly DependencyProperty IsDragSourceProperty =
            DependencyProperty.RegisterAttached("IsDragSource", typeof(bool), typeof(DragDrop),
                new UIPropertyMetadata(false, IsDragSourceChanged));

        public static readonly DependencyProperty DragHandlerProperty =
            DependencyProperty.RegisterAttached("DragHandler", typeof(IDragSource), typeof(DragDrop));

        public static bool GetIsDragSource(UIElement target)
        {
            return (bool)target.GetValue(IsDragSourceProperty);
        }

        public static void SetIsDragSource(UIElement target, bool value)
        {
            target.SetValue(IsDragSourceProperty, value);
        }

        public static IDragSource GetDragHandler(UIElement target)
        {
            return (IDragSource)target.GetValue(DragHandlerProperty);
        }

        public static void SetDragHandler(UIElement target, IDragSource value)
        {
            target.SetValue(DragHandlerProperty, value);
        }

        // One drag at a time: where the left button went down, and on which item.
        private static Point? dragStart;
        private static object dragItem;

        private static void IsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = (UIElement)d;
            if ((bool)e.NewValue)
            {
                element.PreviewMouseLeftButtonDown += SourceMouseLeftButtonDown;
                element.PreviewMouseMove += SourceMouseMove;
            }
            else
            {
                element.PreviewMouseLeftButtonDown -= SourceMouseLeftButtonDown;
                element.PreviewMouseMove -= SourceMouseMove;
            }
        }

        private static void SourceMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            dragStart = e.GetPosition((IInputElement)sender);
            dragItem = null;
            // The nearest item container above the clicked element holds the item.
            DependencyObject d = e.OriginalSource as DependencyObject;
            while (d != null)
            {
                ItemsControl owner = ItemsControl.ItemsControlFromItemContainer(d);
                if (owner != null)
                {
                    dragItem = owner.ItemContainerGenerator.ItemFromContainer(d);
                    break;
                }
                d = d is Visual ? VisualTreeHelper.GetParent(d) : LogicalTreeHelper.GetParent(d);
            }
        }

        private static void SourceMouseMove(object sender, MouseEventArgs e)
        {
            if (dragStart == null || e.LeftButton != MouseButtonState.Pressed)
            {
                dragStart = null;
                return;
            }
            UIElement source = (UIElement)sender;
            Vector moved = e.GetPosition(source) - dragStart.Value;
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance &&
                Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;
            dragStart = null;

            IDragSource handler = GetDragHandler(source);
            // Only SourceItem is filled in; Gong's own drag information also carries the source
            // collection, the selected items and the visual source, which stay unset here.
            DragInfo info = new DragInfo { SourceItem = dragItem };
            // With no DragHandler set no drag starts here, whereas Gong falls back to its default
            // drag handler.
            if (handler == null || !handler.CanStartDrag(info))
                return;
            handler.StartDrag(info);
            if (info.DataObject == null)
                return;
            if (System.Windows.DragDrop.DoDragDrop(source, info.DataObject, info.Effects) == DragDropEffects.None)
                handler.DragCancelled();
            else
                handler.Dropped(null);
        }
    }
}

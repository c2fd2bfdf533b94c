// Stand-in for AutoCAD's .NET API (not served here): palette set, drop target and the document window.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Autodesk.AutoCAD.Windows
{
    [Flags]
    public enum DockSides { Left = 1, Right = 2 }

    /// <summary>Keeps its controls and settings; nothing is drawn.</summary>
    public class PaletteSet
    {
        internal readonly string Name;
        internal readonly Dictionary<string, Control> Palettes = new Dictionary<string, Control>();

        public PaletteSet(string name) { Name = name; }
        public Size Size { get; set; }
        public Size MinimumSize { get; set; }
        public DockSides DockEnabled { get; set; }
        public bool KeepFocus { get; set; }
        public bool Visible { get; set; }
        public void Add(string name, Control control) { Palettes.Add(name, control); }
    }

    public abstract class DropTarget
    {
        public virtual void OnDrop(DragEventArgs e) { }
    }

    public class Window
    {
        internal Window() { }
        public IntPtr Handle { get { return IntPtr.Zero; } }
    }
}

/*
 * Holds application-wide state in static properties: the selected product, a scale factor,
 * libraries keyed by string, and the configuration. Also declares the ISearchable contract and the
 * mode and unit enums.
 */
using EVDERIADataManager;
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices;

namespace ZendeNia
{
    internal static class Program
    {
        public static Product SelectedProduct { get; set; }
        public static double ScaleFactor { get; set; }
        public static Dictionary<string, FurnitureLibrary> Libraries { get; set; }
        public static EVDERIAConfiguration EVDERIAConfig{ get; set; }
    }
    /// <summary>
    /// Implementers are filtered by setting Show in Search and then calling Refresh.
    /// </summary>
    public interface ISearchable
    {
        bool IsExpanded { get; set; }
        bool Show { get; set; }
        bool Search(string searchString);
        void Refresh();
        void ExpandShown();
    }
    public enum Mode { _3D, _2D }
    public enum Unit { Inches, Centimeters, Millimeters }
    public enum SearchMode { Instant, Delayed }
}

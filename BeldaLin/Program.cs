using EVDERIADataManager;
using System.Collections.Generic;

namespace BeldaLin
{
    /// <summary>
    /// State shared across the application. SaveType and ViewType hold the values chosen in the
    /// window's two combo boxes; TempFiles holds the dragged drawings that Window_Unloaded deletes.
    /// </summary>
    internal static class Program
    {
        public static string SaveType { get; set; }
        public static string ViewType { get; set; }
        public static Dictionary<string, FurnitureLibrary> Libraries { get; set; }
        public static EVDERIAConfiguration EVDERIAConfig { get; set; }
        public static List<string> TempFiles = new List<string>();
    }
    /// <summary>
    /// The file formats a drawing is saved in (EVDERIAConfiguration.ProcessFile).
    /// </summary>
    public static class SaveType
    {
        public static readonly string[] AllTypes = { "Dwg", "Dxf" };
    }
    /// <summary>
    /// The drawing taken for a product: the 2D plan, or the 3D drawing for any other view.
    /// </summary>
    public static class ViewType
    {
        public static readonly string[] AllTypes = { "Plan", "3D" };
    }
}

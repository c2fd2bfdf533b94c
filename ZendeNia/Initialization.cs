/*
 * Runs when the extension loads. It prints the product name and file version, resets shared
 * Program state (scale factor 1.0, empty library map) and loads the configuration. It then opens
 * the palette at start-up if the configuration entry for the running AutoCAD release asks for it.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.EditorInput;
using System.IO;
using Autodesk.AutoCAD.ApplicationServices;
using appServices = Autodesk.AutoCAD.ApplicationServices;

namespace ZendeNia
{
    public class Initialization : IExtensionApplication
    {
        internal static string ProgramLocation = "";

        public void Initialize()
        {
            // http://stackoverflow.com/questions/909555/how-can-i-get-the-assembly-file-version
            System.Reflection.Assembly myAssembly = System.Reflection.Assembly.GetExecutingAssembly();
            object[] titles = myAssembly.GetCustomAttributes(typeof(System.Reflection.AssemblyTitleAttribute), false);
            // The title stays empty unless exactly one AssemblyTitle attribute is present.
            string productName = (titles.Length == 1) ? ((System.Reflection.AssemblyTitleAttribute)titles[0]).Title : "";
            var versionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(myAssembly.Location);

            Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage(
                "\n" + productName + " "
                + versionInfo.FileVersion
                + " Loaded"
                + "\nCommand: ZENDENIA - Shows the Fabrikam EVDERIA Palette\n");

            ProgramLocation = System.IO.Path.GetDirectoryName(myAssembly.Location);

            Program.ScaleFactor = 1.0; // default
            Program.Libraries = new Dictionary<string, FurnitureLibrary>();

            Program.EVDERIAConfig = EVDERIADataManager.EVDERIAConfiguration.LoadConfiguration();

            Version version = appServices.Core.Application.Version;
            // Release key such as "R24.1" for major version 24 and minor version 1, used with the
            // registry root key to find the matching configuration entry.
            string versionString = String.Format("R{0}.{1}", version.Major, version.Minor);
            string rootKey = Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.Current.MachineRegistryProductRootKey;

            // A null result means no entry matched, and the palette is then not opened.
            EVDERIADataManager.AutoCADConfiguration acadConfig = Program.EVDERIAConfig.GetAutoCADConfig(versionString, rootKey);

            // Show Palette On Start Up
            if ((acadConfig != null) && (acadConfig.ShowPaletteOnStart))
                Commands.EVDERIA();
        }

        /// <summary>
        /// Nothing set up in Initialize is released here.
        /// </summary>
        public void Terminate()
        {
        }
    }
}

/*
 * Checks BeldaLin's furniture library against archives that the constructor zips into a fresh
 * temporary folder: a table of contents and product list for ABC, and a 2D and a 3D drawing that
 * each hold a TEXT and an ATTDEF. The constructor then points the static settings path into that
 * folder and puts settings with the libraries ABC, XY and WXYZ into Program.EVDERIAConfig, which
 * each FurnitureLibrary built by Load reads. The tests cover the group tree, search and expansion,
 * validity without menu data, odd indentation, reading settings XML and saving drawings. Dispose
 * clears XDG_DATA_HOME and deletes the folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using EVDERIADataManager;
using Ionic.Zip;
using Xunit;

// EVDERIAConfiguration keeps cfgPath and baseuri static, and Program's state is shared.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BeldaLin.Tests
{
    public class BeldaLinTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder under the
        /// system temp path.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "beldalin-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Table of contents: X= gives the catalog title, SL= a group whose depth the tests expect
        /// to follow the spaces after the equals sign, three per level, and PN= a product placed in
        /// the group above it. C100 is listed twice, under Task and under Guest.
        /// </summary>
        const string Toc = "X=Office Seating\nSL=Chairs\nSL=   Task\nPN=C100\nSL=         Deep\nPN=C200\nSL=   Guest\nPN=C300\nPN=C100\nSL=Tables\nPN=T100\n";
        /// <summary>
        /// Product records, each opened by PN=. For C100 the test expects PD as the description, DH
        /// as DefaultHeight, PV and 3D as the 2D and 3D drawing names, GC as GenericCode and NT=2
        /// as PackageCount 2; the later records carry only the part numbers the tree needs.
        /// </summary>
        const string Products = "PN=C100\nPD=Task chair\nDH=18\nPV=C100P\n3D=C1003\nGC=GEN1\nNT=2\nPN=C200\nPD=Deep seat\nPN=C300\nPN=T100\n";
        // A drawing as ASCII DXF: a TEXT and the block's ATTDEF between two other entities.
        const string Head = "0\nSECTION\n2\nENTITIES\n0\nLINE\n8\n0\n10\n0.0\n11\n5.0\n";
        /// <summary>
        /// Both the TEXT and the ATTDEF are expected to be gone from a saved drawing, leaving Head
        /// followed directly by Tail.
        /// </summary>
        const string Text = "0\nTEXT\n8\n0\n1\nC100\n0\nATTDEF\n8\n0\n1\n18\n2\nDEFAULTHEIGHT\n";
        const string Tail = "0\nCIRCLE\n8\n0\n40\n2.5\n0\nENDSEC\n0\nEOF\n";

        public BeldaLinTests()
        {
            string local = Path.Combine(dir, "local"), temp = Path.Combine(dir, "temp");
            Directory.CreateDirectory(local);
            Directory.CreateDirectory(temp);
            // Archive names follow the library code: ABCsif.zip holds ABC.1, the table of
            // contents, and ABC.2, the products; ABC2d.zip and ABC3d.zip hold drawings named by
            // C100's PV and 3D values plus .dwg.
            Zip(Path.Combine(local, "ABCsif.zip"), "ABC.1", Toc, "ABC.2", Products);
            Zip(Path.Combine(local, "ABC2d.zip"), "C100P.dwg", Head + Text + Tail);
            Zip(Path.Combine(local, "ABC3d.zip"), "C1003.dwg", Head + Text + Tail);
            // New settings first make their default folders in local application data: keep them in dir.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(dir, "data"));
            // The settings path is static; pointing it into dir keeps each test's settings apart
            // and out of the user's own folders.
            EVDERIAConfiguration.cfgPath = Path.Combine(dir, "EVDERIAConfiguration.xml");
            // As MainWindow.Window_Loaded starts. Reading a settings file scans BeldaLin's exported
            // types, which include its WPF window and fail to load under Mono, so no file is read.
            EVDERIAConfiguration cfg = EVDERIAConfiguration.LoadConfiguration();
            cfg.LocalLibraryLocation = local;
            cfg.TempLocation = temp;
            cfg.WebLibraryLocation = Path.Combine(dir, "catalog");
            foreach (string code in new[] { "ABC", "XY", "WXYZ" })
                cfg.Libraries.Add(new FurnitureLibraryConfiguration(code, code, "01/01/2026", DownloadMode.PreDownload, true));
            // Load reads the library settings through this static, so it must be set before any
            // test builds a library.
            Program.EVDERIAConfig = cfg;
        }

        public void Dispose()
        {
            // Undoes the redirect made in the constructor, then removes the whole tree with the
            // archives and any saved drawings.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
            Directory.Delete(dir, true);
        }

        static void Zip(string path, params string[] entries)
        {
            using (ZipFile zip = new ZipFile())
            {
                // Entries come as name and text pairs; Save writes a new archive over any file
                // already at path, which the last test uses to replace ABC3d.zip.
                for (int i = 0; i < entries.Length; i += 2)
                    zip.AddEntry(entries[i], entries[i + 1]);
                zip.Save(path);
            }
        }

        static FurnitureLibrary Load(string code)
        {
            return new FurnitureLibrary(Program.EVDERIAConfig.GetLibrary(code));
        }

        static string[] Names(ProductGroup group)
        {
            // Lists children in SubItems order, products by part number and groups by name, so one
            // assertion checks both kinds and their order.
            return group.SubItems.Select(i => i is Product ? ((Product)i).PartNumber : ((ProductGroup)i).name).ToArray();
        }

        [Fact]
        public void TreeLoadsNestedGroupsAndProductsAndSearchShowsTheMatchingBranch()
        {
            FurnitureLibrary lib = Load("ABC");

            Assert.True(lib.IsValid);
            // The library name joins the code and the X= title.
            Assert.Equal("ABC - Office Seating", lib.name);
            Assert.Equal(new[] { "Chairs", "Tables" }, lib.Groups.Select(g => g.name));
            ProductGroup chairs = lib.Groups[0], task = chairs.Groups[0], deep = task.Groups[0], guest = chairs.Groups[1];
            Assert.Equal(new[] { "Task", "Guest" }, Names(chairs));
            // Deep is three levels down, yet a direct child of Task; groups come before products.
            Assert.Equal(new[] { "Deep", "C100" }, Names(task));
            Assert.Equal(new[] { "C200" }, Names(deep));
            // Guest lists C300 before C100, in table-of-contents order.
            Assert.Equal(new[] { "C300", "C100" }, Names(guest));
            // Both listings of C100 are expected to be the very same Product object.
            Assert.Same(task.Products[0], guest.Products[1]);
            Assert.Equal(new[] { "T100" }, Names(lib.Groups[1]));

            Product c100 = lib.ProductMap["C100"];
            Assert.Equal("C100 - Task chair", c100.Display);
            // PackageCount is compared as the int 2, the other fields as the strings read from the
            // product record.
            Assert.Equal(new object[] { "18", "C100P", "C1003", "GEN1", 2 },
                new object[] { c100.DefaultHeight, c100.dname2d, c100.dname3d, c100.GenericCode, c100.PackageCount });

            // As MainWindow.OnSearchStringChanged, without its WPF views.
            Assert.True(lib.Search("c200"));
            // The lowercase search text still matches C200; ExpandShown is expected to open each
            // shown group down to Deep.
            lib.ExpandShown();
            Assert.True(chairs.Show && task.Show && deep.Show && lib.ProductMap["C200"].Show);
            // Guest is hidden although it holds C100, since C100 does not match; Tables is hidden
            // and stays collapsed.
            Assert.False(guest.Show || c100.Show || lib.Groups[1].Show);
            Assert.True(lib.IsExpanded && chairs.IsExpanded && task.IsExpanded && deep.IsExpanded);
            Assert.False(lib.Groups[1].IsExpanded);

            // An empty search string matches everything and shows each hidden item again.
            Assert.True(lib.Search(""));
            Assert.True(guest.Show && c100.Show && lib.Groups[1].Show);
        }

        [Fact]
        public void LibraryWithoutMenuDataIsValidOnlyWithACodeLongerThanThree()
        {
            // Neither XY nor WXYZ has archives, so the expected validity rests on the code length
            // alone: two letters give an invalid library, four a valid one with no groups, where a
            // search has nothing to find and returns false.
            Assert.False(Load("XY").IsValid);
            FurnitureLibrary wxyz = Load("WXYZ");
            Assert.True(wxyz.IsValid);
            Assert.Empty(wxyz.Groups);
            Assert.False(wxyz.Search("chair"));
        }

        [Fact]
        public void TocWithTopGroupsBelowLevelZeroLoads()
        {
            // A level-0 group has no parent, so Feet finds no level-1 ancestor above Legs.
            Zip(Path.Combine(dir, "local", "DEFsif.zip"), "DEF.1", "X=Other\nSL=   Chairs\nSL=      Task\nSL=   Stools\nSL=   Benches\nSL=Desks\nSL=   Tops\nSL=Tables\nSL=      Legs\nSL=   Feet\n", "DEF.2", "");
            // DEF is not in Program's settings; the library is built straight from its own
            // configuration, with its archive in the same local folder as ABC's.
            FurnitureLibrary lib = new FurnitureLibrary(new FurnitureLibraryConfiguration("DEF", "Other", "01/01/2026", DownloadMode.PreDownload, true));
            // Indented groups that come before any level-0 group are expected at the top level,
            // and so is Feet, which follows Legs.
            Assert.Equal(new[] { "Chairs", "Stools", "Benches", "Desks", "Tables", "Feet" }, lib.Groups.Select(g => g.name));
            Assert.Equal(new[] { "Task" }, Names(lib.Groups[0]));
            Assert.Equal(new[] { "Tops" }, Names(lib.Groups[3]));
        }

        [Fact]
        public void SettingsWithLibrariesLoad()
        {
            // The serializer that LoadConfiguration uses, on settings as the Library Manager writes them.
            string xml = "<EVDERIAConfiguration xmlns=\"http://schemas.datacontract.org/2004/07/EVDERIADataManager\">" +
                "<Libraries><Library><CatalogCode>ABC</CatalogCode><LoadMode>OnDemandDownload</LoadMode></Library></Libraries>" +
                "</EVDERIAConfiguration>";
            var serializer = new DataContractSerializer(typeof(EVDERIAConfiguration));
            // The XML names only CatalogCode and LoadMode, yet GetLibrary is expected to find the
            // entry by the lowercase code.
            var cfg = (EVDERIAConfiguration)serializer.ReadObject(new MemoryStream(Encoding.UTF8.GetBytes(xml)));
            Assert.Equal(DownloadMode.OnDemandDownload, cfg.GetLibrary("abc").LoadMode);
        }

        [Fact]
        public void SavedDrawingIsRenamedInTheChosenTypeWithoutItsTextOrAttributeDefinitions()
        {
            Product c100 = Load("ABC").ProductMap["C100"];
            string temp = Path.Combine(dir, "temp");

            Program.SaveType = "Dxf";
            // With SaveType Dxf, Get2d writes the drawing named C100P into the temp folder as P_
            // plus the part number, with the .dxf extension, and returns that path.
            Assert.Equal(Path.Combine(temp, "P_C100.dxf"), c100.Get2d());
            // File.WriteAllLines ends lines with the platform newline, so carriage returns are
            // dropped before comparing; its final newline matches the one Tail ends with.
            Assert.Equal(Head + Tail, File.ReadAllText(Path.Combine(temp, "P_C100.dxf")).Replace("\r\n", "\n"));

            Program.SaveType = "Dwg";
            // Dwg gives the 3D drawing with the 3_ prefix and .dwg; DxfWriter and DwgWriter write
            // the same text, so both files compare with Head + Tail.
            Assert.Equal(Path.Combine(temp, "3_C100.dwg"), c100.Get3d());
            Assert.Equal(Head + Tail, File.ReadAllText(Path.Combine(temp, "3_C100.dwg")).Replace("\r\n", "\n"));

            // Neither type chosen: nothing is saved.
            Program.SaveType = null;
            Assert.Null(c100.Get2d());

            // A drawing missing from the installed archive gives none.
            Zip(Path.Combine(dir, "local", "ABC3d.zip"), "OTHER.dwg", Head + Tail);
            // The archive was rewritten holding only OTHER.dwg, so C1003.dwg cannot be found and
            // Get3d gives null.
            Program.SaveType = "Dwg";
            Assert.Null(c100.Get3d());
        }
    }
}

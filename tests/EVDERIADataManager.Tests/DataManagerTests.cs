/*
 * Exercises EVDERIADataManager's settings against the registry and a temporary folder: defaults
 * and a save and reload that follows installed AutoCAD products, merging a master catalog with the
 * status text and download size it yields, getting drawings from local archives or on demand from
 * a catalog folder, companion 3D drawings fetched in the background, and registering the plug-in
 * for loading. The constructor gives each test a fresh folder and points the static settings path
 * and XDG_DATA_HOME into it; Dispose removes the test's AutoCAD version key and the folder.
 * Settings writes settings and reads them back as a newly started program would.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using EVDERIADataManager;
using Ionic.Zip;
using Microsoft.Win32;
using Xunit;

// EVDERIAConfiguration keeps cfgPath and baseuri static, and the registry is shared.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EVDERIADataManager.Tests
{
    public class DataManagerTests : IDisposable
    {
        /// <summary>
        /// Products that tests install under this release key are what the settings pick up as
        /// AutoCAD configurations.
        /// </summary>
        const string VersionKey = @"SOFTWARE\Autodesk\AutoCAD\R23.9";
        readonly string dir = Path.Combine(Path.GetTempPath(), "evderia-" + Guid.NewGuid().ToString("N"));

        public DataManagerTests()
        {
            Directory.CreateDirectory(dir);
            // New settings make their default folders in local application data: keep them in dir.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(dir, "data"));
            EVDERIAConfiguration.cfgPath = Path.Combine(dir, "EVDERIAConfiguration.xml");
        }

        public void Dispose()
        {
            // With throwOnMissingSubKey false, tests that never created the key still finish
            // cleanly.
            Registry.LocalMachine.DeleteSubKeyTree(VersionKey, false);
            Directory.Delete(dir, true);
        }

        static void InstallProduct(string product, string name)
        {
            // CreateSubKey also makes any missing parent keys, so the version key exists after the
            // first install.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(VersionKey + @"\" + product))
                key.SetValue("ProductName", name);
        }

        static void Zip(string path, string entry, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Unlike the BeldaLin tests' helper, this one adds to an archive that already exists
            // and makes its folder first, so several drawings can share one archive.
            using (ZipFile zip = File.Exists(path) ? ZipFile.Read(path) : new ZipFile())
            {
                zip.AddEntry(entry, text);
                zip.Save(path);
            }
        }

        static bool HasEntry(string path, string entry)
        {
            // Any failure to read, such as a missing archive or one still being written in the
            // background, counts as no entry, so the polling loops keep waiting instead of
            // throwing.
            try { using (ZipFile zip = ZipFile.Read(path)) return zip.ContainsEntry(entry); }
            catch (Exception) { return false; }
        }

        /// <summary>Settings saved with the given locations and libraries, loaded back as the programs do.</summary>
        EVDERIAConfiguration Settings(params FurnitureLibraryConfiguration[] libs)
        {
            // Reading from cfgPath before any file exists there starts from defaults; the library
            // locations are then placed under dir.
            EVDERIAConfiguration cfg = EVDERIAConfiguration.LoadConfiguration(EVDERIAConfiguration.cfgPath);
            cfg.LocalLibraryLocation = Path.Combine(dir, "local");
            cfg.TempLocation = Path.Combine(dir, "temp");
            cfg.WebLibraryLocation = Path.Combine(dir, "catalog");
            foreach (FurnitureLibraryConfiguration lib in libs)
                cfg.Libraries.Add(lib);
            // Write saves to cfgPath and the no-argument LoadConfiguration reads it back, so each
            // test works on settings as a fresh start sees them, not on the object it filled in.
            cfg.Write();
            return EVDERIAConfiguration.LoadConfiguration();
        }

        [Fact]
        public void SettingsLoadDefaultsSaveAndFollowInstalledProducts()
        {
            InstallProduct("acad-t001", "Test CAD");
            InstallProduct("acad-t002", "Removed CAD");

            // A path with no file yields defaults; both installed products are expected as
            // configurations for release r23.9, the version lowercased.
            EVDERIAConfiguration cfg = EVDERIAConfiguration.LoadConfiguration(Path.Combine(dir, "missing.xml"));
            Assert.True(cfg.AlwaysShowStartFirst);
            Assert.False(cfg.UseDVDMode);
            Assert.True(cfg.NotUseDVDMode);
            Assert.Equal("DownloadTest.zip", cfg.DownloadTestFile);
            Assert.Empty(cfg.Libraries);
            Assert.Equal(2, cfg.AutoCADConfigs.Count(a => a.Version == "r23.9"));

            cfg.LocalLibraryLocation = Path.Combine(dir, "local");
            cfg.TempLocation = Path.Combine(dir, "temp");
            cfg.AlwaysShowStartFirst = false;
            cfg.Libraries.Add(new FurnitureLibraryConfiguration("AB", "Seating", "01/01/2026", DownloadMode.OnDemandDownload, true));
            // Only acad-t001 is marked to show its palette, and acad-t002 is uninstalled after
            // saving.
            cfg.AutoCADConfigs.First(a => a.ProductKey == "acad-t001").ShowPaletteOnStart = true;
            cfg.Write();
            Registry.LocalMachine.DeleteSubKeyTree(VersionKey + @"\acad-t002");

            // On reload the saved settings come back, while the AutoCAD list follows the registry:
            // only acad-t001 remains for r23.9, keeping its palette flag and with AutoLoad set.
            EVDERIAConfiguration loaded = EVDERIAConfiguration.LoadConfiguration();
            Assert.Equal(Path.Combine(dir, "local"), loaded.LocalLibraryLocation);
            Assert.False(loaded.AlwaysShowStartFirst);
            // The library saved as AB is expected to be found by the lowercase code.
            Assert.Equal(DownloadMode.OnDemandDownload, loaded.GetLibrary("ab").LoadMode);
            AutoCADConfiguration acad = loaded.AutoCADConfigs.Single(a => a.Version == "r23.9");
            Assert.Equal("acad-t001", acad.ProductKey);
            Assert.True(acad.ShowPaletteOnStart && acad.AutoLoad);
            // GetAutoCADConfig is expected to match the registry path whatever its case, as with
            // ACAD-T001 here.
            Assert.Same(acad, loaded.GetAutoCADConfig("r23.9", @"SOFTWARE\Autodesk\AutoCAD\R23.9\ACAD-T001"));
        }

        [Fact]
        public void UpdateCheckMergesMasterAndReportsStatusAndDownloadSize()
        {
            string masterPath = Path.Combine(dir, "MasterEVDERIAConfiguration.xml");
            MasterEVDERIAConfiguration master = new MasterEVDERIAConfiguration();
            // The catalog location is a local folder given with a trailing slash; the end of the
            // test covers one without.
            master.WebLibraryLocation = Path.Combine(dir, "catalog") + "/";
            // AB is offered with a newer date and sizes of 1 and 0.5 for its 2D and 3D archives;
            // CD is new and loads on demand.
            master.Libraries.Add(new FurnitureLibraryConfiguration("AB", "Seating", "02/01/2026", DownloadMode.PreDownload, true) { FileSize2D = 1, FileSize3D = 0.5 });
            master.Libraries.Add(new FurnitureLibraryConfiguration("CD", "Desks", "02/01/2026", DownloadMode.OnDemandDownload, true));
            master.Write(masterPath);
            // Written and read back, so the merge works on master settings as loaded from a file.
            master = MasterEVDERIAConfiguration.LoadConfiguration(masterPath);
            Assert.Equal(2, master.Libraries.Count);

            // AB is already installed with an older date and description.
            EVDERIAConfiguration cfg = Settings(new FurnitureLibraryConfiguration("AB", "Old", "01/01/2026", DownloadMode.PreDownload, true));
            string local = cfg.LocalLibraryLocation;
            // Local archives of 1 MiB and 0.5 MiB for AB's 2D and 3D drawings, with a small menu
            // archive, let AB count as downloaded apart from the pending update.
            File.WriteAllBytes(Path.Combine(local, "AB2d.zip"), new byte[1048576]);
            File.WriteAllBytes(Path.Combine(local, "AB3d.zip"), new byte[524288]);
            File.WriteAllBytes(Path.Combine(local, "ABsif.zip"), new byte[10]);

            Assert.True(cfg.Merge(master));
            Assert.Equal(master.WebLibraryLocation, cfg.WebLibraryLocation);
            FurnitureLibraryConfiguration ab = cfg.GetLibrary("AB");
            // The merge keeps the installed PublicationDate and records the master's date as
            // newPublicationDate, while the description comes from the master.
            Assert.Equal("02/01/2026", ab.newPublicationDate);
            Assert.Equal("01/01/2026", ab.PublicationDate);
            Assert.Equal("Seating", ab.Description);
            // AB's update covers 1 + 0.5 + FileSizeSIF, which the status is expected to show as
            // 2MB; CD gets only its menu data now, so the total adds one more FileSizeSIF.
            Assert.Equal("Update Available [2MB]", ab.status);
            Assert.Equal("Will Download Menu data", cfg.GetLibrary("CD").status);
            Assert.Equal(1 + 0.5 + 2 * FurnitureLibraryConfiguration.FileSizeSIF, cfg.TotalDownloadSize, 6);

            // Clearing the pending date makes the status depend on the local archives alone.
            ab.newPublicationDate = null;
            cfg.GetStatus();
            Assert.Equal("Downloaded", ab.status);
            // With the 3D archive gone AB needs downloading again; once 3D drawings are excluded,
            // the remaining archives are enough.
            File.Delete(Path.Combine(local, "AB3d.zip"));
            cfg.GetStatus();
            Assert.Equal("Will Download [2MB]", ab.status);
            ab.Include3D = false;
            cfg.GetStatus();
            Assert.Equal("Downloaded", ab.status);
            // Once CD's menu archive exists, the on-demand library is Active and nothing is left
            // to download.
            Zip(Path.Combine(local, "CDsif.zip"), "CD.1", "X=Desks");
            cfg.GetStatus();
            Assert.Equal("Active", cfg.GetLibrary("CD").status);
            Assert.Equal(0, cfg.TotalDownloadSize);

            // A master location without a trailing slash still holds the drawings beneath it.
            master.WebLibraryLocation = "http://127.0.0.1/EVDERIA/Catalogs";
            // Uri resolution drops the last segment of a base without a trailing slash, so
            // Catalogs would be replaced by CD2d; ResetBaseuri is expected to give a base under
            // which CD2d/Y1.zip lands inside Catalogs.
            cfg.Merge(master);
            Assert.Equal("http://127.0.0.1/EVDERIA/Catalogs/CD2d/Y1.zip", new Uri(cfg.ResetBaseuri(), "CD2d/Y1.zip").AbsoluteUri);
        }

        [Fact]
        public void DrawingsComeFromLocalArchivesOrAreFetchedOnDemand()
        {
            string local = Path.Combine(dir, "local"), catalog = Path.Combine(dir, "catalog");
            // AB is pre-downloaded, so its drawings sit in the local 2D and 3D archives, the 3D
            // one named with _3; CD is on demand, and the catalog folder holds one archive per
            // drawing under CD2d and CD3d.
            Zip(Path.Combine(local, "AB2d.zip"), "X1.dwg", "plan X1");
            Zip(Path.Combine(local, "AB3d.zip"), "X1_3.dwg", "model X1");
            Zip(Path.Combine(catalog, "CD2d", "Y1.zip"), "Y1.dwg", "plan Y1");
            Zip(Path.Combine(catalog, "CD3d", "Y1_3.zip"), "Y1_3.dwg", "model Y1");
            EVDERIAConfiguration cfg = Settings(
                new FurnitureLibraryConfiguration("AB", "Seating", "01/01/2026", DownloadMode.PreDownload, true),
                new FurnitureLibraryConfiguration("CD", "Desks", "01/01/2026", DownloadMode.OnDemandDownload, true));

            // Both calls return a path to the extracted file; a drawing not in the archive gives
            // null.
            Assert.Equal("plan X1", File.ReadAllText(cfg.Get2dDrawing("X1", "X1_3", "AB")));
            Assert.Equal("model X1", File.ReadAllText(cfg.Get3dDrawing("X1", "X1_3", "AB")));
            Assert.Null(cfg.Get2dDrawing("X9", "X9_3", "AB"));

            string plan = cfg.Get2dDrawing("Y1", "Y1_3", "CD");
            // An on-demand drawing is fetched from the catalog, written to the temp folder and
            // added to CD's local 2D archive.
            Assert.Equal(Path.Combine(cfg.TempLocation, "Y1.dwg"), plan);
            Assert.Equal("plan Y1", File.ReadAllText(plan));
            Assert.True(HasEntry(cfg.Get2dFileName("CD"), "Y1.dwg"));
            // The companion 3D drawing arrives in the background.
            for (int i = 0; i < 100 && !HasEntry(cfg.Get3dFileName("CD"), "Y1_3.dwg"); i++)
                Thread.Sleep(100);
            // The loop before this check polls up to 100 times at 100 ms, about ten seconds.
            Assert.True(HasEntry(cfg.Get3dFileName("CD"), "Y1_3.dwg"));

            // With the catalog deleted, the 3D drawing can only come from the local archive that
            // the background fetch filled.
            Directory.Delete(catalog, true);
            Assert.Equal("model Y1", File.ReadAllText(cfg.Get3dDrawing("Y1", "Y1_3", "CD")));
        }

        /// <summary>Holds what is posted to it, as a busy window's dispatcher does.</summary>
        class QueueContext : SynchronizationContext
        {
            /// <summary>
            /// Post may be called from worker threads, hence the lock; the test thread drains the
            /// queue only after both fetches are done.
            /// </summary>
            public readonly Queue<Action> Posted = new Queue<Action>();
            public override void Post(SendOrPostCallback d, object state) { lock (Posted) Posted.Enqueue(() => d(state)); }
        }

        [Fact]
        public void CompanionDrawingsFetchedBackToBackBothArrive()
        {
            string catalog = Path.Combine(dir, "catalog");
            foreach (string name in new[] { "Y1", "Y2" })
            {
                Zip(Path.Combine(catalog, "CD2d", name + ".zip"), name + ".dwg", "plan " + name);
                Zip(Path.Combine(catalog, "CD3d", name + "_3.zip"), name + "_3.dwg", "model " + name);
            }
            EVDERIAConfiguration cfg = Settings(new FurnitureLibraryConfiguration("CD", "Desks", "01/01/2026", DownloadMode.OnDemandDownload, true));

            // The second fetch starts after the first finished but before its completion ran.
            QueueContext context = new QueueContext();
            // Set on the test thread so that the completions of the two fetches started from here
            // are posted into the queue and wait there.
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                cfg.Get2dDrawing("Y1", "Y1_3", "CD");
                cfg.Get2dDrawing("Y2", "Y2_3", "CD");
                // Waits up to about ten seconds for both completions to be posted.
                for (int i = 0; i < 100 && context.Posted.Count < 2; i++)
                    Thread.Sleep(100);
            }
            finally
            {
                // Restored in finally so that later code on this thread is not left with the
                // queueing context.
                SynchronizationContext.SetSynchronizationContext(null);
            }
            // The completions run only now, in posting order, on the test thread.
            while (context.Posted.Count > 0)
                context.Posted.Dequeue()();

            // Both companion drawings must end up in CD's 3D archive, although the second fetch
            // started before the first one's completion ran.
            Assert.True(HasEntry(cfg.Get3dFileName("CD"), "Y1_3.dwg"));
            Assert.True(HasEntry(cfg.Get3dFileName("CD"), "Y2_3.dwg"));
        }

        [Fact]
        public void SetAutoLoadRegistersThePlugIn()
        {
            InstallProduct("acad-t001", "Test CAD");
            AutoCADConfiguration acad;
            // The constructor reads from the open version key, which is closed right after it
            // returns.
            using (RegistryKey version = Registry.LocalMachine.OpenSubKey(VersionKey))
                acad = new AutoCADConfiguration("R23.9", "acad-t001", version);

            acad.AutoLoad = true;
            // SetAutoLoad writes the plug-in's registration under the product's
            // Applications\ZendeNia key, with the loader path built from the given folder and a
            // dll name expected to be ZendeNia21.dll for R23.9.
            acad.SetAutoLoad("/opt/evderia");
            using (RegistryKey app = Registry.LocalMachine.OpenSubKey(VersionKey + @"\acad-t001\Applications\ZendeNia"))
            {
                Assert.Equal("Renlelia EVDERIA Module", app.GetValue("DESCRIPTION"));
                // LOADCTRLS is expected as 2 with AutoLoad on, and as 16 after it is turned off
                // below.
                Assert.Equal(2, app.GetValue("LOADCTRLS"));
                Assert.Equal(Path.Combine("/opt/evderia", "ZendeNia21.dll"), app.GetValue("LOADER"));
                Assert.Equal(1, app.GetValue("MANAGED"));
            }

            acad.AutoLoad = false;
            acad.SetAutoLoad("/opt/evderia");
            using (RegistryKey app = Registry.LocalMachine.OpenSubKey(VersionKey + @"\acad-t001\Applications\ZendeNia"))
                Assert.Equal(16, app.GetValue("LOADCTRLS"));

            // A culture with a decimal comma still reads "R19.1" as release 19.1.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // Setting Version recomputes dllName: R19.1 is expected to give release 19 and so
                // ZendeNia19.dll.
                acad.Version = "R19.1";
                Assert.Equal("ZendeNia19.dll", acad.dllName);
            }
            finally
            {
                // Restored in finally so that a failed assertion does not leave later tests in the
                // German culture.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}

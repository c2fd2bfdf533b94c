/*
 * Opens a zip archive and hands out read streams for two entries named from a code plus .1 or .2.
 * A missing or unreadable file leaves the object invalid, so both getters return null instead of
 * throwing. Dispose releases the archive.
 */
using Ionic.Zip;
using System;
using System.IO;

namespace EVDERIADataManager
{
    public class SIFData : IDisposable
    {
        private ZipFile zip;
        private string catCode;

        public bool IsValid { get { return zip != null && catCode != null; } }

        public SIFData(string path, string CatCode)
        {
            // A missing file returns early, leaving both fields null and IsValid false.
            if (!File.Exists(path))
                return;

            try
            {
                zip = ZipFile.Read(path);
            }
            catch
            {
                zip = null;
                return;
            }

            catCode = CatCode;
        }

        public Stream GetToc()
        {
            if (zip == null)
                return null;

            try
            {
                // With code ABC this reads entry ABC.1; a missing entry or read error yields null.
                var tocEntry = zip[$"{catCode}.1"];
                return tocEntry.OpenReader();
            }
            catch
            {
                return null;
            }
        }

        public Stream GetProduct()
        {
            if (zip == null)
                return null;

            try
            {
                var productEntry = zip[$"{catCode}.2"];
                return productEntry.OpenReader();
            }
            catch
            {
                return null;
            }
        }

        public void Dispose()
        {
            if (zip == null)
                return;
            zip.Dispose();
        }
    }
}

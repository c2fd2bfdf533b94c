/*
 * Opens one catalog's SIF archive and serves two of its entries as readable streams: catalog code
 * plus .1 for GetToc, and plus .2 for GetProduct. A missing or unreadable file leaves the archive
 * null and IsValid false, and both getters then return null; a missing entry also gives null. The
 * streams read from the open archive, so use them before Dispose closes it.
 */
using System;
using System.IO;
using Ionic.Zip;

namespace EVDERIADataManager
{
    public class SIFData : IDisposable
    {
        public bool IsValid { get { return zip != null && catCode != null; } }

        private ZipFile zip = null;
        private string catCode = null;

        public SIFData(string path, string CatCode)
        {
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

            // Set only after a successful read, so IsValid needs both the archive and the code.
            catCode = CatCode;
        }

        public Stream GetToc()
        {
            if (zip == null)
                return null;

            try
            {
                ZipEntry sif = zip[string.Format("{0}.1", catCode)];

                return sif.OpenReader();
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
                ZipEntry sif = zip[string.Format("{0}.2", catCode)];

                return sif.OpenReader();
            }
            catch
            {
                return null;
            }
        }

        public void Dispose()
        {
            if (zip == null) return;

            zip.Dispose();
        }

    }
}

// Stand-in for Ookii.Dialogs' VistaFolderBrowserDialog (the package is not served here): it hands
// on to Windows Forms' FolderBrowserDialog, with only the members that JaldaTra calls.
using System;
using System.Windows.Forms;

namespace Ookii.Dialogs
{
    public class VistaFolderBrowserDialog : IDisposable
    {
        private readonly FolderBrowserDialog dialog = new FolderBrowserDialog();

        public string Description
        {
            get { return dialog.Description; }
            set { dialog.Description = value; }
        }

        /// <summary>
        /// The framework's dialog has no title of its own, so the description always shows.
        /// </summary>
        public bool UseDescriptionForTitle { get; set; }

        public string SelectedPath
        {
            get { return dialog.SelectedPath; }
            set { dialog.SelectedPath = value; }
        }

        public DialogResult ShowDialog()
        {
            return dialog.ShowDialog();
        }

        public void Dispose()
        {
            dialog.Dispose();
        }
    }
}

// Stand-in for Ookii.Dialogs.Wpf's VistaSaveFileDialog (the package is not served here): it hands
// on to WPF's Microsoft.Win32.SaveFileDialog, with only the members that BeldaLin calls.
namespace Ookii.Dialogs.Wpf
{
    public class VistaSaveFileDialog
    {
        private readonly Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();

        public string DefaultExt
        {
            get { return dialog.DefaultExt; }
            set { dialog.DefaultExt = value; }
        }

        public string Filter
        {
            get { return dialog.Filter; }
            set { dialog.Filter = value; }
        }

        public string FileName
        {
            get { return dialog.FileName; }
            set { dialog.FileName = value; }
        }

        public bool? ShowDialog()
        {
            return dialog.ShowDialog();
        }
    }
}

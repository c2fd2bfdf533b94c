using System;
using System.Text;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace ZendeNia
{
    /// <summary>
    /// Interaction logic for ContentReport.xaml
    /// </summary>
    public partial class ContentReport : Window, INotifyPropertyChanged
    {
        #region Public Properties
        private ObservableCollection<AttributeValues> _contentList;
        /// <summary>
        /// The window binds to itself, so setting the list after construction must raise
        /// PropertyChanged for the grid to show it.
        /// </summary>
        public ObservableCollection<AttributeValues> contentList
        {
            get { return _contentList; }
            set
            {
                if (_contentList == value) return;
                _contentList = value;
                OnPropertyChanged("contentList");
            }
        }

        private string _filename;
        public string FileName
        {
            get { return _filename; }
            set
            {
                if (string.Equals(_filename, value)) return;
                _filename = value;
                OnPropertyChanged("FileName");
            }
        }

        /// <summary>
        /// INotifyPropertyChanged impl
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };
        #endregion

        public ContentReport()
        {
            InitializeComponent();
        }

        private void ButtonPrint_Click(object sender, RoutedEventArgs e)
        {
            // prints the contents as non-proportional text
            FlowDocument doc = new FlowDocument(
                    new Paragraph(
                            new Run(BuildTXT())));
            // make the margins bigger for print
            doc.PagePadding = new Thickness(100);
            // change the font slightly so it looks nicer
            doc.FontFamily = new FontFamily("Lucida Console");
            // The monospaced font set above keeps the padded columns of BuildTXT aligned on paper;
            // a padding of 100 device-independent units is about 1.04 inch per side.
            System.Windows.Controls.PrintDialog pDialog = new System.Windows.Controls.PrintDialog();
            // ShowDialog returns a nullable bool; a dialog closed without choosing counts as
            // cancel.
            if (pDialog.ShowDialog().GetValueOrDefault())
            {
                pDialog.PrintDocument(((IDocumentPaginatorSource)doc).DocumentPaginator, "Contoso EVDERIA Drawing Content Report");
            }
        }

        private void ButtonExportTxt_Click(object sender, RoutedEventArgs e)
        {
            // gets the filename
            string filename = GetFile("txt");
            if (string.IsNullOrEmpty(filename)) return;

            // writes content to filename
            File.WriteAllText(filename, BuildTXT());
        }

        private void ButtonExportCSV_Click(object sender, RoutedEventArgs e)
        {
            // gets the filename
            string filename = GetFile("csv");
            if (string.IsNullOrEmpty(filename)) return;

            // writes content to filename
            File.WriteAllText(filename, BuildCSV());
        }

        private void ButtonExportSIF_Click(object sender, RoutedEventArgs e)
        {
            // gets the filename
            string filename = GetFile("sif");
            if (string.IsNullOrEmpty(filename)) return;

            // writes content to filename
            File.WriteAllText(filename, BuildSIF());
        }

        private void ButtonExit_Click(object sender, RoutedEventArgs e)
        {
            // Closes the window
            this.Close();
        }

        private string GetFile(string extension)
        {
            // this function displays a save as dialog and returns the name of the file, or null if cancelled
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.FileName = FileName; // Default file name
            dlg.DefaultExt = extension; // Default file extension
            // For "csv" this gives the filter "CSV File(.csv)|*.csv".
            dlg.Filter = $"{extension.ToUpper()} File(.{extension})|*.{extension}"; // Filter files by extension  
            dlg.Title = $"Specify {extension.ToUpper()} File to export to:";
            dlg.OverwritePrompt = true;
            dlg.AddExtension = true;

            // Show save file dialog box
            var result = dlg.ShowDialog();

            // Process save file dialog box results
            if (result != true) return null;

            // create a new file
            if (File.Exists(dlg.FileName))
            {
                // The user has already confirmed overwriting in the dialog; the old file is
                // removed before writing.
                File.Delete(dlg.FileName);
            }
            return dlg.FileName;
        }

        private string BuildTXT()
        {
            // this function compiles a text string to print
            StringBuilder sb = new StringBuilder();
            // Columns are 6, 20, 6 and 30 characters wide, 62 in all, matching the 62 '='
            // characters below. Longer values are not cut and push later columns right.
            sb.AppendLine(string.Format("{0,-6}{1,-20}{2,-6}{3,-30}", "Qty", "Part Number", "Code", "Description"));
            for (int i = 1; i <= 62; i++) sb.Append("=");
            sb.Append(Environment.NewLine);

            foreach (var av in contentList)
            {
                // word wrap each line at 30 characters and the output description on multiple lines
                if (av.Description.Length <= 30)
                {
                    // no wordwrap needed
                    sb.AppendLine(string.Format("{0,-6}{1,-20}{2,-6}{3,-30}", av.qty, av.PartNumber, av.CatCode, av.Description));
                }
                else
                {
                    // word wrap keeping the first part on the same line
                    List<string> wrap = av.WrapDescription;
                    // WrapDescription always returns at least one line, so wrap[0] exists.
                    sb.AppendLine(string.Format("{0,-6}{1,-20}{2,-6}{3,-30}", av.qty, av.PartNumber, av.CatCode, wrap[0]));
                    wrap.RemoveAt(0);

                    // wrap the second part on its own lines indented to the right a little
                    foreach (string line in wrap)
                    {
                        // Pads 32 spaces, the width of the first three columns (6 + 20 + 6), so
                        // continuation lines start under the description column.
                        sb.AppendLine(string.Format("{0,-32}{1,-30}", " ", line));
                    }
                }

            }
            return sb.ToString();
        }

        private string BuildCSV()
        {
            // Builds a CSV file of the content
            StringBuilder sb = new StringBuilder();
            // add column headings
            sb.AppendLine("Qty, Tag, Mfg, Code, Item, Desc");

            foreach (var av in contentList)
            {
                // Only Description is quoted, so it alone may contain commas without splitting the
                // row; its own quotes are doubled. Qty here is the package count.
                sb.AppendLine(string.Format("{0},{1},{2},{3},{4},\"{5}\"", av.qty, av.Tag, av.MfgCode, av.CatCode, av.PartNumber, av.Description.Replace("\"", "\"\"")));
            }
            return sb.ToString();
        }

        private string BuildSIF()
        {
            // this function builds an SIF file of the content
            StringBuilder sb = new StringBuilder();

            // Each part becomes six KEY=VALUE lines in a fixed order starting with PN; there is no
            // header line.
            foreach (var av in contentList)
            {
                sb.AppendLine(string.Format("PN={0}", av.PartNumber));
                sb.AppendLine(string.Format("PD={0}", av.Description));
                sb.AppendLine(string.Format("TG={0}", av.Tag));
                sb.AppendLine(string.Format("MG={0}", av.MfgCode));
                sb.AppendLine(string.Format("MC={0}", av.CatCode));
                sb.AppendLine(string.Format("QT={0}", av.qty));
            }

            return sb.ToString();
        }

        /// <summary>
        /// INotifyPropertyChanged impl
        /// </summary>
        public virtual void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

    }

}

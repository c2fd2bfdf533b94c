/*
 * Builds a list of furniture libraries from the loaded configuration, filters it as the search
 * text changes, and gives the selected product's file to the user through a save dialog or by
 * dragging it out. Window_Loaded fills toc and Program.Libraries together, keyed by catalog code,
 * with an empty library under "" when no library is valid. LaunchLibMan runs an external program,
 * waits for it to exit, and then rebuilds both collections the same way. SaveType and ViewType
 * keep their values in Program, and a ViewType of "Plan" picks Get2d over Get3d when saving and
 * when dragging. Files listed in Program.TempFiles are deleted when the window unloads.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Data;

using GongSolutions.Wpf.DragDrop;
using Ookii.Dialogs.Wpf;
using EVDERIADataManager;

namespace BeldaLin
{
	public partial class MainWindow : Window, IDragSource, INotifyPropertyChanged
	{
		private string _SearchString;
		private ObservableCollection<FurnitureLibrary> _toc;

		//----------------------------------------------------------------------------

		public string SearchString {
			get { return _SearchString; }
			set {
				// Setting the same text again returns here, so the search does not run twice.
				if (string.Equals(_SearchString, value))
					return;

				_SearchString = value;

				OnSearchStringChanged();
				OnPropertyChanged("SearchString");
			}
		}

		public ObservableCollection<FurnitureLibrary> toc {
			get { return _toc; }
			set {
				if (this._toc == value)
					return;

				this._toc = value;
				OnPropertyChanged("toc");
			}
		}

		//--------------------------------------

		public string SaveType {
			get { return Program.SaveType; }
			set {
				if (string.Equals(this.SaveType, value))
					return;

				Program.SaveType = value;
				OnPropertyChanged("SaveType");
			}
		}

		public string[] AllSaveTypes {
			get { return BeldaLin.SaveType.AllTypes; }
		}

		//--------------------------------------

		public string ViewType {
			get { return Program.ViewType; }
			set {
				if (string.Equals(this.ViewType, value))
					return;

				Program.ViewType = value;
				OnPropertyChanged("ViewType");
			}
		}

		public string[] AllViewTypes {
			get { return BeldaLin.ViewType.AllTypes; }
		}

		//================================================================================

		public MainWindow()
		{
			InitializeComponent();

			// These go through the property setters, so the values are written to Program and
			// PropertyChanged is raised.
			this.SaveType = "Dxf";
			this.ViewType = "Plan";
		}

		//--------------------------------------

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			Program.Libraries = new Dictionary<string, FurnitureLibrary>();

			Program.EVDERIAConfig = EVDERIAConfiguration.LoadConfiguration();

			toc = new ObservableCollection<FurnitureLibrary>();

			foreach (FurnitureLibraryConfiguration cfg in Program.EVDERIAConfig.LibraryConfigurations) {
				// A configuration is skipped if its LoadMode is NotDownloaded or if the library
				// built from it is not valid.
				if (cfg.LoadMode != DownloadMode.NotDownloaded) {
					FurnitureLibrary furnitureLibrary = new FurnitureLibrary(cfg);
					if (furnitureLibrary.IsValid) {
						toc.Add(furnitureLibrary);
						// Add throws if two configurations share a CatalogCode, and nothing here
						// catches it.
						Program.Libraries.Add(cfg.CatalogCode, furnitureLibrary);
					}
				}
			}

			// With no valid library, one empty library is listed and stored under the key "".
			if (toc.Count == 0) {
				FurnitureLibrary furnitureLibrary = new FurnitureLibrary();
				toc.Add(furnitureLibrary);

				Program.Libraries.Add("", furnitureLibrary);
			}
		}

		private void Window_Unloaded(object sender, RoutedEventArgs e)
		{
			foreach (string tempFile in Program.TempFiles) {
				// Each delete has its own try, so a file that cannot be deleted does not stop the
				// others.
				try {
					File.Delete(tempFile);
				} catch (Exception) {
				}
			}
		}

		//--------------------------------------

		private void OnSearchStringChanged()
		{
			foreach (FurnitureLibrary libraryInfo in toc)
				libraryInfo.Search(SearchString);

			ICollectionView view = CollectionViewSource.GetDefaultView(toc);
			// The filter keeps only libraries whose Show is still true after Search.
			view.Filter = obj => ((FurnitureLibrary)obj).Show;

			foreach (FurnitureLibrary libraryInfo in toc)
				libraryInfo.Refresh();

			view.Refresh();

			// Only the first shown library is expanded, because the loop stops there.
			foreach (FurnitureLibrary libraryInfo in toc) {
				if (libraryInfo.Show) {
					libraryInfo.IsExpanded = true;
					libraryInfo.ExpandShown();
					break;
				}
			}
		}

		//--------------------------------------

		private void SaveDwgs(object sender, RoutedEventArgs e)
		{
			Product product = Tree.SelectedItem as Product;
			if (product == null)
				return;
			
			// Any ViewType other than "Plan" uses Get3d, and a null file means there is nothing to
			// save.
			string file = this.ViewType == "Plan" ? product.Get2d() : product.Get3d();
			if (file == null)
				return;

			VistaSaveFileDialog dlg = new VistaSaveFileDialog();

			dlg.DefaultExt = Path.GetExtension(file);
			// For example, "chair.dwg" gives DefaultExt ".dwg" and the filter "dwg Files|*.dwg|All
			// Files|*.*".
			dlg.Filter = dlg.DefaultExt.TrimStart(new[] { '.' }) + " Files|*" + dlg.DefaultExt + "|All Files|*.*";
			dlg.FileName = Path.GetFileName(file);
			bool? result = dlg.ShowDialog();

			// If the dialog is cancelled, the file from Get2d or Get3d is deleted.
			if (result == true) {
				// An existing target is deleted first so that Move can write to it, unless it is
				// the source file itself, compared by full path ignoring case.
				if (File.Exists(dlg.FileName) && !string.Equals(Path.GetFullPath(dlg.FileName), Path.GetFullPath(file), StringComparison.OrdinalIgnoreCase))
					File.Delete(dlg.FileName);
				File.Move(file, dlg.FileName);
			} else
				File.Delete(file);
		}

		private void LaunchLibMan(object sender, RoutedEventArgs e)
		{
			String startFolder = Assembly.GetExecutingAssembly().Location;
			startFolder = Path.GetDirectoryName(startFolder);
			startFolder = Path.Combine(startFolder, "JaldaTra.exe");

			Process proc = Process.Start(startFolder);
			// The window waits here for the program to close before it reloads the configuration.
			proc.WaitForExit();
			proc.Dispose();

			try
			{
				Program.EVDERIAConfig = EVDERIAConfiguration.LoadConfiguration();
				// Only toc is cleared, so Program.Libraries keeps entries for catalog codes that
				// are no longer configured.
				toc.Clear();

				foreach (FurnitureLibraryConfiguration cfg in Program.EVDERIAConfig.LibraryConfigurations)
				{
					if (cfg.LoadMode != DownloadMode.NotDownloaded)
					{
						FurnitureLibrary furnitureLibrary = new FurnitureLibrary(cfg);
						if (furnitureLibrary.IsValid)
						{
							toc.Add(furnitureLibrary);

							if (Program.Libraries.ContainsKey(cfg.CatalogCode))
								Program.Libraries[cfg.CatalogCode] = furnitureLibrary;
							else
								Program.Libraries.Add(cfg.CatalogCode, furnitureLibrary);
						}
					}
				}

				if (toc.Count == 0)
				{
					FurnitureLibrary furnitureLibrary = new FurnitureLibrary();
					toc.Add(furnitureLibrary);

					if (Program.Libraries.ContainsKey(""))
						Program.Libraries[""] = furnitureLibrary;
					else
						Program.Libraries.Add("", furnitureLibrary);
				}
			}

			catch (Exception ex) {
				// On an error, toc can stay partly filled or empty.
				MessageBox.Show(ex.Message, "Renlelia EVDERIA");
			}
		}

		//================================================================================
		// ItemsControl drag implementation.

		public bool CanStartDrag(IDragInfo draginfo)
		{
			// Only Product items can be dragged.
			return (draginfo.SourceItem is Product);
		}

		public void DragCancelled()
		{
		}

		public void Dropped(IDropInfo dropinfo)
		{
		}

		public void StartDrag(IDragInfo draginfo)
		{
			Product product = draginfo.SourceItem as Product;

			// The cast relies on CanStartDrag having accepted only Product items.
			string file = this.ViewType == "Plan" ? product.Get2d() : product.Get3d();
			if (file != null) {
				// The drag carries a single file path, offered as a move.
				draginfo.DataObject = new DataObject(DataFormats.FileDrop, new string[] { file });
				draginfo.Data = product;
				draginfo.Effects = DragDropEffects.Move;
			}
		}

		//================================================================================

		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;

		public virtual void OnPropertyChanged(string propertyName)
		{
			// The handler is copied first, so an unsubscribe between the null check and the call
			// cannot make it null.
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
				handler(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}

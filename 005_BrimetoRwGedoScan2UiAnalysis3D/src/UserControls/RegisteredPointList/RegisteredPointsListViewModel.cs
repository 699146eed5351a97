/*
 * Backs the registered-points grid. It holds the point collection, tracks the grid's selection,
 * and exposes commands that delete, select by filter, copy and edit the selected points. Selection
 * lives in _selectedItems, which is a private list until OnDataGridChanged swaps in the grid's own
 * SelectedItems, so clearing or adding there changes what the grid shows. Grid selection changes
 * go through OnSelectedPointsCollectionChanged, which raises SelectionChanged and refreshes the
 * counts. Import and export are passed through from RegisteredPointsTool.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using log4net;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.RegisteredPoints;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.UserControls.RegisteredPointList.EditPointsDialog;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels.DataGrid;
using Brimeto.Rw.Wpf.Core;
using Clipboard = Brimeto.Rw.Wpf.Core.Clipboard;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Brimeto.Rw.GedoScan2.IO.RegisteredPoints;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.UserControls.RegisteredPointList
{
	public class RegisteredPointsListViewModel : ViewModelBase
	{
		private readonly RegisteredPointsTool _registeredPointsTool;

		private ObservableCollection<RegisteredPoint> _registeredPoints;
		private CommandBase _deletePointCommand;
		private CommandBase _filterCommand;
		private CommandBase _copyCommand;
		private CommandBase _editCommand;

		/// <summary>
		/// The lambdas read and write the app setting that stores the grid's column layout, and
		/// OnDataGridChanged attaches it to the grid and detaches it again.
		/// </summary>
		public DataGridColumnsSettings ColumnsSettings { get; } = new(
			 7,
			 () => AppSettings.Default.RegisteredPointsListViewConfig,
			 cfg => AppSettings.Default.RegisteredPointsListViewConfig = cfg
		);

		/// <summary>
		/// Replaced by the grid's SelectedItems on register and by a fresh empty list on
		/// unregister, so it is never null.
		/// </summary>
		[NotNull]
		private IList _selectedItems = new List<RegisteredPoint>();

		public RegisteredPointsListViewModel(RegisteredPointsTool registeredPointsTool)
		{
			_registeredPointsTool = registeredPointsTool ?? throw new ArgumentNullException(nameof(registeredPointsTool));
			IsImportVisible = true;
			IsExportVisible = true;
		}

		public event EventHandler<EventArgs> SelectionChanged;

		public bool IsImportVisible { get; }
		public bool IsExportVisible { get; }

		public bool IsEmpty => RegisteredPoints == null || RegisteredPoints.Count == 0;
		public int NumberOfSelectedPoints => _selectedItems.Count;
		public bool PointsSelected => _selectedItems.Count > 0;

		/// <summary>
		/// Reads _selectedItems lazily on each pass, so code that clears the selection must first
		/// copy it, as ApplySelection and DeletePointCommandExecute do.
		/// </summary>
		public IEnumerable<RegisteredPoint> SelectedPoints
		{
			get
			{
				var selectedPoints = _selectedItems;
				foreach (var point in selectedPoints.Cast<RegisteredPoint>())
				{
					yield return point;
				}
			}
		}

		public ObservableCollection<RegisteredPoint> RegisteredPoints
		{
			get => _registeredPoints;
			set
			{
				if (_registeredPoints == value)
				{
					return;
				}

				// Moves the CollectionChanged subscription from the old collection to the new one,
				// so IsEmpty tracks only the assigned collection and the old one keeps no
				// reference to this view model.
				if (_registeredPoints != null)
				{
					_registeredPoints.CollectionChanged -= OnRegisteredPointsCollectionChanged;
				}

				_registeredPoints = value;
				OnPropertyChanged(nameof(RegisteredPoints));
				OnPropertyChanged(nameof(IsEmpty));

				if (value != null)
				{
					value.CollectionChanged += OnRegisteredPointsCollectionChanged;
				}
			}
		}

		/// <summary>
		/// Clears the selection and raises the same notifications as a grid selection change.
		/// </summary>
		public void ResetSelection()
		{
			_selectedItems.Clear();
			OnSelectedPointsCollectionChanged(null, null);
		}

		private void OnRegisteredPointsCollectionChanged(object s, NotifyCollectionChangedEventArgs e)
		{
			OnPropertyChanged(nameof(IsEmpty));
		}

		/// <summary>
		/// Builds the new selection in a separate list before clearing, because SelectedPoints
		/// reads _selectedItems lazily. For example, with A and B selected and C passed,
		/// addToCurrent true gives A, B, C, and false gives only C.
		/// </summary>
		private void ApplySelection(bool addToCurrent, IList<RegisteredPoint> selectedPoints)
		{
			var points = addToCurrent && SelectedPoints != null
				? SelectedPoints.ToList()
				: new List<RegisteredPoint>();

			foreach (var point in selectedPoints)
			{
				points.Add(point);
			}

			_selectedItems.Clear();

			foreach (var point in points)
			{
				_selectedItems.Add(point);
			}
		}

		public ICommand ImportCsvCommand => _registeredPointsTool?.ImportCsvCommand;

		public ICommand ExportCsvCommand => _registeredPointsTool?.ExportRegisteredPointsCommand;

		public CommandBase DeletePointsCommand => _deletePointCommand ??= (CommandBase)new DelegateCommand(DeletePointCommandExecute, DeletePointCommandCanExecute, nameof(DeletePointsCommand))
			.ListenOn(this, vm => vm.SelectedPoints);

		private bool DeletePointCommandCanExecute(object parameter)
		{
			return RegisteredPoints != null && SelectedPoints != null && SelectedPoints.Any();
		}

		private void DeletePointCommandExecute(object parameter)
		{
			var collection = RegisteredPoints;

			if (collection == null)
			{
				return;
			}

			var points = SelectedPoints.ToArray();

			if (!points.Any())
			{
				return;
			}

			var message = Localizer.Get("RegisteredPoints/DeleteMultiplePointsQuestion/Message");
			var header = Localizer.Get("RegisteredPoints/DeleteMultiplePointsQuestion/Header");

			// Exactly one selected point switches to the single-point wording, and two or more
			// keep the multiple-point text.
			if (_selectedItems.Count == 1)
			{
				message = Localizer.Get("RegisteredPoints/DeleteSinglePointQuestion/Message");
				header = Localizer.Get("RegisteredPoints/DeleteSinglePointQuestion/Header");
			}

			if (Dialogs.Show(message, header, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
			{
				return;
			}

			_selectedItems.Clear();

			// When every point is selected, a single Clear replaces the one-by-one removal. For
			// example, 5 selected of 5 clears the collection, while 3 of 5 removes three points.
			if (collection.Count == points.Length)
			{
				Logger.Info("Delete all registered points");
				collection.Clear();
			}
			else
			{
				Logger.InfoFormat("Delete {0} registered points", points.Length);
				// Unsubscribing during the loop avoids one IsEmpty notification per removal, and a
				// single notification is raised after resubscribing.
				collection.CollectionChanged -= OnRegisteredPointsCollectionChanged;
				foreach (var point in points)
				{
					RegisteredPoints.Remove(point);
				}

				collection.CollectionChanged += OnRegisteredPointsCollectionChanged;
				OnRegisteredPointsCollectionChanged(null, null);
			}

			// Runs after either branch, so a confirmed deletion is written to the project whenever
			// an active analysis exists.
			_registeredPointsTool?.ActiveAnalysis?.SynchronizeMetadataAndSaveProject();
		}

		public CommandBase FilterCommand => _filterCommand ??= (CommandBase)new DelegateCommand(FilterExecute, FilterCanExecute, nameof(FilterCommand))
			.ListenOn(this, vm => vm.RegisteredPoints);

		private bool FilterCanExecute(object parameter)
		{
			var points = RegisteredPoints;

			if (points == null)
			{
				return false;
			}

			return points.Any();
		}

		private void FilterExecute(object parameter)
		{
			// ApplySelection is handed to the dialog's view model as the callback that sets the
			// selection.
			var selectionSettings = new SelectionSettingsDialogViewModel(ApplySelection, _registeredPointsTool.ActiveAnalysis);

			var selectionSettingsDialog = new SelectionSettingsDialog { DataContext = selectionSettings };

			selectionSettingsDialog.ShowDialog();
		}

		public CommandBase CopyCommand => _copyCommand ??= (CommandBase)new DelegateCommand(CopyExecute, CopyCanExecute, nameof(CopyCommand))
			.ListenOn(this, vm => vm.SelectedPoints);

		private bool CopyCanExecute(object parameter)
		{
			return SelectedPoints != null && SelectedPoints.Any();
		}

		private void CopyExecute(object parameter)
		{
			var units = UnitsManager.DistanceUnitSystem;

			var heightStyle = UnitsManager.GetAsciiExportStyle(units, UnitType.Height);
			var trackStyle = UnitsManager.GetAsciiExportStyle(units, UnitType.Distance);

			// The header uses the current unit system's height and distance styles with ';' as the
			// separator, and one line per selected point follows. For example, two points give
			// three newline-terminated lines.
			var header = RegisteredPointsWriterBase.GetHeader(true, heightStyle, trackStyle, ";", false) + "\n";

			var text = header + SelectedPoints.Aggregate("", (current, point) => current + point.ToClipboardString() + "\n");
			Clipboard.Clear();
			Clipboard.SetText(text);
		}

		public CommandBase EditCommand => _editCommand ??= (CommandBase)new DelegateCommand(EditExecute, EditCanExecute, nameof(EditCommand))
			.ListenOn(this, vm => vm.SelectedPoints);

		private bool EditCanExecute(object parameter)
		{
			return SelectedPoints != null && SelectedPoints.Any();
		}

		private void EditExecute(object parameter)
		{
			var dialog = new EditPointsDialog.EditPointsDialog();
			var dialogContext = new EditPointsDialogViewModel(RegisteredPoints, SelectedPoints.ToList());

			dialog.DataContext = dialogContext;

			// A cancelled dialog, with a false or null result, leaves the points unchanged.
			if (!dialog.ShowDialog().GetValueOrDefault())
			{
				return;
			}

			// Each changed point is removed, updated and added back, so it ends up at the end of
			// RegisteredPoints and observers see a remove followed by an add.
			foreach (var changedPoint in dialogContext.EditablePoints.Where(w => w.HasChanges))
			{
				RegisteredPoints.Remove(changedPoint.Point);
				changedPoint.WriteChanges();
				RegisteredPoints.Add(changedPoint.Point);
			}

			// The selection is then reset to every point that was in the dialog, whether it
			// changed or not.
			_selectedItems.Clear();
			foreach (var point in dialogContext.EditablePoints.Select(p => p.Point))
			{
				_selectedItems.Add(point);
			}
		}

		/// <summary>
		/// Called with register true when the grid appears and false when it goes. Each direction
		/// pairs the column-settings Attach or Detach, the SelectedItems swap and the
		/// SelectionChanged handler. A null grid is ignored.
		/// </summary>
		internal void OnDataGridChanged(DataGrid dataGrid, bool register)
		{
			if (dataGrid == null)
			{
				return;
			}

			if (register)
			{
				ColumnsSettings.Attach(dataGrid);
				_selectedItems = dataGrid.SelectedItems;
				dataGrid.SelectionChanged += OnSelectedPointsCollectionChanged;
			}
			else
			{
				dataGrid.SelectionChanged -= OnSelectedPointsCollectionChanged;
				_selectedItems = new List<RegisteredPoint>();
				ColumnsSettings.Detach(dataGrid);
			}
		}

		/// <summary>
		/// Also called directly with null arguments after selection changes made in code, because
		/// sender and e are not used.
		/// </summary>
		private void OnSelectedPointsCollectionChanged(object sender, SelectionChangedEventArgs e)
		{
			SelectionChanged?.Invoke(this, EventArgs.Empty);

			OnPropertyChanged(nameof(PointsSelected));
			OnPropertyChanged(nameof(NumberOfSelectedPoints));
			DeletePointsCommand.RaiseCanExecuteChanged();
		}

		/// <summary>
		/// Stops handling the grid's selection changes during a bulk update of the collection.
		/// The selection is synchronized again by ResumeSelectionChangeEventsAfterBulkUpdate.
		/// </summary>
		internal void PauseSelectionChangeEventsForBulkUpdate(DataGrid dataGrid)
		{
			dataGrid.SelectionChanged -= OnSelectedPointsCollectionChanged;
		}

		/// <summary>
		/// Raises one notification for everything that changed while paused, then resubscribes to
		/// the grid's SelectionChanged.
		/// </summary>
		internal void ResumeSelectionChangeEventsAfterBulkUpdate(DataGrid dataGrid)
		{
			OnSelectedPointsCollectionChanged(null, null);

			dataGrid.SelectionChanged += OnSelectedPointsCollectionChanged;
		}

		private static readonly ILog Logger = LogManager.GetLogger(nameof(RegisteredPointsListViewModel));
	}
}

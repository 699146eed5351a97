/*
 * Runs the CSV export dialog: it builds the view model from the common and user template paths and
 * copies the selected template's axis and rail references into the options view. If the track has
 * no reference rail data, it disables the axis choice and fixes it at TrackCenter. On OK it saves
 * the chosen options and label texts back into the template through CsvTemplateHelper, then
 * attaches side-label maps to the height and position reference columns. After that, callers read
 * MidPointFunc, LeftRailFunc and RightRailFunc, which turn the current options into delegates that
 * pick a point from each ITrackInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Wpf.Core.Windows.TrackCoordinateExportOptions;

namespace Brimeto.Rw.Wpf.Core.Windows.ExportGenericCsv
{
    /// <summary>
    /// Interaction logic for ExportGenericCsvDialog.xaml
    /// </summary>
    public partial class ExportGenericCsvDialog
    {
        private readonly ExportGenericCsvViewModel _viewModel;

        public ExportGenericCsvDialog(string commonTemplatePath, string userTemplatePath, BSplineTrack track)
        {
            InitializeComponent();
            // The owner is always the application's main window, and
            // WindowStartupLocation="CenterOwner" centres the dialog on it.
            Owner = Application.Current.MainWindow;
            DataContext = _viewModel = new ExportGenericCsvViewModel(commonTemplatePath, userTemplatePath);
            // The lines below run after this call, so for a track without reference rail data they
            // override any axis reference it copied.
            SetExportOptions();

            // This is false for a null track as well as for a track whose local track has no
            // reference rail data.
            var isAxisReferenceEnabled = track?.LocalTrack.HasReferenceRailData() == true;
            exportOptionsView.IsAxisReferenceEnabled = isAxisReferenceEnabled;
            if (!isAxisReferenceEnabled)
            {
	            // Pins MidPointFunc to ti.TrackCenter while the axis selector is disabled.
	            exportOptionsView.AxisReference = TrackCoordinateExportAxisReference.TrackCenter;
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // The rest of this handler still runs after the result is set, so the template is
            // saved and its columns updated before the caller reads them.
            DialogResult = true;
            // Enum and bool values are stored as their ToString text, so ExportHeaders true
            // becomes "True". The six label strings are passed exactly as the template holds them.
            var map = new Dictionary<string, string>()
            {
	            { "AxisReference", exportOptionsView.AxisReference.ToString() },
	            { "RailHeightReference", exportOptionsView.RailHeightReference.ToString() },
	            { "RailPositionReference", exportOptionsView.RailPositionReference.ToString() },
				{ "ExportHeaders", SelectedTemplate.ExportHeaders.ToString() },
	            { "HeightReferenceRailLeft", SelectedTemplate.HeightReferenceRailLeft },
	            { "HeightReferenceRailRight", SelectedTemplate.HeightReferenceRailRight },
	            { "HeightReferenceRailUnknown", SelectedTemplate.HeightReferenceRailUnknown },
	            { "PositionReferenceRailLeft", SelectedTemplate.PositionReferenceRailLeft },
	            { "PositionReferenceRailRight", SelectedTemplate.PositionReferenceRailRight },
	            { "PositionReferenceRailUnknown", SelectedTemplate.PositionReferenceRailUnknown }
			};
            CsvTemplateHelper.SaveTemplateOptions(SelectedTemplate, map);

			// Only the first column of each reference type gets a translation map; a template
			// without such a column gets none.
			var height = SelectedTemplate.Columns.FirstOrDefault(c => c.ExportHeaderType == ExportHeaderType.HeightReferenceRail);
			var position = SelectedTemplate.Columns.FirstOrDefault(c => c.ExportHeaderType == ExportHeaderType.PositionReferenceRail);

			if (height != null)
			{
				// Maps side indicator -1, 1 and 0 to the left, right and unknown labels. For
				// example, if HeightReferenceRailLeft is "L", key -1 maps to "L".
				height.TriStateTranslation = new Dictionary<int, string>()
				{
					{-1, SelectedTemplate.HeightReferenceRailLeft},
					{1, SelectedTemplate.HeightReferenceRailRight},
					{0, SelectedTemplate.HeightReferenceRailUnknown}
				};
			}

			if (position != null)
			{
				position.TriStateTranslation = new Dictionary<int, string>()
				{
					{-1, SelectedTemplate.PositionReferenceRailLeft},
					{1, SelectedTemplate.PositionReferenceRailRight},
					{0, SelectedTemplate.PositionReferenceRailUnknown}
				};
			}
		}

        /// <summary>
        /// The delegate is chosen when the getter is read, so it follows the options view at that
        /// moment. Any axis reference other than the two handled throws NotSupportedException.
        /// </summary>
        public Func<ITrackInfo, Point3D> MidPointFunc
        {
            get
            {
                switch (exportOptionsView.AxisReference)
                {
                    case TrackCoordinateExportAxisReference.TrackCenter:
                        return ti => ti.TrackCenter;

                    case TrackCoordinateExportAxisReference.TrackAxis3D:
                        return ti => ti.GetTrackAxis3D();

                    default:
                        throw new NotSupportedException();
                }
            }
        }

		/// <summary>
		/// If both references are InnerEdge, or both are MidOfRailHead, one point is used as it is.
		/// For mixed settings, X and Y come from the position-reference point and Z from the
		/// height-reference point.
		/// </summary>
		public Func<ITrackInfo, Point3D> LeftRailFunc
		{
			get
			{
				(var positionToInner, var heightToInner) = GetRailSettingsCombinationSafe();

				if (positionToInner && heightToInner)
				{
					return ti => ti.LeftRailAtInnerEdge;
				}
				else if (!positionToInner && !heightToInner)
				{
					return ti => ti.LeftRailAtMidOfRailHead;
				}
				else if (!heightToInner)
				{
					// Position at the inner edge with height at mid of rail head: for example,
					// inner (1,2,3) and mid (4,5,6) give (1,2,6).
					return ti =>
					{
						var p1 = ti.LeftRailAtInnerEdge;
						var p2 = ti.LeftRailAtMidOfRailHead;
						return new Point3D(p1.X, p1.Y, p2.Z);
					};
				}
				else 
				{
					// Position at mid of rail head with height at the inner edge: the same inputs
					// give (4,5,3).
					return ti =>
					{
						var p1 = ti.LeftRailAtInnerEdge;
						var p2 = ti.LeftRailAtMidOfRailHead;
						return new Point3D(p2.X, p2.Y, p1.Z);
					};
				}
			}
		}

		/// <summary>
		/// Mirrors LeftRailFunc, using the right rail's inner-edge and mid-of-rail-head points.
		/// </summary>
		public Func<ITrackInfo, Point3D> RightRailFunc
		{
			get
			{
				(var positionToInner, var heightToInner) = GetRailSettingsCombinationSafe();

				if (positionToInner && heightToInner)
				{
					return ti => ti.RightRailAtInnerEdge;
				}
				else if (!positionToInner && !heightToInner)
				{
					return ti => ti.RightRailAtMidOfRailHead;
				}
				else if (!heightToInner)
				{
					return ti =>
					{
						var p1 = ti.RightRailAtInnerEdge;
						var p2 = ti.RightRailAtMidOfRailHead;
						return new Point3D(p1.X, p1.Y, p2.Z);
					};
				}
				else
				{
					return ti =>
					{
						var p1 = ti.RightRailAtInnerEdge;
						var p2 = ti.RightRailAtMidOfRailHead;
						return new Point3D(p2.X, p2.Y, p1.Z);
					};
				}
			}
		}

		public GenericCsvExportTemplate SelectedTemplate
        {
            get { return _viewModel.SelectedTemplate; }
        }

        public TrackCoordinateRailReference RailPositionReference
        {
            get { return exportOptionsView.RailPositionReference; }
        }

        public TrackCoordinateRailReference RailHeightReference
        {
            get { return exportOptionsView.RailHeightReference; }
        }


		/// <summary>
		/// InnerEdge becomes true and MidOfRailHead false; any other value throws
		/// NotSupportedException, so the rail delegates only ever meet these four combinations.
		/// </summary>
		private (bool positionToInner, bool heightToInner) GetRailSettingsCombinationSafe()
        {

	        bool positionToInner = exportOptionsView.RailPositionReference switch
			{
				TrackCoordinateRailReference.MidOfRailHead => false,
				TrackCoordinateRailReference.InnerEdge => true,
				_ => throw new NotSupportedException()
	        };

	        var heightToInner = exportOptionsView.RailHeightReference switch
	        {
		        TrackCoordinateRailReference.MidOfRailHead => false,
		        TrackCoordinateRailReference.InnerEdge => true,
		        _ => throw new NotSupportedException()
	        };
			return (positionToInner, heightToInner);
        }

        /// <summary>
        /// With no selected template the view is left as it is. The axis reference is copied only
        /// while its selector is enabled, so a forced TrackCenter survives a change of template.
        /// </summary>
        private void SetExportOptions()
        {
            if (SelectedTemplate == null)
                return;
            if(exportOptionsView.IsAxisReferenceEnabled)
                exportOptionsView.AxisReference = SelectedTemplate.AxisReference;
            exportOptionsView.RailHeightReference = SelectedTemplate.RailHeightReference;
            exportOptionsView.RailPositionReference = SelectedTemplate.RailPositionReference;
        }

        /// <summary>
        /// Reapplies the newly selected template's saved references each time the combo box
        /// selection changes.
        /// </summary>
        private void Selector_OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            SetExportOptions();
        }
    }
}

/*
 * Lets the user pick a display colour for one 2D profile or 3D analysis element. Which element is
 * chosen by the command parameter, which is a Profile2DColor or an Analysis3DColor value. The
 * stored colour is read from the ColorSettings singleton as a System.Drawing colour, converted to
 * a WPF colour, and used to start a colour picker dialog. On OK, the chosen colour is written back
 * in both forms: the System.Drawing one to ColorSettings and the WPF one to the matching
 * view-model property. Cancelling the dialog changes nothing.
 */
using System.Windows.Media;
using Brimeto.Rw.GedoScan2.App.Windows;
using Brimeto.Rw.GedoScan2.Ui.Core.Settings;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Windows.ColorPicker;

namespace Brimeto.Rw.GedoScan2.App.Commands
{
    public class SelectColorCommand : CommandBase
    {
        /// <summary>
        /// The view model receives the WPF colour, so the view updates alongside the stored
        /// setting.
        /// </summary>
        private readonly ViewSettingsViewModel _viewModel;

        public SelectColorCommand(ViewSettingsViewModel viewModel)
        {
            _viewModel = viewModel;
        }

        #region Overrides of CommandBase

        /// <summary>
        /// The two None defaults record which enum the parameter held, and later decide which
        /// setter runs. A parameter of neither type leaves both None. The picker still opens on
        /// Transparent, but the chosen colour is stored nowhere.
        /// </summary>
        protected override void DoExecute(object parameter)
        {
            var currentSelection = Colors.Transparent;
            var profile2DColor = Profile2DColor.None;
            var analysis3DColor = Analysis3DColor.None;

            // The is check together with the cast unboxes the enum value. Only one of the two
            // checks can match, because the parameter has a single runtime type.
            if (parameter is Profile2DColor)
            {
                var color = (Profile2DColor)parameter;
                profile2DColor = color;
                currentSelection = GetProfile2DColors(color);
            }

            if (parameter is Analysis3DColor)
            {
                var color = (Analysis3DColor)parameter;
                analysis3DColor = color;
                currentSelection = GetAnalysis3DColors(color);
            }
            
            var colorPickerDialog = new ColorPickerDialog(currentSelection);
            // ShowDialog returns a nullable bool. GetValueOrDefault turns null into false, so only
            // an explicit OK continues.
            if (!colorPickerDialog.ShowDialog().GetValueOrDefault())
            {
                return;
            }

            var selectedColor = colorPickerDialog.Color;
            // Passing None, for example Profile2DColor.None, skips the write, because the getter
            // and setter switches have no case for None.
            if (profile2DColor != Profile2DColor.None)
            {
                SetProfile2DColors(profile2DColor, selectedColor);
            }
            if (analysis3DColor != Analysis3DColor.None)
            {
                SetAnalysis3DColors(analysis3DColor, selectedColor);
            }
        }

        /// <summary>
        /// Copies each channel of the stored System.Drawing colour into a WPF Color. For example, a
        /// setting of A=255, R=0, G=128, B=0 gives the WPF colour #FF008000. Values with no case,
        /// including None, return Transparent.
        /// </summary>
        private Color GetProfile2DColors(Profile2DColor profile2DColor)
        {
            var currentSelection = Colors.Transparent;
            switch (profile2DColor)
            {
                case Profile2DColor.PolyLine:
                    {
                        var color = ColorSettings.Instance.Profile2DPolyLineColor;
                        currentSelection = Color.FromArgb(color.A, color.R, color.G, color.B);
                        break;
                    }

                case Profile2DColor.Clearance:
                    {
                        var color = ColorSettings.Instance.Profile2DClearanceColor;
                        currentSelection = Color.FromArgb(color.A, color.R, color.G, color.B);
                        break;
                    }

                case Profile2DColor.DimensioningText:
                    {
                        var color = ColorSettings.Instance.Profile2DDimensioningTextColor;
                        currentSelection = Color.FromArgb(color.A, color.R, color.G, color.B);
                        break;
                    }

                case Profile2DColor.Dimensioning:
                    {
                        var color = ColorSettings.Instance.Profile2DDimensioningColor;
                        currentSelection = Color.FromArgb(color.A, color.R, color.G, color.B);
                        break;
                    }
                case Profile2DColor.BackgroundColor:
                    {
                        var color = ColorSettings.Instance.Profile2DBackgroundColor;
                        currentSelection = Color.FromArgb(color.A, color.R, color.G, color.B);
                        break;
                    }
                case Profile2DColor.ActivatedPoints:
                    {
                        var color = ColorSettings.Instance.Profile2DActivatedPointsColor;
                        currentSelection = Color.FromArgb(color.A, color.R, color.G, color.B);
                        break;
                    }
                case Profile2DColor.DeactivatedPoints:
                    {
                        var color = ColorSettings.Instance.Profile2DDeactivatedPointsColor;
                        currentSelection = Color.FromArgb(color.A, color.R, color.G, color.B);
                        break;
                    }
            }

            return currentSelection;
        }

        /// <summary>
        /// Works the same way as the 2D getter, over the 3D analysis colours. Values with no case,
        /// including None, return Transparent, which is fully transparent black.
        /// </summary>
        private Color GetAnalysis3DColors(Analysis3DColor analysis3DColor)
        {
            var currentSelection = Colors.Transparent;
            switch (analysis3DColor)
            {
                case Analysis3DColor.Background:
                    {
                        var color = ColorSettings.Instance.Analysis3DBackgroundColor;
                        currentSelection = Color.FromArgb(color.A, color.R, color.G, color.B);
                        break;
                    }

                case Analysis3DColor.PrimaryTrack:
                    {
                        var color = ColorSettings.Instance.Analysis3DPrimaryTrackColor;
                        currentSelection = Color.FromArgb(color.A, color.R, color.G, color.B);
                        break;
                    }

                case Analysis3DColor.SecondaryTrack:
                    {
                        var color = ColorSettings.Instance.Analysis3DSecondaryTrackColor;
                        currentSelection = Color.FromArgb(color.A, color.R, color.G, color.B);
                        break;
                    }

                case Analysis3DColor.Clearance:
                    {
                        var color = ColorSettings.Instance.Analysis3DClearanceColor;
                        currentSelection = Color.FromArgb(color.A, color.R, color.G, color.B);
                        break;
                    }

                case Analysis3DColor.DynamicClearance:
                    {
                        var color = ColorSettings.Instance.Analysis3DDynamicClearanceColor;
                        currentSelection = Color.FromArgb(color.A, color.R, color.G, color.B);
                        break;
                    }
                case Analysis3DColor.OverheadLine:
                    {
                        var color = ColorSettings.Instance.Analysis3DOverheadLineColor;
                        currentSelection = Color.FromArgb(color.A, color.R, color.G, color.B);
                        break;
                    }
                case Analysis3DColor.Contour:
                    {
                        var color = ColorSettings.Instance.Analysis3DContourColor;
                        currentSelection = Color.FromArgb(color.A, color.R, color.G, color.B);
                        break;
                    }
                case Analysis3DColor.TrainCollision:
                    {
                        var color = ColorSettings.Instance.Analysis3DTrainCollisionColor;
                        currentSelection = Color.FromArgb(color.A, color.R, color.G, color.B);
                        break;
                    }
            }

            return currentSelection;
        }

        /// <summary>
        /// Each case writes the same colour to two places: the settings store and the bound
        /// view-model property. Adding a new Profile2DColor value needs a case here and in the
        /// getter, or the picker will start on Transparent and the choice will be dropped.
        /// </summary>
        private void SetProfile2DColors(Profile2DColor profile2DColor, Color selectedColor)
        {
            // Copies the channels back into System.Drawing form because ColorSettings stores that
            // type, while the dialog and the view model use WPF colours.
            var currentSelection = System.Drawing.Color.FromArgb(selectedColor.A, selectedColor.R, selectedColor.G, selectedColor.B);
            switch (profile2DColor)
            {
                case Profile2DColor.PolyLine:
                    ColorSettings.Instance.Profile2DPolyLineColor = currentSelection;
                    _viewModel.Profile2DPolyLineColor = selectedColor;
                    break;

                case Profile2DColor.Clearance:
                    ColorSettings.Instance.Profile2DClearanceColor = currentSelection;
                    _viewModel.Profile2DClearanceColor = selectedColor;
                    break;

                case Profile2DColor.DimensioningText:
                    ColorSettings.Instance.Profile2DDimensioningTextColor = currentSelection;
                    _viewModel.Profile2DDimensioningTextColor = selectedColor;
                    break;

                case Profile2DColor.Dimensioning:
                    ColorSettings.Instance.Profile2DDimensioningColor = currentSelection;
                    _viewModel.Profile2DDimensioningColor = selectedColor;
                    break;

                // The BackgroundColor setting feeds the view-model property
                // Profile2DOxyPlotBackgroundColor, whose name differs from the setting's.
                case Profile2DColor.BackgroundColor:
                    ColorSettings.Instance.Profile2DBackgroundColor = currentSelection;
                    _viewModel.Profile2DOxyPlotBackgroundColor = selectedColor;
                    break;

                case Profile2DColor.ActivatedPoints:
                    ColorSettings.Instance.Profile2DActivatedPointsColor = currentSelection;
                    _viewModel.Profile2DActivatedPointsColor = selectedColor;
                    break;

                case Profile2DColor.DeactivatedPoints:
                    ColorSettings.Instance.Profile2DDeactivatedPointsColor = currentSelection;
                    _viewModel.Profile2DDeactivatedPointsColor = selectedColor;
                    break;
            }
        }

        /// <summary>
        /// Works like the 2D setter: each case stores the System.Drawing colour in ColorSettings
        /// and the WPF colour in the view model. Values without a case change nothing.
        /// </summary>
        private void SetAnalysis3DColors(Analysis3DColor analysis3DColor, Color selectedColor)
        {
            // The conversion copies the alpha channel too, so a partly transparent choice in the
            // picker is stored as partly transparent.
            var currentSelection = System.Drawing.Color.FromArgb(selectedColor.A, selectedColor.R, selectedColor.G, selectedColor.B);
            switch (analysis3DColor)
            {
                case Analysis3DColor.Background:
                    ColorSettings.Instance.Analysis3DBackgroundColor = currentSelection;
                    _viewModel.Analysis3DBackgroundColor = selectedColor;
                    break;

                case Analysis3DColor.PrimaryTrack:
                    ColorSettings.Instance.Analysis3DPrimaryTrackColor = currentSelection;
                    _viewModel.Analysis3DPrimaryTrackColor = selectedColor;
                    break;

                case Analysis3DColor.SecondaryTrack:
                    ColorSettings.Instance.Analysis3DSecondaryTrackColor = currentSelection;
                    _viewModel.Analysis3DSecondaryTrackColor = selectedColor;
                    break;

                case Analysis3DColor.Clearance:
                    ColorSettings.Instance.Analysis3DClearanceColor = currentSelection;
                    _viewModel.Analysis3DClearanceColor = selectedColor;
                    break;

                case Analysis3DColor.DynamicClearance:
                    ColorSettings.Instance.Analysis3DDynamicClearanceColor = currentSelection;
                    _viewModel.Analysis3DDynamicClearanceColor = selectedColor;
                    break;

                case Analysis3DColor.OverheadLine:
                    ColorSettings.Instance.Analysis3DOverheadLineColor = currentSelection;
                    _viewModel.Analysis3DOverheadLineColor = selectedColor;
                    break;

                case Analysis3DColor.Contour:
                    ColorSettings.Instance.Analysis3DContourColor = currentSelection;
                    _viewModel.Analysis3DContourColor = selectedColor;
                    break;
                case Analysis3DColor.TrainCollision:
                    ColorSettings.Instance.Analysis3DTrainCollisionColor = currentSelection;
                    _viewModel.Analysis3DTrainCollisionColor = selectedColor;
                    break;
            }
        }

        #endregion
    }
}

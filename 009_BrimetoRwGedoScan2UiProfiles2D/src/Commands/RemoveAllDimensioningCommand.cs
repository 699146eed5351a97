/*
 * Removes every dimensioning from the profile plot through the view model. It is available only
 * with the profiles license, no active toolbar mode and no polyline being edited; the listeners
 * re-evaluate that condition whenever the mode or the edit state changes.
 */
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.Profiles2D.Commands
{
    public class RemoveAllDimensioningCommand : CommandBase
    {
        #region Private Fields
        private readonly Profile2DTool _viewModel;
        #endregion

        #region Constructor

        public RemoveAllDimensioningCommand(Profile2DTool profile2DTool)
        {
            _viewModel = profile2DTool;

            ListenOn(_viewModel, p => p.ClickedToolbarButton);
            ListenOn(_viewModel, p => p.IsInEditMode);
        }
        #endregion

        #region Public Functions

        public override bool CanExecute(object parameter)
        {
            if (!AppArmor.Check((uint)AppModulGedoScan.Profiles))
            {
                return false;
            }

            return _viewModel.ClickedToolbarButton == ClickedToolbarButton.None && !_viewModel.IsInEditMode;
        }

        protected override void DoExecute(object parameter)
        {
            // The command adds no undo entry; all the work is done by RemoveAllDimensioning.
            _viewModel.RemoveAllDimensioning();
        }
        #endregion
    }
}

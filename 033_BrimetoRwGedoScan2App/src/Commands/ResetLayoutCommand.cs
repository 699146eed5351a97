/*
 * Sets the application setting that resets the window layout at the next program start, saves it,
 * and tells the user the change takes effect then.
 */
using System.Windows;
using Brimeto.Rw.GedoScan2.App.Commands;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;

namespace Brimeto.Rw.GedoScan2.App.Commands
{
    public class ResetLayoutCommand : CommandBase
    {
        /// <summary>
        /// Once the flag is set, the command stays disabled until the setting is cleared again.
        /// </summary>
        public override bool CanExecute(object parameter) => !AppSettings.Default.ResetLayoutOnNextProgramStart;

        #region Overrides of CommandBase

        protected override void DoExecute(object parameter)
        {
            AppSettings.Default.ResetLayoutOnNextProgramStart = true;
            // Raising the event makes bound controls ask CanExecute again, so they turn disabled
            // at once instead of on the next requery.
            RaiseCanExecuteChanged();
            AppSettings.Default.Save();

            var title = Localizer.Get("ResetLayoutDialog/Title");
            Dialogs.Show(Localizer.Get("ResetLayoutDialog/Message"), title, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        #endregion
    }
}

/*
 * Applies a dynamic clearance profile picked in the DXF settings dialog; the type of the command
 * parameter decides which ClearanceType and file name are written to the view model.
 */
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic.NorraviaWagon3D;
using Brimeto.Rw.GedoScan2.Ui.Core.Controls.ClearanceProfileSelection.Dynamic;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.DB.Enums;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Enums;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.Export2D;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Export2D.Dxf
{
    public class DynamicClearanceProfileSelectedCommand : CommandBase
    {
        private readonly DxfSettingsViewModel _dxfSettingsViewModel;

        public DynamicClearanceProfileSelectedCommand(DxfSettingsViewModel dxfSettingsViewModel)
        {
            _dxfSettingsViewModel = dxfSettingsViewModel;
        }

        public override bool CanExecute(object parameter)
        {
            return AppArmor.Check(202u);
        }

        protected override void DoExecute(object parameter)
        {
            string fileName = null;
            // Any other parameter, including null, leaves ClearanceType unchanged and sets
            // SelectedDynamicProfile to null.
            if (parameter is NorraviaDynamicClearanceParameters norraviaParameters)
            {
                fileName = norraviaParameters.Filename;
                _dxfSettingsViewModel.ClearanceType = ClearanceType.Norravia;
            }
            else if(parameter is CustomFunctionMetadata customParameters)
            {
                fileName = customParameters.FileName;
                // The method name is the file extension without its first character, with its
                // first letter capitalised for Enum.Parse: ".cis" gives "cis", then "Cis", then
                // ClearanceType.Cis; the match ignores case, so ".CIS" gives ClearanceType.Cis too.
                // Enum.Parse throws when no member matches, and a one-character extension makes
                // methodName[0] throw.
                string methodName = customParameters.FileExtension[1..];
                ClearanceType clearanceType = (ClearanceType)System.Enum.Parse(typeof(ClearanceType), methodName[0].ToString().ToUpper() + methodName[1..], true);
                // The switch keeps the five listed members as they are and maps any other parsed
                // member to None.
                _dxfSettingsViewModel.ClearanceType = clearanceType switch
                {
                    ClearanceType.None => ClearanceType.None,
                    ClearanceType.Norravia => ClearanceType.Norravia,
                    ClearanceType.Cis => ClearanceType.Cis,
                    ClearanceType.Sbb => ClearanceType.Sbb,
                    ClearanceType.Nouvlr => ClearanceType.Nouvlr,
                    _ => ClearanceType.None
                };
            }

            _dxfSettingsViewModel.SelectedDynamicProfile = fileName;
        }
    }
}

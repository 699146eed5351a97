/*
 * Backs the settings dialog for one obstruction-code export setting. It offers a fixed list of
 * code strings and makes sure the setting it is given always has a code. Its save command carries
 * that setting together with the export context and template ID fixed at construction.
 */
using Brimeto.Rw.GedoScan2.DB.Models;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Export2D.ElroNor;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.Export2D
{
    public class ElroNorSettingsViewModel : ValidatableViewModelBase<ElroNorSettingsViewModel>
    {
        public ElroNorSetting ElroNorSetting { get; }
        public List<string> Codes { get; } = new List<string>();
        private ICommand _saveElroNorSettingsCommand;

        /// <summary>
        /// Each entry starts with a three-digit number. The order matters because the first entry
        /// is the default code.
        /// </summary>
        private static readonly string[] CodeValues =
        {
            "001 sammenlægning af flere genstande",
            "002 bro eller tunnel",
            "003 signal eller mærke",
            "004 perron",
            "005 perrontag",
            "006 mast, støttemur, rækværk eller lign",
            "007 køreledning",
            "008 sporafstand",
            "009 andet 9"
        };

        private readonly Ui.Core.DataTree.Profiles2D.IExport2DSetting _export2DSetting;
        private readonly long _exportEntryID;
        private readonly int _templateID;

        public ElroNorSettingsViewModel(ElroNorSetting elroNorSetting, int templateID = 0)
        {
            ElroNorSetting = elroNorSetting;
            _templateID = templateID;
            Codes.AddRange(CodeValues);
            // Changes the passed-in setting itself: a null or empty Code becomes the first list
            // entry, so the dialog never opens without a code chosen.
            if (string.IsNullOrEmpty(ElroNorSetting.Code))
            {
                ElroNorSetting.Code = Codes.First();
            }
        }

        /// <summary>
        /// Chains to the first constructor without a template ID, so this path always saves with
        /// template 0.
        /// </summary>
        public ElroNorSettingsViewModel(Ui.Core.DataTree.Profiles2D.IExport2DSetting export2DSetting, ElroNorSetting elroNorSetting, long exportEntryID) : this(elroNorSetting)
        {
            _exportEntryID = exportEntryID;
            _export2DSetting = export2DSetting;
        }

        /// <summary>
        /// Built on first read and then reused, capturing the context, entry ID and template ID set
        /// by the constructors.
        /// </summary>
        public ICommand SaveElroNorSettingsCommand =>
            _saveElroNorSettingsCommand ?? (_saveElroNorSettingsCommand = new SaveElroNorSettingsCommand(this, _export2DSetting, _exportEntryID, _templateID));

        protected override FluentValidation.IValidator<ElroNorSettingsViewModel> Validator()
        {
            return new FluentValidation.InlineValidator<ElroNorSettingsViewModel>();
        }
    }
}

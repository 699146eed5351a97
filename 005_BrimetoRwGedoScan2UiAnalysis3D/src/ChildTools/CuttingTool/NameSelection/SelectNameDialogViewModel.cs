/*
 * Holds the name being typed for a new cut and the clouds it must not collide with. The
 * constructor snapshots the analysis's clouds and validates once, and NameOkay combines a
 * non-empty check with the validator's errors.
 */
using FluentValidation;
using System.Linq;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.CuttingTool.NameSelection;

public class SelectNameDialogViewModel : ValidatableViewModelBase<SelectNameDialogViewModel>
{
    /// <summary>
    /// The point clouds which are linked to the cutting tool which is being named.
    /// </summary>
    public IAnalysis3DCloud[] LinkedClouds { get; }

    private string _name;

    public string Name
    {
        get { return _name; }
        set
        {
            if (_name != value)
            {
                _name = value;
                OnPropertyChanged();
                // NameOkay is computed, so its change has to be raised whenever Name changes.
                OnPropertyChanged(nameof(NameOkay));
            }
        }
    }

    /// <summary>
    /// True if the name is not empty and doesn't have any validation errors.
    /// </summary>
    public bool NameOkay => !string.IsNullOrEmpty(Name) && !HasErrors;

    public SelectNameDialogViewModel(IAnalysis3D analysis)
    {
        // ToArray takes a snapshot, so clouds added later are not checked.
        LinkedClouds = analysis.Clouds.ToArray();
        ValidateAll();
    }

    protected override IValidator<SelectNameDialogViewModel> Validator() => new SelectNameDialogValidator();
}

/*
 * Holds one classifier output class as a selectable row: whether its cloud is wanted, the name
 * that cloud gets, and fixed lookups of display color and cloud source from the class. Names are
 * validated only while the row is checked. A name must be non-empty and must not equal any name
 * returned by the injected lookup, which supplies existing cloud names and the names of other
 * checked rows. ValidateName runs that check on demand and reports whether errors remain.
 */
using FluentValidation;
using Brimeto.Rw.eCognition;
using Brimeto.Rw.GedoScan2.IO.Project.Analysis;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.Classification;

public sealed class ClassificationClassViewModel : ValidatableViewModelBase<ClassificationClassViewModel>
{
    /// <summary>
    /// Given this row's current name, returns the names it must not collide with; the caller's own
    /// entry is removed once from the result so the row does not clash with itself.
    /// </summary>
    private readonly Func<string, IEnumerable<string>> _getActiveCloudNames;

    private bool _isChecked;
    private string _name;

    public ClassificationClassViewModel(ECognitionClass clazz, bool isChecked, string initialName,
        Func<string, IEnumerable<string>> getActiveCloudNames)
    {
        Class = clazz;
        _isChecked = isChecked;
        _name = initialName;
        _getActiveCloudNames = getActiveCloudNames ?? throw new ArgumentNullException(nameof(getActiveCloudNames));
    }

    public ECognitionClass Class { get; }

    public bool IsChecked
    {
        get => _isChecked;
        set
        {
            // Raising Name as well lets bindings on the name field re-read it when the row is
            // toggled, since the validation rule only applies to checked rows.
            _isChecked = value;
            OnPropertyChanged(nameof(IsChecked));
            OnPropertyChanged(nameof(Name));
        }
    }

    public string Name
    {
        get => _name;
        set
        {
            _name = value;
            OnPropertyChanged(nameof(Name));
        }
    }

    /// <summary>
    /// Classes without a mapping fall back to magenta.
    /// </summary>
    public System.Windows.Media.Color DefaultColor => Class switch
    {
        ECognitionClass.SleeperPlain => System.Windows.Media.Colors.DeepSkyBlue,
        ECognitionClass.SleeperSteel => System.Windows.Media.Colors.SandyBrown,
        ECognitionClass.BallastCo => System.Windows.Media.Colors.Red,
        ECognitionClass.BallastFouling => System.Windows.Media.Colors.OrangeRed,
        ECognitionClass.TrackbedOther => System.Windows.Media.Colors.Aqua,
        ECognitionClass.Building => System.Windows.Media.Colors.BlueViolet,
        ECognitionClass.WireConductor => System.Windows.Media.Colors.Yellow,
        ECognitionClass.Vegetation => System.Windows.Media.Colors.DarkGreen,
        _ => System.Windows.Media.Colors.Magenta,
    };

    /// <summary>
    /// Classes without a mapping give Unknown.
    /// </summary>
    public Analysis3DCloudSource AnalysisCloudSource => Class switch
    {
        ECognitionClass.SleeperPlain => Analysis3DCloudSource.ClassifiedSleeperConcrete,
        ECognitionClass.SleeperSteel => Analysis3DCloudSource.ClassifiedSleeperSteel,
        ECognitionClass.BallastCo => Analysis3DCloudSource.ClassifiedBallastCo,
        ECognitionClass.BallastFouling => Analysis3DCloudSource.ClassifiedBallastFouling,
        ECognitionClass.TrackbedOther => Analysis3DCloudSource.ClassifiedTrackbedOthers,
        ECognitionClass.Building => Analysis3DCloudSource.ClassifiedBuilding,
        ECognitionClass.WireConductor => Analysis3DCloudSource.ClassifiedWireConductor,
        ECognitionClass.Vegetation => Analysis3DCloudSource.ClassifiedVegetation,
        _ => Analysis3DCloudSource.Unknown,
    };

    /// <summary>
    /// Returns true when errors exist, not when the name is valid; raising Name again on errors
    /// makes the view re-read the property and show its error.
    /// </summary>
    internal bool ValidateName()
    {
        ValidateProperty(nameof(Name));
        if (HasErrors)
        {
            OnPropertyChanged(nameof(Name));
        }

        return HasErrors;
    }

    protected override IValidator<ClassificationClassViewModel> Validator()
    {
        var v = new InlineValidator<ClassificationClassViewModel>();
        // The comparison is ordinal and case-sensitive: with the lookup returning Rail and
        // Ballast, the name ballast passes while Ballast fails. An unchecked row passes whatever
        // its name.
        v
        .When(vm => vm.IsChecked,
            () => v
            .RuleFor(vm => vm.Name)
            .NotEmpty()
            .Must((vm, name) => vm._getActiveCloudNames(name).All(a => !string.Equals(name, a))));
        return v;
    }
}

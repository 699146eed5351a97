/*
 * Shared base for the chainage line tool's modes. It holds the linked track, the last clicked
 * measurement and an unsaved-changes flag, and draws the measurement. Subclasses give the mode
 * kind and build the track with updated chainage, which the save command reaches through this
 * instance.
 */
using System.Windows.Input;

using FluentValidation;

using Microsoft.Extensions.Logging;

using SharpGL;

using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ChainageLineTool.Shared;

internal abstract class ChainageLineToolModeBase<T> : ValidatableViewModelBase<T>, IChainageLineToolMode
    where T : ViewModelBase
{
    protected readonly ILogger Logger;

    private ILinkedTrack _linkedTrack;
    private MeasurementViewModel _measurement;
    private bool _hasUnsavedChanges;
    private SaveTrackWithUpdatedChainageCommand _saveTrackWithUpdatedChainageCommand;

    public abstract ChainageLineToolMode Mode { get; }

    public abstract BSplineTrack CreateNewTrackWithUpdatedChainage();

    protected ChainageLineToolModeBase(ILogger logger)
    {
        Logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public ILinkedTrack LinkedTrack
    {
        get => _linkedTrack;
        // The measurement and unsaved flag are cleared first, dropping picks from the previous
        // track. Track and the stations read _linkedTrack, so their notifications follow the
        // assignment. OnTrackChanged runs last and gets null when there is no track.
        set
        {
            Measurement = null;
            HasUnsavedChanges = false;
            _linkedTrack = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(Track));
            OnPropertyChanged(nameof(StartStation));
            OnPropertyChanged(nameof(EndStation));
            OnTrackChanged(value?.Track);
        }
    }

    protected virtual void OnTrackChanged(BSplineTrack track)
    {
    }

    public BSplineTrack Track => _linkedTrack?.Track;

    /// <summary>
    /// With no track, both stations are the default Station value.
    /// </summary>
    public Station StartStation => Track?.BeginStation ?? default(Station);

    public Station EndStation => Track?.EndStation ?? default(Station);

    public virtual void OnScanPointClick(MeasurementViewModel measurement)
    {
        Measurement = measurement;
    }

    public MeasurementViewModel Measurement
    {
        get => _measurement;
        protected set
        {
            _measurement = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(HasValidMeasurement));
        }
    }

    public bool HasValidMeasurement => Measurement != null;

    public bool HasUnsavedChanges
    {
        get => _hasUnsavedChanges;
        protected set
        {
            // Assigning the current value raises no notification.
            if (value == _hasUnsavedChanges)
            {
                return;
            }

            _hasUnsavedChanges = value;
            OnPropertyChanged();
        }
    }

    public virtual void Draw(OpenGL gl, Point3D cameraOffset)
    {
        Measurement?.Draw(gl, cameraOffset);
    }

    /// <summary>
    /// Created on first access and reused after that.
    /// </summary>
    public ICommand SaveTrackWithUpdatedChainageCommand => _saveTrackWithUpdatedChainageCommand ??= new(this);

    /// <summary>
    /// An InlineValidator with no rules reports no failures.
    /// </summary>
    protected override IValidator<T> Validator() => new InlineValidator<T>();
}

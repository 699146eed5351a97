/*
 * Wraps a linked track's B-spline as an OpenGL object and draws it with the primary or secondary
 * track colour from ColorSettings. The display and primary flags are copied from the linked track
 * on every draw. Culture, unit system and station format changes rebuild the OpenGL object from
 * scratch. Colour setting changes only update the two colours on the existing object.
 */
using System;
using System.Globalization;
using SharpGL;
using SharpGL.SceneGraph;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.Core.Settings;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Brimeto.Rw.Wpf.SdeViewer.Objects;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ViewModels
{
    /// <summary>
    /// Represents a linked track.
    /// </summary>
    public class LinkedTrackViewModel : ViewModelBase, IOpenGlObject, ICultureAware, ISettingsAware, IUnitSystemAware, IGlobalStationFormatAware
    {
        /// <summary>
        /// Replaced as a whole by the culture, unit and station format handlers, so Draw always
        /// uses the newest instance.
        /// </summary>
        private BSplineTrackOpenGlObject _openGlObject;

        /// <summary>
        /// Initializes a new instance of the <see cref="LinkedTrackViewModel"/> class.
        /// </summary>
        /// <param name="linkedTrack">An <see cref="ILinkedTrack"/>.</param>
        /// <exception cref="ArgumentNullException">This exception will be thrown, if <paramref name="linkedTrack"/> or <paramref name="linkedTrack.Track"/> are <see langword="null"/>.</exception>
        public LinkedTrackViewModel(ILinkedTrack linkedTrack)
        {
            // One check covers both a null linkedTrack and a null Track, and either case names
            // linkedTrack in the exception.
            if (linkedTrack?.Track == null)
            {
                throw new ArgumentNullException(nameof(linkedTrack));
            }

            LinkedTrack = linkedTrack;

            _openGlObject = CreateOpenGlRepresentation(linkedTrack);
            
            WeakLocalizationReferences.Register((IUnitSystemAware)this);
            ((ISettingsAware)this).OnSettingsChanged<ColorSettings>(BaseSettings<ColorSettings>.Instance);
            BaseSettings<ColorSettings>.Register(this);
        }

        /// <summary>
        /// Gets the <see cref="ILinkedTrack"/>.
        /// </summary>
        // ReSharper disable once MemberCanBePrivate.Global
        public ILinkedTrack LinkedTrack { get; }
        
        /// <inheritdoc />
        public void Draw(OpenGL gl, Point3D cameraOffset)
        {
            if (gl == null)
            {
                return;
            }

            // Copying the flags on every frame lets a change to IsDisplayed or IsPrimaryTrack show
            // up without rebuilding the object.
            _openGlObject.IsDisplayed = LinkedTrack.IsDisplayed;
            _openGlObject.IsPrimaryTrack = LinkedTrack.IsPrimaryTrack;
            _openGlObject.Draw(gl, cameraOffset);
        }
        
        /// <summary>
        /// Colours are read from the settings singleton at creation, so a rebuild also picks up any
        /// colour changed since the last one.
        /// </summary>
        private static BSplineTrackOpenGlObject CreateOpenGlRepresentation(ILinkedTrack linkedTrack)
        {
            return new BSplineTrackOpenGlObject(
                linkedTrack.Track, 
                BaseSettings<ColorSettings>.Instance.Analysis3DPrimaryTrackColor, 
                BaseSettings<ColorSettings>.Instance.Analysis3DSecondaryTrackColor, 
                linkedTrack.IsDisplayed, 
                linkedTrack.IsPrimaryTrack);
        }

        void ICultureAware.OnCultureChanged(CultureInfo newCulture)
        {
            _openGlObject = CreateOpenGlRepresentation(LinkedTrack);
        }

        void IUnitSystemAware.OnUnitSystemChanged(DistanceUnitSystem newSystem)
        {
            _openGlObject = CreateOpenGlRepresentation(LinkedTrack);
        }

        void IGlobalStationFormatAware.OnGlobalStationFormatChanged(GlobalStationFormat newFormat)
        {
            _openGlObject = CreateOpenGlRepresentation(LinkedTrack);
        }

        /// <summary>
        /// The type argument and the settings parameter are ignored, and the colours are always
        /// re-read from the ColorSettings singleton.
        /// </summary>
        void ISettingsAware.OnSettingsChanged<T>(BaseSettings<T> settings)
        {
            _openGlObject.PrimaryTrackColor = BaseSettings<ColorSettings>.Instance.Analysis3DPrimaryTrackColor;
            _openGlObject.SecondaryTrackColor = BaseSettings<ColorSettings>.Instance.Analysis3DSecondaryTrackColor;
        }
    }
}

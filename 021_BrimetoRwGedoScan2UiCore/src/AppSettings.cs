/*
 * Holds the application's user settings in a single process-wide AppSettings object. Load builds
 * it once from a file name, and Default hands it out afterwards, throwing until Load has run. Each
 * setting is a readonly SettingsEntry field with a key and a default value, wrapped by a typed
 * property that converts on read and write: enums are stored as int, and a byte array is stored as
 * a semicolon-joined string. EnumerateEntries lists every entry for the base Settings class.
 * Setters that affect display call NotifySettingsHaveChanged, which passes Default to every
 * registered IAppSettingsAware listener right after the new value is stored.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using Brimeto.Rw.GedoScan2.Core;
using Brimeto.Rw.GedoScan2.Core.PlatformDetection;
using Brimeto.Rw.Wpf.Core.UserSettings;
using Brimeto.Rw.Wpf.Core.Utils;

namespace Brimeto.Rw.GedoScan2.Ui.Core
{
    /// <summary>
    /// Subclass of Settings with a private constructor, so the only instance comes from Load. The
    /// properties are instance members, but listeners are static and are always handed Default
    /// rather than the object whose setter ran. With a single instance, these are the same object.
    /// </summary>
    public class AppSettings : Wpf.Core.UserSettings.Settings
    {
        #region singleton

        /// <summary>
        /// Backing field for Default. It is null until Load succeeds, and nothing in this class
        /// ever resets it.
        /// </summary>
        private static AppSettings _instance;

        public static AppSettings Default
        {
            get
            {
                // Reading settings before Load throws instead of falling back to defaults, so
                // startup must call Load before any component touches AppSettings.Default.
                if (_instance == null) throw new InvalidOperationException("Settings not loaded");
                return _instance;
            }
            private set
            {
                // A second assignment throws, so Load can succeed only once per process, and this
                // class offers no way to reload from another file.
                if (_instance != null) throw new InvalidOperationException("singleton");
                _instance = value;
            }
        }

        /// <summary>
        /// The new object is built before the Default setter runs its check. A repeated call
        /// therefore still runs the base constructor with the given file name and only then throws
        /// InvalidOperationException.
        /// </summary>
        public static void Load(string filename)
        {
            Default = new AppSettings(filename);
        }

        /// <summary>
        /// Private, so that no code outside Load can create a second settings object. The file name
        /// goes straight to the base Settings constructor.
        /// </summary>
        private AppSettings(string filename) : base(filename)
        {
        }

        #endregion

        #region IAppSettingsAware

        /// <summary>
        /// Shared listener store. It is static so listeners can register independently of the
        /// instance. Listeners are read back only through ActiveReferences.
        /// </summary>
        private static readonly WeakReferenceManager ReferenceManager = new WeakReferenceManager(10000);

        /// <summary>
        /// Adds a listener to the shared store. The class offers no matching unregister method.
        /// </summary>
        public static void Register(IAppSettingsAware aware)
        {
            ReferenceManager.Register(aware);
        }

        /// <summary>
        /// Runs synchronously inside the setters, after the new value is stored, so a listener
        /// reading Default sees the updated value. Every call notifies all listeners, even when the
        /// value did not change or was clamped back to the old value.
        /// </summary>
        private static void NotifySettingsHaveChanged()
        {
            foreach (var aware in SettingsAwares)
            {
                // Listener exceptions are not caught here. One throwing listener stops the loop
                // and propagates into the setter that triggered it, and that value has already
                // been stored.
                aware.OnSettingsChanged(Default);
            }
        }

        /// <summary>
        /// OfType keeps only IAppSettingsAware items and drops null entries returned by
        /// ActiveReferences.
        /// </summary>
        public static IEnumerable<IAppSettingsAware> SettingsAwares
            => ReferenceManager.ActiveReferences.OfType<IAppSettingsAware>();

        #endregion

        /// <summary>
        /// Hands every SettingsEntry field to the base class. A new setting needs both its field
        /// and a yield line here, because a field left out is never returned by this enumeration.
        /// The order follows topic groups, not the order in which fields are declared.
        /// </summary>
        protected override IEnumerable<SettingsEntry> EnumerateEntries()
        {
            yield return _mainWindowState;
            yield return _mainWindowWidth;
            yield return _mainWindowHeight;
            yield return _resetLayoutOnNextProgramStart;

            yield return _perpendicularToGradient;
            yield return _perpendicularToCant;

            yield return _preprocessingMinScanPointDistance;
            yield return _preprocessingMaxScanPointDistance;
            yield return _preprocessingScanPointsPerFile;
            yield return _preprocessingMinInterPointDistance;
            yield return _preprocessingUseInterPointDistance;

            yield return _synchronizationSweepMaxDistance;
            yield return _synchronizationSweepFull360Degree;

            yield return _acceptedPointFilterTags;

            yield return _renderingDepthFunc;
            yield return _renderingBrightness;
            yield return _renderingContrast;
            yield return _renderingScanPointSize;
            yield return _renderingAmbientShading;
            yield return _renderingScansWithColor;
            yield return _renderingLegacyMode;
            yield return _renderingFarPlaneDistance;
            yield return _renderRegisteredPointsText;

            yield return _oxyPlotCoordinateSystem;

            yield return _vectorizationFactor;
            yield return _vectorizationMaxDistance;
            yield return _vectorizationAngularResolution;
            yield return _vectorizationPolyLineSeparationDistance;
            yield return _vectorizationAlgorithm;
            yield return _vectorizationStraightPolyLineThreshold;

            yield return _dontShowPolyLineDeleteQuestion;

            yield return _limitScanPoints;
            yield return _limitScanPointsLeft;
            yield return _limitScanPointsRight;
            yield return _limitScanPointsTop;
            yield return _limitScanPointsBottom;

            yield return _loadHighResolutionReflections;

            yield return _mouseCameraScrollStepSize;
            yield return _mouseCameraTrainDriverHeight;
            yield return _invertCameraRotation;

            yield return _sectionViewHalfDepth;
            yield return _sectionHalfThickness;

            yield return _sphereRadius;
            yield return _checkerBoardSideLength;
            yield return _checkerBoardTargetHeight;
            yield return _checkerBoardTargetThickness;
            yield return _selectedPointPickingMode;

            yield return _platformDetectorSamplingDepth;
            yield return _platformDetectorOrientation;
            yield return _platformDetectorMeasurementMode;
            yield return _platformDetectorShape;
            yield return _platformDetectorConfidenceLimit;
            yield return _platformDetectorListViewConfig;
            yield return _platformDetectorMaxGap;
            yield return _platformDetectorMirror;
            yield return _platformDetectorMirrorVertical;

            yield return _imsPointSelectionHelmertThresholdDq;
            yield return _imsPointSelectionHelmertThresholdDs;
            yield return _imsPointSelectionHelmertThresholdDh;
            yield return _imsPointSelectionHelmertMaxGroupLength;
            yield return _imsPointSelectionCalibCheckMaxStationDifference;

            yield return _trackNavigatorMaxLateralDistance;

            yield return _registeredPointsListViewConfig;
            yield return _collisionShape;
            yield return _collisionColorPaletteEnabled;
            yield return _collisionColorPalette;
            yield return _collisionColorPaletteDepth;
            yield return _twistBase;

            yield return _exportStepSize;
            yield return _exportRoundToNextMultiple;
            yield return _exportCsvSeparatorsFromSystem;
            yield return _exportCsvColumnSeparator;
            yield return _exportCsvDecimalSeparator;

            yield return _runOnceDxfUnitsUpdate;
            yield return _flushPendingWritesOnProjectClosing;

            yield return _showHelperWindowWithAnalysis;

            yield return _calibrationReportAddress;
            yield return _calibrationReportIssuer;
            yield return _calibrationReportLogoFile;

            yield return _trackMinDistanceIms;

            yield return _trackMergeMaxDqDh;
            yield return _trackMergeMaxGap;
            yield return _trackMergeMaxOverlap;
            yield return _trackMergeOverlapMaxDeltaTangentAngle;
            yield return _trackMergeGapMaxDeltaTangentAnglePerMeter;
            yield return _trackMergeRemoveOriginalTracks;

            yield return _gnssMaxError;

            yield return _fitPickedPointToPlaneRadius;
            yield return _objectRegistrationListViewConfig;
            yield return _sphereTargetHeight;

            yield return _pointNamePosition;
            yield return _codePosition;
            yield return _eastingPosition;
            yield return _northingPosition;
            yield return _elevationPosition;

            yield return _smoothnessInspectionOffsets;

            yield return _orthoPhotoSettings;

            yield return _diskSpaceMonitoringThresholdMb;
        }

        #region main window

        /// <summary>
        /// The window state is stored as the int value of the WPF enum and defaults to
        /// WindowState.Normal. Field initializers like these run before the base Settings
        /// constructor, so all entries exist if that constructor calls EnumerateEntries.
        /// </summary>
        private readonly SettingsEntry _mainWindowState = new SettingsEntry("MainWindowState", (int)WindowState.Normal);
        private readonly SettingsEntry _mainWindowWidth = new SettingsEntry("MainWindowWidth", 900d);
        private readonly SettingsEntry _mainWindowHeight = new SettingsEntry("MainWindowHeight", 600d);
        private readonly SettingsEntry _resetLayoutOnNextProgramStart = new SettingsEntry("ResetLayoutOnNextProgramStart", true);

        public WindowState MainWindowState
        {
            // The stored integer is cast without a check. A value that is not a defined
            // WindowState comes back as an undefined enum value instead of failing.
            get => (WindowState)_mainWindowState.AsInt();
            set => _mainWindowState.Set((int)value);
        }

        public double MainWindowWidth
        {
            get => _mainWindowWidth.AsDouble();
            set => _mainWindowWidth.Set(value);
        }

        public double MainWindowHeight
        {
            get => _mainWindowHeight.AsDouble();
            set => _mainWindowHeight.Set(value);
        }

        public bool ResetLayoutOnNextProgramStart
        {
            get => _resetLayoutOnNextProgramStart.AsBool();
            set => _resetLayoutOnNextProgramStart.Set(value);
        }

        #endregion

        #region control points

        private readonly SettingsEntry _perpendicularToGradient = new SettingsEntry("PerpendicularToGradient", true);
        private readonly SettingsEntry _perpendicularToCant = new SettingsEntry("PerpendicularToCant", true);

        public bool PerpendicularToGradient
        {
            get => _perpendicularToGradient.AsBool();
            set => _perpendicularToGradient.Set(value);
        }

        public bool PerpendicularToCant
        {
            get => _perpendicularToCant.AsBool();
            set => _perpendicularToCant.Set(value);
        }

        #endregion

        #region platform detector

        private readonly SettingsEntry _platformDetectorSamplingDepth = new SettingsEntry("PlatformDetectorSamplingDepth", 1.0);
        /// <summary>
        /// Enum settings in this group are stored as int. Changing the numeric values of
        /// PlatformOrientation or PlatformSamplingMode changes how already saved values are read
        /// back.
        /// </summary>
        private readonly SettingsEntry _platformDetectorOrientation = new SettingsEntry("PlatformDetectorOrientation", (int)PlatformOrientation.RunAlong);
        private readonly SettingsEntry _platformDetectorMeasurementMode = new SettingsEntry("PlatformDetectorMeasurementMode", (int)PlatformSamplingMode.NoPointsInterval);
        /// <summary>
        /// The shape and list view configuration are raw strings with empty defaults. The
        /// properties pass them through unchanged and leave any format to the caller.
        /// </summary>
        private readonly SettingsEntry _platformDetectorShape = new SettingsEntry("PlatformDetectorShape", "");
        /// <summary>
        /// Confidence limit is an int defaulting to 80, and its setter applies no range check.
        /// </summary>
        private readonly SettingsEntry _platformDetectorConfidenceLimit = new SettingsEntry("PlatformDetectorConfidenceLimit", 80);
        private readonly SettingsEntry _platformDetectorListViewConfig = new SettingsEntry("PlatformDetectorListViewConfig", "");
        private readonly SettingsEntry _platformDetectorMaxGap = new SettingsEntry("PlatformDetectorMaxGap", 100.0);
        private readonly SettingsEntry _platformDetectorMirror = new SettingsEntry("PlatformDetectorMirror", false);
        private readonly SettingsEntry _platformDetectorMirrorVertical = new SettingsEntry("PlatformDetectorMirrorVertical", false);

        public double PlatformDetectorSamplingDepth
        {
            get => _platformDetectorSamplingDepth.AsDouble();
            set => _platformDetectorSamplingDepth.Set(value);
        }

        public PlatformOrientation PlatformDetectorOrientation
        {
            get => (PlatformOrientation)_platformDetectorOrientation.AsInt();
            set => _platformDetectorOrientation.Set((int)value);
        }

        public PlatformSamplingMode PlatformDetectorMeasurementMode
        {
            get => (PlatformSamplingMode)_platformDetectorMeasurementMode.AsInt();
            set => _platformDetectorMeasurementMode.Set((int)value);
        }

        public string PlatformDetectorShape
        {
            get => _platformDetectorShape.AsString();
            set => _platformDetectorShape.Set(value);
        }

        public bool PlatformDetectorMirror
        {
            get => _platformDetectorMirror.AsBool();
            set => _platformDetectorMirror.Set(value);
        }

        public bool PlatformDetectorMirrorVertical
        {
            get => _platformDetectorMirrorVertical.AsBool();
            set => _platformDetectorMirrorVertical.Set(value);
        }

        public int PlatformDetectorConfidenceLimit
        {
            get => _platformDetectorConfidenceLimit.AsInt();
            set => _platformDetectorConfidenceLimit.Set(value);
        }

        public string PlatformDetectorListViewConfig
        {
            get => _platformDetectorListViewConfig.AsString();
            set => _platformDetectorListViewConfig.Set(value);
        }

        public double PlatformDetectorMaxGap
        {
            get => _platformDetectorMaxGap.AsDouble();
            set => _platformDetectorMaxGap.Set(value);
        }
        #endregion

        #region points selector

        /// <summary>
        /// The Helmert thresholds and maximum group length are plain doubles with no validation.
        /// All five setters store the value without notifying listeners.
        /// </summary>
        private readonly SettingsEntry _imsPointSelectionHelmertThresholdDq = new SettingsEntry("ImsPointSelectionHelmertThresholdDq", 0.01);
        private readonly SettingsEntry _imsPointSelectionHelmertThresholdDs = new SettingsEntry("ImsPointSelectionHelmertThresholdDs", 0.025);
        private readonly SettingsEntry _imsPointSelectionHelmertThresholdDh = new SettingsEntry("ImsPointSelectionHelmertThresholdDh", 0.01);
        private readonly SettingsEntry _imsPointSelectionHelmertMaxGroupLength = new SettingsEntry("ImsPointSelectionHelmertMaxGroupLength", 150.0);
        private readonly SettingsEntry _imsPointSelectionCalibCheckMaxStationDifference = new SettingsEntry("ImsPointSelectionCalibCheckMaxStationDifference", 1.0);

        public double ImsPointSelectionHelmertThresholdDq
        {
            get => _imsPointSelectionHelmertThresholdDq.AsDouble();
            set => _imsPointSelectionHelmertThresholdDq.Set(value);
        }

        public double ImsPointSelectionHelmertThresholdDs
        {
            get => _imsPointSelectionHelmertThresholdDs.AsDouble();
            set => _imsPointSelectionHelmertThresholdDs.Set(value);
        }

        public double ImsPointSelectionHelmertThresholdDh
        {
            get => _imsPointSelectionHelmertThresholdDh.AsDouble();
            set => _imsPointSelectionHelmertThresholdDh.Set(value);
        }

        public double ImsPointSelectionHelmertMaxGroupLength
        {
            get => _imsPointSelectionHelmertMaxGroupLength.AsDouble();
            set => _imsPointSelectionHelmertMaxGroupLength.Set(value);
        }

        public double ImsPointSelectionCalibCheckMaxStationDifference
        {
            get => _imsPointSelectionCalibCheckMaxStationDifference.AsDouble();
            set => _imsPointSelectionCalibCheckMaxStationDifference.Set(value);
        }

        private readonly SettingsEntry _trackNavigatorMaxLateralDistance = new SettingsEntry("TrackNavigatorMaxLateralDistance", 50d);

        public double TrackNavigatorMaxLateralDistance
        {
            get => _trackNavigatorMaxLateralDistance.AsDouble();
            set => _trackNavigatorMaxLateralDistance.Set(value);
        }

        #endregion

        #region list views

        /// <summary>
        /// List view configurations are opaque strings with empty defaults, and the getters return
        /// whatever was saved.
        /// </summary>
        private readonly SettingsEntry _registeredPointsListViewConfig = new SettingsEntry("RegisteredPointsListViewConfig", "");

        public string RegisteredPointsListViewConfig
        {
            get => _registeredPointsListViewConfig.AsString();
            set => _registeredPointsListViewConfig.Set(value);
        }


        private readonly SettingsEntry _objectRegistrationListViewConfig = new SettingsEntry("ObjectRegistrationListViewConfig", "");

        public string ObjectRegistrationListViewConfig
        {
            get => _objectRegistrationListViewConfig.AsString();
            set => _objectRegistrationListViewConfig.Set(value);
        }

        #endregion

        #region preprocessing

        /// <summary>
        /// The minimum and maximum scan point distances are not cross-checked, so a minimum above
        /// the maximum is stored as given.
        /// </summary>
        private readonly SettingsEntry _preprocessingMinScanPointDistance = new SettingsEntry("PreprocessingMinScanPointDistance", 0.5);
        private readonly SettingsEntry _preprocessingMaxScanPointDistance = new SettingsEntry("PreprocessingMaxScanPointDistance", 20.0);
        private readonly SettingsEntry _preprocessingMinInterPointDistance = new SettingsEntry("PreprocessingMinInterPointDistance", 0.005);
        private readonly SettingsEntry _preprocessingUseInterPointDistance = new SettingsEntry("PreprocessingUseInterPointDistance", false);
        /// <summary>
        /// Stored as an int, so the points-per-file count cannot exceed int.MaxValue (about 2.1
        /// billion). The default of 32_000_000 fits well within that.
        /// </summary>
        private readonly SettingsEntry _preprocessingScanPointsPerFile = new SettingsEntry("PreprocessingScanPointsPerFile", 32_000_000);

        public double PreprocessingMinScanPointDistance
        {
            get => _preprocessingMinScanPointDistance.AsDouble();
            set => _preprocessingMinScanPointDistance.Set(value);
        }

        public double PreprocessingMaxScanPointDistance
        {
            get => _preprocessingMaxScanPointDistance.AsDouble();
            set => _preprocessingMaxScanPointDistance.Set(value);
        }

        public double PreprocessingMinInterPointDistance
        {
            get => _preprocessingMinInterPointDistance.AsDouble();
            set => _preprocessingMinInterPointDistance.Set(value);
        }

        /// <summary>
        /// Only a flag: PreprocessingMinInterPointDistance keeps its stored value whether this is
        /// true or false.
        /// </summary>
        public bool PreprocessingUseInterPointDistance
        {
            get => _preprocessingUseInterPointDistance.AsBool();
            set => _preprocessingUseInterPointDistance.Set(value);
        }

        public int PreprocessingScanPointsPerFile
        {
            get => _preprocessingScanPointsPerFile.AsInt();
            set => _preprocessingScanPointsPerFile.Set(value);
        }

        #endregion

        #region synchronization

        private readonly SettingsEntry _synchronizationSweepMaxDistance = new SettingsEntry("SynchronizationSweepMaxDistance", 5.0);
        private readonly SettingsEntry _synchronizationSweepFull360Degree = new SettingsEntry("SynchronizationSweepFull360Degree", false);

        public double SynchronizationSweepMaxDistance
        {
            get => _synchronizationSweepMaxDistance.AsDouble();
            set => _synchronizationSweepMaxDistance.Set(value);
        }

        /// <summary>
        /// The sweep flag and the sweep distance are both stored without notifying listeners.
        /// </summary>
        public bool SynchronizationSweepFull360Degree
        {
            get => _synchronizationSweepFull360Degree.AsBool();
            set => _synchronizationSweepFull360Degree.Set(value);
        }

        #endregion

        #region accepted point filter

        /// <summary>
        /// The default is null, so AcceptedPointFilterTags returns null until a non-empty array has
        /// been saved.
        /// </summary>
        private readonly SettingsEntry _acceptedPointFilterTags = new SettingsEntry("AcceptedPointFilterTags", null);

        public byte[] AcceptedPointFilterTags
        {
            get
            {
                // The stored form is a semicolon-separated list of decimal byte values, for
                // example "3;7;12".
                var entry = _acceptedPointFilterTags.AsString();
                // Null, empty or whitespace-only text yields null rather than an empty array, so
                // callers must handle null.
                if (string.IsNullOrWhiteSpace(entry)) return null;

                return
                    entry.Split(';')
                    .Select(sub =>
                    {
                        // Parts that don't parse as a byte, such as "x", the empty part in "3;;7",
                        // or "300", become null as a marker, which the Where below
                        // removes. A stored 255 is kept, because it is distinct from the
                        // marker: "3;x;255;7" gives [3, 255, 7].
                        if (!byte.TryParse(sub, out byte result)) return (byte?)null;
                        return result;
                    })
                    .Where(w => w.HasValue)
                    .Select(w => w.Value)
                    .ToArray();
            }
            set
            {
                // A null or empty array is saved as an empty string, which the getter turns back
                // into null, so an empty array does not round-trip. string.Join writes each byte
                // in decimal, so [3, 7] becomes "3;7".
                string saveValue = value != null && value.Length > 0 ? string.Join(";", value) : string.Empty;
                _acceptedPointFilterTags.Set(saveValue);
            }
        }

        #endregion

        #region smoothness inspection

        /// <summary>
        /// Stored and returned as one raw string, which this class neither splits nor validates.
        /// The default holds five semicolon-separated groups of two comma-separated numbers.
        /// </summary>
        private readonly SettingsEntry _smoothnessInspectionOffsets = new("SmoothnessInspectionOffsets", "-1.3,-0.26;-0.6,-0.26;0.0,-0.26;0.6,-0.26;1.3,-0.26");

        public string SmoothnessInspectionOffsets
        {
            get => _smoothnessInspectionOffsets.AsString();
            set => _smoothnessInspectionOffsets.Set(value);
        }

        #endregion

        #region Ortho Photo Creation

        /// <summary>
        /// Also a single raw string of semicolon-separated fields. No field is parsed or checked
        /// here, so any change to its layout must be matched by whoever reads it.
        /// </summary>
        private readonly SettingsEntry _orthoPhotoSettings = new("OrthoPhotoSettings", "-3;+3;-1;+7;0.004938271604938272;false;false");

        public string OrthoPhotoSettings
        {
            get => _orthoPhotoSettings.AsString();
            set => _orthoPhotoSettings.Set(value);
        }

        #endregion

        #region render settings

        // DepthFunc settings, values see https://www.khronos.org/registry/OpenGL-Refpages/gl4/html/glDepthFunc.xhtml
        private readonly SettingsEntry _renderingDepthFunc = new SettingsEntry("RenderingDepthFunc", 513);

        /// <summary>
        /// The brightness and contrast defaults (0.0 and 1.0) lie inside the ranges their setters
        /// clamp to.
        /// </summary>
        private readonly SettingsEntry _renderingBrightness = new SettingsEntry("RenderingBrightness", 0.0);
        private readonly SettingsEntry _renderingContrast = new SettingsEntry("RenderingContrast", 1.0);
        /// <summary>
        /// The point size default of 0 is the lower end of the 0..4 range that its setter enforces.
        /// </summary>
        private readonly SettingsEntry _renderingScanPointSize = new SettingsEntry("RenderingScanPointSize", 0);

        private readonly SettingsEntry _renderingAmbientShading = new SettingsEntry("RenderingAmbientShading", true);

        private readonly SettingsEntry _renderingScansWithColor = new SettingsEntry("RenderingScansWithColor", true);

        /// <summary>
        /// Legacy mode has no setter, so its value comes only from the stored entry or the false
        /// default.
        /// </summary>
        private readonly SettingsEntry _renderingLegacyMode = new SettingsEntry("RenderingLegacyMode", false);
        private readonly SettingsEntry _renderingFarPlaneDistance = new SettingsEntry("RenderingFarPlaneDistance", 150.0);

        private readonly SettingsEntry _renderRegisteredPointsText = new SettingsEntry("RenderRegisteredPointsText", true);

        /// <summary>
        /// The depth function is stored as a raw int with no range check, and listeners are
        /// notified on every set.
        /// </summary>
        public int RenderingDepthFunc { get => _renderingDepthFunc.AsInt(); set { _renderingDepthFunc.Set(value); NotifySettingsHaveChanged(); } }

        public double RenderingBrightness
        {
            get { return _renderingBrightness.AsDouble(); }
            set
            {
                // Clamped to [-1, 1] before storing: 1.5 is stored as 1.0 and -3 as -1.0.
                // Listeners are told even when clamping leaves the previous value.
                _renderingBrightness.Set(Math.Max(-1.0, Math.Min(value, 1.0)));
                NotifySettingsHaveChanged();
            }
        }

        public double RenderingContrast
        {
            get { return _renderingContrast.AsDouble(); }
            set
            {
                // Clamped to [0, 2]: -0.5 stores 0.0 and 2.5 stores 2.0.
                _renderingContrast.Set(Math.Max(0.0, Math.Min(value, 2.0)));
                NotifySettingsHaveChanged();
            }
        }

        public int RenderingScanPointSize
        {
            get { return _renderingScanPointSize.AsInt(); }
            set
            {
                // Integer clamp to 0..4: 7 stores 4 and -1 stores 0.
                _renderingScanPointSize.Set(Math.Max(0, Math.Min(value, 4)));
                NotifySettingsHaveChanged();
            }
        }

        public bool RenderingAmbientShading { get => _renderingAmbientShading.AsBool(); set { _renderingAmbientShading.Set(value); NotifySettingsHaveChanged(); } }

        public bool RenderingScansWithColor { get => _renderingScansWithColor.AsBool(); set { _renderingScansWithColor.Set(value); NotifySettingsHaveChanged(); } }

        /// <summary>
        /// A fixed 0.4. It is not a SettingsEntry and not listed in EnumerateEntries, so it is
        /// neither stored nor changeable at run time.
        /// </summary>
        public double RenderingBlendingFactor => 0.4;

        /// <summary>
        /// Read-only view of a stored entry. Code cannot change it through this class, yet
        /// EnumerateEntries still includes it.
        /// </summary>
        public bool RenderingLegacyMode => _renderingLegacyMode.AsBool();

        public double RenderingFarPlaneDistance
        {
            get => _renderingFarPlaneDistance.AsDouble();
            set
            {
                // Unlike the clamped setters, invalid input is simply ignored. NaN, infinity, zero
                // or a negative value leaves the old distance in place and sends no notification:
                // 0.5 is stored, while 0 is dropped.
                if (double.IsNaN(value) || double.IsInfinity(value) || value <= 0) { return; }
                _renderingFarPlaneDistance.Set(value);
                NotifySettingsHaveChanged();
            }
        }

        public bool RenderRegisteredPointsText { get => _renderRegisteredPointsText.AsBool(); set { _renderRegisteredPointsText.Set(value); NotifySettingsHaveChanged(); } }

        #endregion

        #region OxyPlot settings
        private readonly SettingsEntry _oxyPlotCoordinateSystem = new SettingsEntry("OxyPlotCoordinateSystem", (int)OxyPlotCoordinateSystem.Gradient);

        /// <summary>
        /// This setter stores the value without calling NotifySettingsHaveChanged, unlike the
        /// rendering setters above, so listeners are not told of the change.
        /// </summary>
        public OxyPlotCoordinateSystem OxyPlotCoordinateSystem { get => (OxyPlotCoordinateSystem)_oxyPlotCoordinateSystem.AsInt(); set { _oxyPlotCoordinateSystem.Set((int)value); } }

        #endregion

        #region vectorization parameters

        private readonly SettingsEntry _vectorizationFactor = new SettingsEntry("VectorizationFactor", 0.03);
        private readonly SettingsEntry _vectorizationMaxDistance = new SettingsEntry("VectorizationMaxDistance", 20.0);
        /// <summary>
        /// The default is one fifth of a degree in radians: π/180/5 ≈ 0.00349.
        /// </summary>
        private readonly SettingsEntry _vectorizationAngularResolution = new SettingsEntry("VectorizationAngularResolution", Math.PI / 180 / 5);
        private readonly SettingsEntry _vectorizationPolyLineSeparationDistance = new SettingsEntry("VectorizationPolyLineSeparationDistance", 0.3);
        /// <summary>
        /// The algorithm is stored as the int value of VectorizationAlgorithm, defaulting to
        /// Radial.
        /// </summary>
        private readonly SettingsEntry _vectorizationAlgorithm = new SettingsEntry("VectorizationAlgorithm", (int)VectorizationAlgorithm.Radial);
        private readonly SettingsEntry _vectorizationStraightPolyLineThreshold = new SettingsEntry("VectorizationStraightPolyLineThreshold", 0.005);

        public double VectorizationFactor
        {
            get => _vectorizationFactor.AsDouble();
            set
            {
                // Every vectorization setter stores its value unchecked and then notifies
                // listeners.
                _vectorizationFactor.Set(value);
                NotifySettingsHaveChanged();
            }
        }

        public double VectorizationMaxDistance
        {
            get => _vectorizationMaxDistance.AsDouble();
            set
            {
                _vectorizationMaxDistance.Set(value);
                NotifySettingsHaveChanged();
            }
        }

        public double VectorizationAngularResolution
        {
            get => _vectorizationAngularResolution.AsDouble();
            set
            {
                _vectorizationAngularResolution.Set(value);
                NotifySettingsHaveChanged();
            }
        }

        public double VectorizationPolyLineSeparationDistance
        {
            get => _vectorizationPolyLineSeparationDistance.AsDouble();
            set
            {
                _vectorizationPolyLineSeparationDistance.Set(value);
                NotifySettingsHaveChanged();
            }
        }

        public VectorizationAlgorithm VectorizationAlgorithm
        {
            get => (VectorizationAlgorithm)_vectorizationAlgorithm.AsInt();
            set
            {
                _vectorizationAlgorithm.Set((int)value);
                NotifySettingsHaveChanged();
            }
        }

        public double VectorizationStraightPolyLineThreshold
        {
            get => _vectorizationStraightPolyLineThreshold.AsDouble();
            set
            {
                _vectorizationStraightPolyLineThreshold.Set(value);
                NotifySettingsHaveChanged();
            }
        }

        /// <summary>
        /// Declared above its backing field, which has no effect, because C# runs all field
        /// initializers before any property can be used. Like the vectorization setters around it,
        /// this setter notifies listeners.
        /// </summary>
        public bool DontShowPolyLineDeleteQuestion
        {
            get => _dontShowPolyLineDeleteQuestion.AsBool();
            set
            {
                _dontShowPolyLineDeleteQuestion.Set(value);
                NotifySettingsHaveChanged();
            }
        }

        private readonly SettingsEntry _dontShowPolyLineDeleteQuestion = new SettingsEntry("DontShowPolyLineDeleteQuestion", false);

        #endregion vectorization parameters

        #region limit scan points

        /// <summary>
        /// Crop box defaults are left -3.0, right 3.0, bottom -1.0 and top 7.0, giving a box 6 wide
        /// and 8 high. The setters don't check that left &lt; right or bottom &lt; top.
        /// </summary>
        private readonly SettingsEntry _limitScanPoints = new SettingsEntry("LimitScanPoints", false);
        private readonly SettingsEntry _limitScanPointsLeft = new SettingsEntry("LimitScanPointsLeft", -3.0);
        private readonly SettingsEntry _limitScanPointsRight = new SettingsEntry("LimitScanPointsRight", 3.0);
        private readonly SettingsEntry _limitScanPointsTop = new SettingsEntry("LimitScanPointsTop", 7.0);
        private readonly SettingsEntry _limitScanPointsBottom = new SettingsEntry("LimitScanPointsBottom", -1.0);

        public bool LimitScanPoints
        {
            get => _limitScanPoints.AsBool();
            set
            {
                // Each of the five setters notifies separately, so moving the edges one by one
                // fires one round of notifications per edge.
                _limitScanPoints.Set(value);
                NotifySettingsHaveChanged();
            }
        }

        public double LimitScanPointsLeft
        {
            get => _limitScanPointsLeft.AsDouble();
            set
            {
                _limitScanPointsLeft.Set(value);
                NotifySettingsHaveChanged();
            }
        }

        public double LimitScanPointsRight
        {
            get => _limitScanPointsRight.AsDouble();
            set
            {
                _limitScanPointsRight.Set(value);
                NotifySettingsHaveChanged();
            }
        }

        public double LimitScanPointsTop
        {
            get => _limitScanPointsTop.AsDouble();
            set
            {
                _limitScanPointsTop.Set(value);
                NotifySettingsHaveChanged();
            }
        }

        public double LimitScanPointsBottom
        {
            get => _limitScanPointsBottom.AsDouble();
            set
            {
                _limitScanPointsBottom.Set(value);
                NotifySettingsHaveChanged();
            }
        }

        #endregion limit scan points

        /// <summary>
        /// The fields for the following ungrouped settings are declared together here, and their
        /// properties come after them.
        /// </summary>
        private readonly SettingsEntry _loadHighResolutionReflections = new SettingsEntry("LoadHighResolutionReflections", true);

        private readonly SettingsEntry _mouseCameraScrollStepSize = new SettingsEntry("MouseCameraScrollStepSize", 0.5);
        private readonly SettingsEntry _mouseCameraTrainDriverHeight = new SettingsEntry("MouseCameraTrainDriverHeight", 3.0);
        private readonly SettingsEntry _invertCameraRotation = new SettingsEntry("InvertCameraRotation", false);

        private readonly SettingsEntry _sectionViewHalfDepth = new SettingsEntry("SectionViewHalfDepth", 0.1);
        private readonly SettingsEntry _sectionHalfThickness = new SettingsEntry("SectionHalfThickness", 0.1);

        private readonly SettingsEntry _sphereRadius = new SettingsEntry("SphereRadius", 0.0725);

        private readonly SettingsEntry _checkerBoardSideLength = new SettingsEntry("CheckerBoardSideLength", 0.1);
        private readonly SettingsEntry _checkerBoardTargetHeight = new SettingsEntry("CheckerBoardTargetHeight", -0.006);
        private readonly SettingsEntry _checkerBoardTargetThickness = new SettingsEntry("CheckerBoardTargetThickness", 0.003);
        /// <summary>
        /// The picking mode is a bare int with no enum and no range check, defaulting to 0.
        /// </summary>
        private readonly SettingsEntry _selectedPointPickingMode = new SettingsEntry("SelectedPointPickingMode", 0);
        private readonly SettingsEntry _sphereTargetHeight = new SettingsEntry("SphereTargetHeight", 0.0);

        /// <summary>
        /// The column positions default to the distinct values 0 to 4: name 0, easting 1, northing
        /// 2, elevation 3, code 4. The setters accept any int, including duplicates.
        /// </summary>
        private readonly SettingsEntry _pointNamePosition = new SettingsEntry("PointNamePosition", 0);
        private readonly SettingsEntry _codePosition = new SettingsEntry("CodePosition", 4);
        private readonly SettingsEntry _eastingPosition = new SettingsEntry("EastingPosition", 1);
        private readonly SettingsEntry _northingPosition = new SettingsEntry("NorthingPosition", 2);
        private readonly SettingsEntry _elevationPosition = new SettingsEntry("ElevationPosition", 3);



        /// <summary>
        /// Stored without notifying listeners.
        /// </summary>
        public bool LoadHighResolutionReflections
        {
            get => _loadHighResolutionReflections.AsBool();
            set => _loadHighResolutionReflections.Set(value);
        }

        public double MouseCameraScrollStepSize
        {
            get => _mouseCameraScrollStepSize.AsDouble();
            set
            {
                // Floored at 0.001 so the step can never be zero or negative: 0 or -2 stores
                // 0.001, while 0.25 is kept.
                _mouseCameraScrollStepSize.Set(Math.Max(value, 0.001));
                NotifySettingsHaveChanged();
            }
        }

        public double MouseCameraTrainDriverHeight
        {
            get => _mouseCameraTrainDriverHeight.AsDouble();
            // This setter has no floor and sends no notification, unlike the scroll step above.
            set => _mouseCameraTrainDriverHeight.Set(value);
        }

        public bool InvertCameraRotation
        {
            get => _invertCameraRotation.AsBool();
            set
            {
                _invertCameraRotation.Set(value);
                NotifySettingsHaveChanged();
            }
        }

        public double SectionViewHalfDepth
        {
            get => _sectionViewHalfDepth.AsDouble();
            set
            {
                // Uses the same 0.001 floor as the scroll step. SectionHalfThickness below has
                // neither a floor nor a notification.
                _sectionViewHalfDepth.Set(Math.Max(value, 0.001));
                NotifySettingsHaveChanged();
            }
        }

        public double SectionHalfThickness
        {
            get => _sectionHalfThickness.AsDouble();
            set => _sectionHalfThickness.Set(value);
        }

        public double SphereRadius
        {
            get => _sphereRadius.AsDouble();
            set => _sphereRadius.Set(value);
        }

        public double CheckerBoardSideLength
        {
            get => _checkerBoardSideLength.AsDouble();
            set => _checkerBoardSideLength.Set(value);
        }

        public double CheckerBoardTargetHeight
        {
            get => _checkerBoardTargetHeight.AsDouble();
            set => _checkerBoardTargetHeight.Set(value);
        }

        public double CheckerBoardTargetThickness
        {
            get => _checkerBoardTargetThickness.AsDouble();
            set => _checkerBoardTargetThickness.Set(value);
        }

        public int SelectedPointPickingMode
        {
            get => _selectedPointPickingMode.AsInt();
            set => _selectedPointPickingMode.Set(value);
        }

        public double SphereTargetHeight
        {
            get => _sphereTargetHeight.AsDouble();
            set => _sphereTargetHeight.Set(value);
        }

        public int PointNamePosition
        {
            get => _pointNamePosition.AsInt();
            set => _pointNamePosition.Set(value);
        }

        public int CodePosition
        {
            get => _codePosition.AsInt();
            set => _codePosition.Set(value);
        }

        public int EastingPosition
        {
            get => _eastingPosition.AsInt();
            set => _eastingPosition.Set(value);
        }

        public int NorthingPosition
        {
            get => _northingPosition.AsInt();
            set => _northingPosition.Set(value);
        }

        public int ElevationPosition
        {
            get => _elevationPosition.AsInt();
            set => _elevationPosition.Set(value);
        }

        /// <summary>
        /// CollisionShape is a raw string with an empty default. The palette is an int index
        /// defaulting to 0.
        /// </summary>
        private readonly SettingsEntry _collisionShape = new SettingsEntry("CollisionShape", "");
        private readonly SettingsEntry _collisionColorPaletteEnabled = new SettingsEntry("CollisionColorPaletteEnabled", true);
        private readonly SettingsEntry _collisionColorPalette = new SettingsEntry("CollisionColorPalette", 0);
        private readonly SettingsEntry _collisionColorPaletteDepth = new SettingsEntry("CollisionColorPaletteDepth", 0.15);

        private readonly SettingsEntry _twistBase = new SettingsEntry("TwistBase", 3.0);

        public bool CollisionColorPaletteEnabled
        {
            get => _collisionColorPaletteEnabled.AsBool();
            set => _collisionColorPaletteEnabled.Set(value);
        }

        public int CollisionColorPalette
        {
            get => _collisionColorPalette.AsInt();
            set => _collisionColorPalette.Set(value);
        }

        public double CollisionColorPaletteDepth
        {
            get => _collisionColorPaletteDepth.AsDouble();
            // The depth is floored at 0.001, so 0 or a negative value stores 0.001. No
            // notification is sent.
            set => _collisionColorPaletteDepth.Set(Math.Max(0.001, value));
        }

        public string CollisionShape
        {
            get => _collisionShape.AsString();
            set => _collisionShape.Set(value);
        }

        public double TwistBase
        {
            get => _twistBase.AsDouble();
            set => _twistBase.Set(value);
        }

        /// <summary>
        /// The export step defaults to 3.0 and is stored without checks.
        /// </summary>
        private readonly SettingsEntry _exportStepSize = new SettingsEntry("ExportStepSize", 3.0);
        private readonly SettingsEntry _exportRoundToNextMultiple = new SettingsEntry("ExportRoundToNextMultiple", false);

        public double ExportStepSize
        {
            get => _exportStepSize.AsDouble();
            set => _exportStepSize.Set(value);
        }

        public bool ExportRoundToNextMultiple
        {
            get => _exportRoundToNextMultiple.AsBool();
            set => _exportRoundToNextMultiple.Set(value);
        }

        #region CSV Export

        /// <summary>
        /// Builds the column separator and number format for CSV export from either the installed
        /// culture or the two stored separator strings. Each call returns a fresh NumberFormatInfo,
        /// so a caller can modify it without affecting the culture or later calls.
        /// </summary>
        public (string columnSeparator, NumberFormatInfo numberFormat) GetCsvExportSettings()
        {
            // InstalledUICulture is the culture installed with the operating system, not the
            // current thread's CultureInfo.CurrentCulture.
            var currentCulture = CultureInfo.InstalledUICulture;
            // Cloned because a culture's NumberFormat may be read-only and is shared. The clone is
            // writable, so its decimal separator can be replaced below.
            var numberFormat = (NumberFormatInfo)currentCulture.NumberFormat.Clone();

            if (ExportCsvSeparatorsFromSystem)
            {
                // System mode returns the list separator and the unchanged number format, ignoring
                // the stored separators. For a culture whose list separator is ";" and decimal
                // separator is ",", the result is (";", a format with ",").
                return (currentCulture.TextInfo.ListSeparator, numberFormat);
            }

            // Custom mode: with the default column ";" and decimal "." the result is (";", a
            // format with "."). A null or empty decimal separator makes this assignment throw, and
            // nothing checks that the two separators differ.
            numberFormat.NumberDecimalSeparator = ExportCsvDecimalSeparator;

            return (ExportCsvColumnSeparator, numberFormat);
        }

        /// <summary>
        /// System separators are the default, so the two custom separators below take effect only
        /// after this flag is switched off.
        /// </summary>
        private readonly SettingsEntry _exportCsvSeparatorsFromSystem = new SettingsEntry("ExportCsvSeparatorsFromSystem", true);
        private readonly SettingsEntry _exportCsvColumnSeparator = new SettingsEntry("ExportCsvColumnSeparator", ";");
        private readonly SettingsEntry _exportCsvDecimalSeparator = new SettingsEntry("ExportCsvDecimalSeparator", ".");

        public bool ExportCsvSeparatorsFromSystem
        {
            get => _exportCsvSeparatorsFromSystem.AsBool();
            set => _exportCsvSeparatorsFromSystem.Set(value);
        }

        public string ExportCsvColumnSeparator
        {
            get => _exportCsvColumnSeparator.AsString();
            set => _exportCsvColumnSeparator.Set(value);
        }

        public string ExportCsvDecimalSeparator
        {
            get => _exportCsvDecimalSeparator.AsString();
            set => _exportCsvDecimalSeparator.Set(value);
        }

        #endregion

        #region DxfModule

        /// <summary>
        /// A plain bool flag defaulting to true. Nothing in this class clears it, so it stays true
        /// until a caller sets it to false.
        /// </summary>
        readonly SettingsEntry _runOnceDxfUnitsUpdate = new SettingsEntry("RunOnceDxfUnitsUpdate", true);

        public bool RunOnceDxfUnitsUpdate
        {
            get => _runOnceDxfUnitsUpdate.AsBool();
            set => _runOnceDxfUnitsUpdate.Set(value);
        }

        #endregion

        private readonly SettingsEntry _flushPendingWritesOnProjectClosing = new SettingsEntry("FlushPendingWritesOnProjectClosing", true);

        public bool FlushPendingWritesOnProjectClosing
        {
            get => _flushPendingWritesOnProjectClosing.AsBool();
            set => _flushPendingWritesOnProjectClosing.Set(value);
        }

        private readonly SettingsEntry _showHelperWindowWithAnalysis = new SettingsEntry("ShowHelperWindowWithAnalysis", false);

        public bool ShowHelperWindowWithAnalysis
        {
            get => _showHelperWindowWithAnalysis.AsBool();
            set => _showHelperWindowWithAnalysis.Set(value);
        }

        #region title page parameters for calibration report

        /// <summary>
        /// The report title fields have null defaults, unlike the empty-string defaults of the
        /// other text settings.
        /// </summary>
        private readonly SettingsEntry _calibrationReportAddress = new SettingsEntry("CalibrationReportAddress", null);
        private readonly SettingsEntry _calibrationReportIssuer = new SettingsEntry("CalibrationReportIssuer", null);
        private readonly SettingsEntry _calibrationReportLogoFile = new SettingsEntry("CalibrationReportLogoFile", null);

        public string CalibrationReportAddress
        {
            get => _calibrationReportAddress.AsString();
            set => _calibrationReportAddress.Set(value);
        }

        public string CalibrationReportIssuer
        {
            get => _calibrationReportIssuer.AsString();
            set => _calibrationReportIssuer.Set(value);
        }

        public string CalibrationReportLogoFile
        {
            get => _calibrationReportLogoFile.AsString();
            set => _calibrationReportLogoFile.Set(value);
        }

        #endregion title page parameters for calibration report

        #region Track Merge

        /// <summary>
        /// The minimum IMS track distance is a separate entry that shares this region with the
        /// merge settings.
        /// </summary>
        private readonly SettingsEntry _trackMinDistanceIms = new SettingsEntry("TrackMinDistanceIms", 1.0);
        /// <summary>
        /// The merge defaults are read from TrackMergeSettings.Default when these field
        /// initializers run, so they follow that class's defaults rather than literals written
        /// here.
        /// </summary>
        private readonly SettingsEntry _trackMergeMaxDqDh = new SettingsEntry("TrackMergeMaxDqDh", Brimeto.Rw.Core.Track.Merge.TrackMergeSettings.Default.MaximumLateralHeightOffset);
        private readonly SettingsEntry _trackMergeMaxGap = new SettingsEntry("TrackMergeMaxGap", Brimeto.Rw.Core.Track.Merge.TrackMergeSettings.Default.MaximumGap);
        private readonly SettingsEntry _trackMergeMaxOverlap = new SettingsEntry("TrackMergeMaxOverlap", Brimeto.Rw.Core.Track.Merge.TrackMergeSettings.Default.MaximumOverlap);
        private readonly SettingsEntry _trackMergeOverlapMaxDeltaTangentAngle = new SettingsEntry("TrackMergeOverlapMaxDeltaTangentAngle", Brimeto.Rw.Core.Track.Merge.TrackMergeSettings.Default.OverlapMaxDeltaTangentAngle);
        private readonly SettingsEntry _trackMergeGapMaxDeltaTangentAnglePerMeter = new SettingsEntry("TrackMergeGapMaxDeltaTangentAnglePerMeter", Brimeto.Rw.Core.Track.Merge.TrackMergeSettings.Default.GapMaxDeltaTangentAnglePerMeter);
        /// <summary>
        /// Removing the original tracks after a merge defaults to true. Like the other merge
        /// values, it is stored without notification.
        /// </summary>
        private readonly SettingsEntry _trackMergeRemoveOriginalTracks = new SettingsEntry("TrackMergeRemoveOriginalTracks", true);

        public double TrackMinDistanceIms
        {
            get => _trackMinDistanceIms.AsDouble();
            set => _trackMinDistanceIms.Set(value);
        }

        public double TrackMergeMaxDqDh
        {
            get => _trackMergeMaxDqDh.AsDouble();
            set => _trackMergeMaxDqDh.Set(value);
        }

        public double TrackMergeMaxGap
        {
            get => _trackMergeMaxGap.AsDouble();
            set => _trackMergeMaxGap.Set(value);
        }

        public double TrackMergeMaxOverlap
        {
            get => _trackMergeMaxOverlap.AsDouble();
            set => _trackMergeMaxOverlap.Set(value);
        }

        public double TrackMergeOverlapMaxDeltaTangentAngle
        {
            get => _trackMergeOverlapMaxDeltaTangentAngle.AsDouble();
            set => _trackMergeOverlapMaxDeltaTangentAngle.Set(value);
        }

        public double TrackMergeGapMaxDeltaTangentAnglePerMeter
        {
            get => _trackMergeGapMaxDeltaTangentAnglePerMeter.AsDouble();
            set => _trackMergeGapMaxDeltaTangentAnglePerMeter.Set(value);
        }

        public bool TrackMergeRemoveOriginalTracks
        {
            get => _trackMergeRemoveOriginalTracks.AsBool();
            set => _trackMergeRemoveOriginalTracks.Set(value);
        }

        #endregion

        /// <summary>
        /// Plain double with a default of 0.03 and no validation.
        /// </summary>
        private readonly SettingsEntry _gnssMaxError = new SettingsEntry("GnssMaxError", 0.03);

        public double GnssMaxError
        {
            get => _gnssMaxError.AsDouble();
            set => _gnssMaxError.Set(value);
        }

        /// <summary>
        /// The plane fit radius defaults to 0.05 and is stored unchecked.
        /// </summary>
        private readonly SettingsEntry _fitPickedPointToPlaneRadius = new SettingsEntry("FitPickedPointToPlaneRadius", 0.05);

        public double FitPickedPointToPlaneRadius
        {
            get => _fitPickedPointToPlaneRadius.AsDouble();
            set => _fitPickedPointToPlaneRadius.Set(value);
        }

        /// <summary>
        /// The key string ends in "MB" while the property name ends in "Mb". Keys are given
        /// explicitly, so renaming the property leaves the key unchanged. The value is stored as an
        /// int, defaulting to 15000.
        /// </summary>
        private readonly SettingsEntry _diskSpaceMonitoringThresholdMb = new SettingsEntry("DiskSpaceMonitoringThresholdMB", 15000);

        public int DiskSpaceMonitoringThresholdMb
        {
            get => _diskSpaceMonitoringThresholdMb.AsInt();
            set => _diskSpaceMonitoringThresholdMb.Set(value);
        }
    }
}

/*
 * Binds a settings screen to three shared stores: a units manager for the distance unit system, a
 * core WPF settings object for the station display format, and the application settings plus a
 * colour settings singleton for rendering, camera and colour choices. Each property reads straight
 * from its store on every get, writes straight back on set, then raises a change notification. The
 * only state kept here is the cached command instances. Colours cross between the WPF and
 * System.Drawing colour types channel by channel. Changing the plot coordinate system also
 * re-triggers selection in the 2D profile and export nodes of the project explorer.
 */
using System.Linq;
using System.Windows.Input;
using FluentValidation;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Chainage;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.App.Commands;
using Brimeto.Rw.GedoScan2.Core;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.Settings;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Export2D;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Profiles2D;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.App.Windows
{
   /// <summary>
   /// Every property passes straight through to a shared settings object, so two instances of this
   /// view model see and change the same values. A change made through one instance raises
   /// notification only on that instance.
   /// </summary>
   public class ViewSettingsViewModel : ValidatableViewModelBase<ViewSettingsViewModel>, IAppSettingsAware, ISettingsAware
   {
      /// <summary>
      /// Two depth test modes are stored as raw integers in the rendering settings. DepthFuncLess
      /// converts between them and a flag, and no other value is ever written from this class.
      /// </summary>
      private const int OpenGlDepthFunctionLess = 0x0201;
      private const int OpenGlDepthFunctionAlways = 0x0207;

      /// <summary>
      /// Backing fields for the colour-picker commands. Each is filled on first read of its
      /// property and then reused, so a binding that reads a command twice gets the same object.
      /// </summary>
      private ICommand _selectProfile2DPolyLineColorCommand;
      private ICommand _selectProfile2DClearanceColorCommand;
      private ICommand _selectProfile2DDimensioningColorCommand;
      private ICommand _selectProfile2DDimensioningTextColorCommand;
      private ICommand _selectProfile2DOxyPlotBackgroundColorCommand;
      private ICommand _selectProfile2DActivatedPointsColorCommand;
      private ICommand _selectProfile2DDeactivatedPointsColorCommand;

      /// <summary>
      /// The same lazy caching applies to the 3D view colour commands, and each field pairs with
      /// exactly one command property below.
      /// </summary>
      private ICommand _selectAnalysis3DBackgroundColorCommand;
      private ICommand _selectAnalysis3DPrimaryTrackColorCommand;
      private ICommand _selectAnalysis3DSecondaryTrackColorCommand;
      private ICommand _selectAnalysis3DClearanceColorCommand;
      private ICommand _selectAnalysis3DDynamicClearanceColorCommand;
      private ICommand _selectAnalysis3DOverheadLineColorCommand;
      private ICommand _selectAnalysis3DContourColorCommand;
      private ICommand _selectAnalysis3DTrainCollisionColorCommand;

      public DistanceUnitSystem UnitSystem
      {
         // The value lives on the units manager rather than in this object or the application
         // settings, so every reader of that manager sees the change.
         get { return UnitsManager.DistanceUnitSystem; }
         set
         {
            UnitsManager.DistanceUnitSystem = value;
            OnPropertyChanged("UnitSystem");
         }
      }

      public GlobalStationFormat[] AvailableGlobalStationFormats
      {
         // Builds a fresh three-element array on every read. Its order is the order of the options
         // in a bound list, and a format left out of it cannot be picked on this screen.
         get { return new[] { GlobalStationFormat.None, GlobalStationFormat.FormattedMeter, GlobalStationFormat.FormattedKms }; }
      }

      public GlobalStationFormat GlobalStationFormat
      {
         // Stored in the core WPF settings, which are a separate store from the application
         // settings used by the rendering properties below.
         get { return Rw.Wpf.Core.WpfCoreSettings.Default.GlobalStationFormat; }
         set
         {
            Rw.Wpf.Core.WpfCoreSettings.Default.GlobalStationFormat = value;
            OnPropertyChanged("GlobalStationFormat");
         }
      }

      /// <summary>
      /// The setter writes any value through, with no clamping and no equality check, and always
      /// raises notification.
      /// </summary>
      public double Brightness
      {
         get { return AppSettings.Default.RenderingBrightness; }
         set
         {
            AppSettings.Default.RenderingBrightness = value;
            OnPropertyChanged("Brightness");
         }
      }

      public double BrightnessMin
      {
         // BrightnessMin and BrightnessMax only publish a slider range of -1 to +1, with 0 in the
         // middle. The setter above does not enforce them.
         get { return -1.0; }
      }

      public double BrightnessMax
      {
         get { return +1.0; }
      }

      /// <summary>
      /// Uses the same unchecked pass-through as Brightness.
      /// </summary>
      public double Contrast
      {
         get { return AppSettings.Default.RenderingContrast; }
         set
         {
            AppSettings.Default.RenderingContrast = value;
            OnPropertyChanged("Contrast");
         }
      }

      public double ContrastMin
      {
         // The published range of 0 to 2 puts 1.0 at the midpoint of the slider.
         get { return 0.0; }
      }

      public double ContrastMax
      {
         get { return 2.0; }
      }

      public int ScanPointSize
      {
         get { return AppSettings.Default.RenderingScanPointSize; }
         set
         {
            // The equality check skips both the write and the notification when a binding pushes
            // back the value it just read, so no redundant change event fires.
            if(AppSettings.Default.RenderingScanPointSize != value)
            {
               AppSettings.Default.RenderingScanPointSize = value;
               OnPropertyChanged("ScanPointSize");
            }
         }
      }

      public int ScanPointSizeMin
      {
         // Five integer steps, 0 through 4 inclusive. The setter does not stop a caller from
         // storing a value outside them.
         get { return 0; }
      }

      public int ScanPointSizeMax
      {
         get { return 4; }
      }

      public bool AmbientShading
      {
         get { return AppSettings.Default.RenderingAmbientShading; }
         set
         {
            // Uses the same guard as ScanPointSize, so a repeated value leaves the setting and the
            // listeners untouched.
            if(AppSettings.Default.RenderingAmbientShading != value)
            {
               AppSettings.Default.RenderingAmbientShading = value;
               OnPropertyChanged("AmbientShading");
            }
         }
      }

      public bool RenderingScansWithColor
      {
         get { return AppSettings.Default.RenderingScansWithColor; }
         set
         {
            if(AppSettings.Default.RenderingScansWithColor != value)
            {
               AppSettings.Default.RenderingScansWithColor = value;
               OnPropertyChanged("RenderingScansWithColor");
            }
         }
      }

      public bool DepthFuncLess
      {
         // Reads true only when the stored mode equals the less constant. Any other stored integer
         // reads as false, not just the always constant.
         get { return AppSettings.Default.RenderingDepthFunc == OpenGlDepthFunctionLess; }
         set
         {
            // Writing false always stores the always constant. So if the setting held some third
            // value, toggling true and then false replaces it with the always constant.
            AppSettings.Default.RenderingDepthFunc = value ? OpenGlDepthFunctionLess : OpenGlDepthFunctionAlways;
            OnPropertyChanged("DepthFuncLess");
         }
      }

      public bool RenderRegisteredPointsText
      {
         get { return AppSettings.Default.RenderRegisteredPointsText; }
         set
         {
            AppSettings.Default.RenderRegisteredPointsText = value;
            OnPropertyChanged("RenderRegisteredPointsText");
         }
      }

      public OxyPlotCoordinateSystem OxyPlotCoordinateSystem
      {
         get { return AppSettings.Default.OxyPlotCoordinateSystem; }
         set
         {
            // The new system is stored before the selection toggling below, so anything that
            // reacts to selection reads the updated value.
            AppSettings.Default.OxyPlotCoordinateSystem = value;

            // Selected items are collected from both the 2D profiles node and the 2D exports node.
            // Entries are gathered across all groups, whether or not their group is selected.
            var node = ProjectExplorerTool.Instance;
            // All four arrays are materialised before any flag is touched. The entry lists
            // therefore reflect the selection as it stood when the setter ran, whatever the group
            // toggles cause.
            var profile2DGroups = node.Profiles2DNode.ProfileGroups.Where(w => w.IsSelected).ToArray();
            var export2DGroups = node.Exports2DNode.ExportGroups.Where(w => w.IsSelected).ToArray();
            var profile2DEntries = node.Profiles2DNode.ProfileGroups.SelectMany(p => p.ProfileEntries).Where(w => w.IsSelected).ToArray();
            var export2DEntries = node.Exports2DNode.ExportGroups.SelectMany(p => p.ExportEntries).Where(w => w.IsSelected).ToArray();

            // Setting the flag to false and back to true forces two selection changes instead of
            // assigning an unchanged value, and it leaves each item selected as before.
            foreach(var selected in profile2DGroups)
            {
               selected.IsSelected = false;
               selected.IsSelected = true;
            }

            foreach(var selected in export2DGroups)
            {
               selected.IsSelected = false;
               selected.IsSelected = true;
            }

            // Entries are toggled after groups. If nothing is selected anywhere, all four arrays
            // are empty and only the notification below fires.
            foreach(var selected in profile2DEntries)
            {
               selected.IsSelected = false;
               selected.IsSelected = true;
            }

            foreach(var selected in export2DEntries)
            {
               selected.IsSelected = false;
               selected.IsSelected = true;
            }

            OnPropertyChanged("OxyPlotCoordinateSystem");
         }
      }

      public double MouseScrollStepSize
      {
         // The camera and view distance properties that follow are plain pass-throughs with no
         // range checks in this class. Only InvertCameraRotation guards against an unchanged
         // value.
         get { return AppSettings.Default.MouseCameraScrollStepSize; }
         set
         {
            AppSettings.Default.MouseCameraScrollStepSize = value;
            OnPropertyChanged("MouseScrollStepSize");
         }
      }

      public double SectionViewHalfDepth
      {
         get { return AppSettings.Default.SectionViewHalfDepth; }
         set
         {
            AppSettings.Default.SectionViewHalfDepth = value;
            OnPropertyChanged("SectionViewHalfDepth");
         }
      }

      public bool InvertCameraRotation
      {
         get { return AppSettings.Default.InvertCameraRotation; }
         set
         {
            if(AppSettings.Default.InvertCameraRotation != value)
            {
               AppSettings.Default.InvertCameraRotation = value;
               OnPropertyChanged("InvertCameraRotation");
            }
         }
      }

      public double FarPlaneDistance
      {
         get { return AppSettings.Default.RenderingFarPlaneDistance; }
         set
         {
            AppSettings.Default.RenderingFarPlaneDistance = value;
            OnPropertyChanged("FarPlaneDistance");
         }
      }

      public bool CollisionColorPaletteEnabled
      {
         // The palette flag and the palette index are separate settings. Turning the palette off
         // leaves the chosen index stored, so turning it back on restores it.
         get { return AppSettings.Default.CollisionColorPaletteEnabled; }
         set
         {
            if(AppSettings.Default.CollisionColorPaletteEnabled != value)
            {
               AppSettings.Default.CollisionColorPaletteEnabled = value;
               OnPropertyChanged("CollisionColorPaletteEnabled");
            }
         }
      }
      public int CollisionColorPaletteIndex
      {
         // Exposed under a different name from the underlying CollisionColorPalette setting. It is
         // an integer with no bounds check here.
         get { return AppSettings.Default.CollisionColorPalette; }
         set
         {
            if(AppSettings.Default.CollisionColorPalette != value)
            {
               AppSettings.Default.CollisionColorPalette = value;
               OnPropertyChanged("CollisionColorPaletteIndex");
            }
         }
      }

      public double CollisionColorPaletteDepth
      {
         // Unlike the flag and the index, this setter raises notification even when the value is
         // unchanged.
         get { return AppSettings.Default.CollisionColorPaletteDepth; }
         set
         {
            AppSettings.Default.CollisionColorPaletteDepth = value;
            OnPropertyChanged("CollisionColorPaletteDepth");
         }
      }

      public System.Windows.Media.Color Profile2DPolyLineColor
      {
         get
         {
            // WPF bindings need System.Windows.Media.Color while the colour store holds
            // System.Drawing.Color, so each read copies A, R, G and B one by one. Both types use
            // 8-bit channels, so a round trip is exact: A=255, R=200, G=30, B=30 comes back
            // unchanged.
            var color = ColorSettings.Instance.Profile2DPolyLineColor;
            return System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
         }
         set
         {
            // Every set builds a new System.Drawing.Color from the channels, so any name the
            // stored colour carried is dropped. Notification is raised even when the colour did
            // not change.
            ColorSettings.Instance.Profile2DPolyLineColor = System.Drawing.Color.FromArgb(value.A, value.R, value.G, value.B);
            OnPropertyChanged("Profile2DPolyLineColor");
         }
      }

      public System.Windows.Media.Color Profile2DClearanceColor
      {
         get
         {
            var color = ColorSettings.Instance.Profile2DClearanceColor;
            return System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
         }
         set
         {
            ColorSettings.Instance.Profile2DClearanceColor = System.Drawing.Color.FromArgb(value.A, value.R, value.G, value.B);
            OnPropertyChanged("Profile2DClearanceColor");
         }
      }

      public System.Windows.Media.Color Profile2DDimensioningColor
      {
         get
         {
            var color = ColorSettings.Instance.Profile2DDimensioningColor;
            return System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
         }
         set
         {
            ColorSettings.Instance.Profile2DDimensioningColor = System.Drawing.Color.FromArgb(value.A, value.R, value.G, value.B);
            OnPropertyChanged("Profile2DDimensioningColor");
         }
      }

      public System.Windows.Media.Color Profile2DDimensioningTextColor
      {
         get
         {
            var color = ColorSettings.Instance.Profile2DDimensioningTextColor;
            return System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
         }
         set
         {
            ColorSettings.Instance.Profile2DDimensioningTextColor = System.Drawing.Color.FromArgb(value.A, value.R, value.G, value.B);
            OnPropertyChanged("Profile2DDimensioningTextColor");
         }
      }

      public System.Windows.Media.Color Profile2DOxyPlotBackgroundColor
      {
         get
         {
            // Bound under the plot name but backed by Profile2DBackgroundColor in the colour
            // store. Renaming either side must keep this pairing.
            var color = ColorSettings.Instance.Profile2DBackgroundColor;
            return System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
         }
         set
         {
            ColorSettings.Instance.Profile2DBackgroundColor = System.Drawing.Color.FromArgb(value.A, value.R, value.G, value.B);
            OnPropertyChanged("Profile2DOxyPlotBackgroundColor");
         }
      }

      public System.Windows.Media.Color Profile2DActivatedPointsColor
      {
         get
         {
            var color = ColorSettings.Instance.Profile2DActivatedPointsColor;
            return System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
         }
         set
         {
            ColorSettings.Instance.Profile2DActivatedPointsColor = System.Drawing.Color.FromArgb(value.A, value.R, value.G, value.B);
            OnPropertyChanged("Profile2DActivatedPointsColor");
         }
      }

      public System.Windows.Media.Color Profile2DDeactivatedPointsColor
      {
         get
         {
            var color = ColorSettings.Instance.Profile2DDeactivatedPointsColor;
            return System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
         }
         set
         {
            ColorSettings.Instance.Profile2DDeactivatedPointsColor = System.Drawing.Color.FromArgb(value.A, value.R, value.G, value.B);
            OnPropertyChanged("Profile2DDeactivatedPointsColor");
         }
      }

      public ICommand SelectProfile2DPolyLineColorCommand
      {
         // Every colour command is built from this view model alone, and nothing in its
         // construction tells one command from another.
         get { return _selectProfile2DPolyLineColorCommand ?? (_selectProfile2DPolyLineColorCommand = new SelectColorCommand(this)); }
      }

      public ICommand SelectProfile2DClearanceColorCommand
      {
         get { return _selectProfile2DClearanceColorCommand ?? (_selectProfile2DClearanceColorCommand = new SelectColorCommand(this)); }
      }

      public ICommand SelectProfile2DDimensioningColorCommand
      {
         get { return _selectProfile2DDimensioningColorCommand ?? (_selectProfile2DDimensioningColorCommand = new SelectColorCommand(this)); }
      }

      public ICommand SelectProfile2DDimensioningTextColorCommand
      {
         get { return _selectProfile2DDimensioningTextColorCommand ?? (_selectProfile2DDimensioningTextColorCommand = new SelectColorCommand(this)); }
      }

      public ICommand SelectProfile2DOxyPlotBackgroundColorCommand
      {
         get { return _selectProfile2DOxyPlotBackgroundColorCommand ?? (_selectProfile2DOxyPlotBackgroundColorCommand = new SelectColorCommand(this)); }
      }

      public ICommand SelectProfile2DActivatedPointsColorCommand
      {
         get { return _selectProfile2DActivatedPointsColorCommand ?? (_selectProfile2DActivatedPointsColorCommand = new SelectColorCommand(this)); }
      }

      public ICommand SelectProfile2DDeactivatedPointsColorCommand
      {
         get { return _selectProfile2DDeactivatedPointsColorCommand ?? (_selectProfile2DDeactivatedPointsColorCommand = new SelectColorCommand(this)); }
      }

      public System.Windows.Media.Color Analysis3DBackgroundColor
      {
         get
         {
            // The 3D view colours use the same channel-by-channel conversion and the same
            // unconditional notification as the 2D ones.
            var color = ColorSettings.Instance.Analysis3DBackgroundColor;
            return System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
         }
         set
         {
            ColorSettings.Instance.Analysis3DBackgroundColor = System.Drawing.Color.FromArgb(value.A, value.R, value.G, value.B);
            OnPropertyChanged("Analysis3DBackgroundColor");
         }
      }

      public System.Windows.Media.Color Analysis3DPrimaryTrackColor
      {
         get
         {
            var color = ColorSettings.Instance.Analysis3DPrimaryTrackColor;
            return System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
         }
         set
         {
            ColorSettings.Instance.Analysis3DPrimaryTrackColor = System.Drawing.Color.FromArgb(value.A, value.R, value.G, value.B);
            OnPropertyChanged("Analysis3DPrimaryTrackColor");
         }
      }

      public System.Windows.Media.Color Analysis3DSecondaryTrackColor
      {
         get
         {
            var color = ColorSettings.Instance.Analysis3DSecondaryTrackColor;
            return System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
         }
         set
         {
            ColorSettings.Instance.Analysis3DSecondaryTrackColor = System.Drawing.Color.FromArgb(value.A, value.R, value.G, value.B);
            OnPropertyChanged("Analysis3DSecondaryTrackColor");
         }
      }

      public System.Windows.Media.Color Analysis3DClearanceColor
      {
         get
         {
            var color = ColorSettings.Instance.Analysis3DClearanceColor;
            return System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
         }
         set
         {
            ColorSettings.Instance.Analysis3DClearanceColor = System.Drawing.Color.FromArgb(value.A, value.R, value.G, value.B);
            OnPropertyChanged("Analysis3DClearanceColor");
         }
      }

      public System.Windows.Media.Color Analysis3DDynamicClearanceColor
      {
         get
         {
            var color = ColorSettings.Instance.Analysis3DDynamicClearanceColor;
            return System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
         }
         set
         {
            ColorSettings.Instance.Analysis3DDynamicClearanceColor = System.Drawing.Color.FromArgb(value.A, value.R, value.G, value.B);
            OnPropertyChanged("Analysis3DDynamicClearanceColor");
         }
      }

      public System.Windows.Media.Color Analysis3DOverheadLineColor
      {
         get
         {
            var color = ColorSettings.Instance.Analysis3DOverheadLineColor;
            return System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
         }
         set
         {
            ColorSettings.Instance.Analysis3DOverheadLineColor = System.Drawing.Color.FromArgb(value.A, value.R, value.G, value.B);
            OnPropertyChanged("Analysis3DOverheadLineColor");
         }
      }

      public System.Windows.Media.Color Analysis3DContourColor
      {
         get
         {
            var color = ColorSettings.Instance.Analysis3DContourColor;
            return System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
         }
         set
         {
            ColorSettings.Instance.Analysis3DContourColor = System.Drawing.Color.FromArgb(value.A, value.R, value.G, value.B);
            OnPropertyChanged("Analysis3DContourColor");
         }
      }

      public System.Windows.Media.Color Analysis3DTrainCollisionColor
      {
         get
         {
            var color = ColorSettings.Instance.Analysis3DTrainCollisionColor;
            return System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
         }
         set
         {
            ColorSettings.Instance.Analysis3DTrainCollisionColor = System.Drawing.Color.FromArgb(value.A, value.R, value.G, value.B);
            OnPropertyChanged("Analysis3DTrainCollisionColor");
         }
      }

      public ICommand SelectAnalysis3DBackgroundColorCommand
      {
         // Created lazily and cached like the 2D commands. These eight are also constructed
         // identically to each other.
         get { return _selectAnalysis3DBackgroundColorCommand ?? (_selectAnalysis3DBackgroundColorCommand = new SelectColorCommand(this)); }
      }

      public ICommand SelectAnalysis3DPrimaryTrackColorCommand
      {
         get { return _selectAnalysis3DPrimaryTrackColorCommand ?? (_selectAnalysis3DPrimaryTrackColorCommand = new SelectColorCommand(this)); }
      }

      public ICommand SelectAnalysis3DSecondaryTrackColorCommand
      {
         get { return _selectAnalysis3DSecondaryTrackColorCommand ?? (_selectAnalysis3DSecondaryTrackColorCommand = new SelectColorCommand(this)); }
      }

      public ICommand SelectAnalysis3DClearanceColorCommand
      {
         get { return _selectAnalysis3DClearanceColorCommand ?? (_selectAnalysis3DClearanceColorCommand = new SelectColorCommand(this)); }
      }

      public ICommand SelectAnalysis3DDynamicClearanceColorCommand
      {
         get { return _selectAnalysis3DDynamicClearanceColorCommand ?? (_selectAnalysis3DDynamicClearanceColorCommand = new SelectColorCommand(this)); }
      }

      public ICommand SelectAnalysis3DOverheadLineColorCommand
      {
         get { return _selectAnalysis3DOverheadLineColorCommand ?? (_selectAnalysis3DOverheadLineColorCommand = new SelectColorCommand(this)); }
      }

      public ICommand SelectAnalysis3DContourColorCommand
      {
         get { return _selectAnalysis3DContourColorCommand ?? (_selectAnalysis3DContourColorCommand = new SelectColorCommand(this)); }
      }

      public ICommand SelectAnalysis3DTrainCollisionColorCommand
      {
         get { return _selectAnalysis3DTrainCollisionColorCommand ?? (_selectAnalysis3DTrainCollisionColorCommand = new SelectColorCommand(this)); }
      }

      /// <summary>
      /// Default model for demo purpose.
      /// </summary>
      public static readonly Station GlobalDemoStation = new Station(1234.567, false, new ChainageLine(new[] { new Point3D(0.0, 0.0, 0.0), new Point3D(1.0, 0.0, 0.0) }, 1234, 1235));

      protected override IValidator<ViewSettingsViewModel> Validator()
      {
         // Returns a new ViewSettingsValidator on every call. The validation base class is typed
         // on this class, so its rules are written against these properties.
         return new ViewSettingsValidator();
      }

      /// <summary>
      /// Left empty because every property reads its store directly on each get, so there is no
      /// cached value to refresh when settings change.
      /// </summary>
      public void OnSettingsChanged(AppSettings settings)
      {
      }

      /// <summary>
      /// The generic counterpart for other settings types is ignored for the same reason.
      /// </summary>
      public void OnSettingsChanged<T>(BaseSettings<T> settings) where T : class, new()
      {
      }
   }
}

/*
 * Backs the tower editor by editing a separate ModifiedGeometry through bound properties, while
 * OriginalGeometry is kept for restoring values and for the scanner type. The offered tower types
 * depend on the scanner type, and the starting selection is guessed by matching the geometry
 * against each preset. Choosing a preset rewrites all five tower values from TowerTypeExtensions,
 * and choosing Custom restores the original ones. HasErrors, checked against the rules of
 * TowerEditorValidator, gates the OK command.
 */
using System;
using System.Linq;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.TowerEditor;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;
using FluentValidation;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.TowerEditor
{
    public class TowerEditorViewModel : ValidatableViewModelBase<TowerEditorViewModel>
    {
        private CommandBase _okCommand;
        /// <summary>
        /// The constructors assign this field directly, so ChangeTower does not run and the loaded
        /// values are not replaced by preset values.
        /// </summary>
        private TowerType _selectedTowerType;
        
        [Obsolete("designer only")]
        public TowerEditorViewModel()
        {
            this.OriginalGeometry = VisualStudioDesignerGeometry();
            // Both properties refer to the same instance here, so edits also change
            // OriginalGeometry.
            this.ModifiedGeometry = this.OriginalGeometry;
            this.TowerTypes = GetAvailableTowerTypes(this.ModifiedGeometry.ScannerType);
            // The designer geometry has 180° angles, so no preset matches and Custom is chosen,
            // provided TowerDq is zero.
            this._selectedTowerType = GuessTowerType(this.TowerTypes, this.ModifiedGeometry);
            this.TowerPositions = new[]
                                  {
                                      ScanGeometry.TowerPosition.Left,
                                      ScanGeometry.TowerPosition.Right
                                  };
        }

        public TowerEditorViewModel(ScanGeometry scanGeometry)
        {
            // Null is rejected at once, because every later step reads the geometry.
            this.OriginalGeometry = scanGeometry ?? throw new ArgumentNullException(nameof(scanGeometry));
            // Edits go to this clone, while OriginalGeometry stays as passed in.
            this.ModifiedGeometry = scanGeometry.Clone(true);
            this.TowerTypes = GetAvailableTowerTypes(this.ModifiedGeometry.ScannerType);
            // GuessTowerType throws NotSupportedException when TowerDq is not zero, so such a
            // geometry cannot be opened in this editor.
            this._selectedTowerType = GuessTowerType(this.TowerTypes, this.ModifiedGeometry);
            this.TowerPositions = new[]
                                  {
                                      ScanGeometry.TowerPosition.Left,
                                      ScanGeometry.TowerPosition.Right
                                  };
        }


        public ScanGeometry OriginalGeometry { get; }
        public ScanGeometry ModifiedGeometry { get; }

        /// <summary>
        /// Fixed at construction from the scanner type, and Custom is always the last entry.
        /// </summary>
        public TowerType[] TowerTypes { get; }

        public ScanGeometry.TowerPosition[] TowerPositions { get; }

        public TowerType SelectedTowerType
        {
            get => this._selectedTowerType;
            set
            {
                // Re-selecting the current type does nothing, so typed values are not overwritten.
                if (this._selectedTowerType != value)
                {
                    // The field is set before the notifications and ChangeTower run, so IsReadOnly
                    // and IsCustom already report the new type.
                    this._selectedTowerType = value;
                    this.OnPropertyChanged(nameof(this.SelectedTowerType));
                    this.OnPropertyChanged(nameof(this.IsReadOnly));
                    this.OnPropertyChanged(nameof(this.IsCustom));
                    this.ChangeTower(value);
                }
            }
        }

        /// <summary>
        /// Writes all five values through the property setters, so each one raises its change
        /// notification and lands in ModifiedGeometry.
        /// </summary>
        private void ChangeTower(TowerType tower)
        {
            // Custom brings back the values the dialog opened with. For example, switching to
            // Standard and then to Custom restores the original height.
            if (tower == TowerType.Custom)
            {
                this.TowerHeight = this.OriginalGeometry.TowerDh;
                this.TowerJointAngle = this.OriginalGeometry.TowerJointAngle;
                this.TowerHorizontalAngle = this.OriginalGeometry.TowerHorizontalRotationAngle;
                this.TowerJointLength = this.OriginalGeometry.TowerJointLength;
                this.OffsetForward = this.OriginalGeometry.TowerDs;
                return;
            }

            // Presets are looked up for the original scanner type. For example, Standard gives a
            // height of 0.425 on GX and 0.4 on other scanners.
            var scanner = this.OriginalGeometry.ScannerType;
            this.TowerHeight = tower.TowerHeight(scanner);
            this.TowerJointAngle = tower.JointAngle(scanner);
            this.TowerHorizontalAngle = tower.HorizontalAngle(scanner);
            this.TowerJointLength = tower.JointLength(scanner);
            this.OffsetForward = tower.OffsetForward(scanner);
        }

        /// <summary>
        /// These two are exact opposites: presets are read-only, and only Custom allows editing.
        /// </summary>
        public bool IsReadOnly => this.SelectedTowerType != TowerType.Custom;
        public bool IsCustom => this.SelectedTowerType == TowerType.Custom;

        /// <summary>
        /// The value properties store nothing themselves. They read and write ModifiedGeometry and
        /// raise a notification even when the value is unchanged.
        /// </summary>
        public double TowerHeight
        {
            get => this.ModifiedGeometry.TowerDh;
            set
            {
                this.ModifiedGeometry.TowerDh = value;
                this.OnPropertyChanged(nameof(this.TowerHeight));
            }
        }

        public double TowerJointAngle
        {
            get => this.ModifiedGeometry.TowerJointAngle;
            set
            {
                this.ModifiedGeometry.TowerJointAngle = value;
                this.OnPropertyChanged(nameof(this.TowerJointAngle));
            }
        }

        public double TowerHorizontalAngle
        {
            get => this.ModifiedGeometry.TowerHorizontalRotationAngle;
            set
            {
                this.ModifiedGeometry.TowerHorizontalRotationAngle = value;
                this.OnPropertyChanged(nameof(this.TowerHorizontalAngle));
            }
        }

        public double TowerJointLength
        {
            get => this.ModifiedGeometry.TowerJointLength;
            set
            {
                this.ModifiedGeometry.TowerJointLength = value;
                this.OnPropertyChanged(nameof(this.TowerJointLength));
            }
        }

        public double OffsetForward
        {
            get => this.ModifiedGeometry.TowerDs;
            set
            {
                this.ModifiedGeometry.TowerDs = value;
                this.OnPropertyChanged(nameof(this.OffsetForward));
            }
        }

        public ScanGeometry.TowerPosition SelectedTowerPosition
        {
            get => this.ModifiedGeometry.TowerPositionOnTrolley;
            set
            {
                if (this.ModifiedGeometry.TowerPositionOnTrolley != value)
                {
                    this.ModifiedGeometry.TowerPositionOnTrolley = value;
                    this.OnPropertyChanged(nameof(this.SelectedTowerPosition));
                }
            }
        }


        public CommandBase OkCommand
        {
            get
            {
                // The command is created on first access and then cached. It is enabled only while
                // HasErrors is false.
                return this._okCommand ??= ((CommandBase)new DelegateCommand(_ => { }, this.OkCanExecute, nameof(this.OkCommand)))
                    .ListenOnValidationErrors(this);
            }
        }

        private bool OkCanExecute(object parameter)
        {
            return !this.HasErrors;
        }

        protected override IValidator<TowerEditorViewModel> Validator()
        {
            return new TowerEditorValidator();
        }

        /// <summary>
        /// GX scanners get no High preset. All other scanner types, including unlisted ones handled
        /// by the default branch, get Standard, High and Custom.
        /// </summary>
        private static TowerType[] GetAvailableTowerTypes(ScannerType scanner)
        {
            switch (scanner)
            {
                case ScannerType.GX:
                    return new[]
                           {
                               TowerType.Standard,
                               TowerType.Custom
                           };
                case ScannerType.X:
                case ScannerType.FX:
                case ScannerType.SX:
                    return new[]
                           {
                               TowerType.Standard,
                               TowerType.High,
                               TowerType.Custom
                           };
                case ScannerType.X_Pro:
                    return new[]
                           {
                               TowerType.Standard,
                               TowerType.High,
                               TowerType.Custom
                           };
                default:
                    return new[]
                           {
                               TowerType.Standard,
                               TowerType.High,
                               TowerType.Custom
                           };
            }
        }

        /// <summary>
        /// Returns the first preset whose values exactly equal the geometry's, otherwise Custom.
        /// For example, with an SX scanner and zero joint length and angles, TowerDh 0.4 with
        /// TowerDs 0.1 gives Standard, TowerDh 1.12 with TowerDs 0.1 gives High, and TowerDh 0.41
        /// gives Custom.
        /// </summary>
        private static TowerType GuessTowerType(TowerType[] types, ScanGeometry scanGeometry)
        {
            // No editor property exposes TowerDq, so a non-zero value stops construction with an
            // exception.
            if (!scanGeometry.TowerDq.Equals(0.0))
            {
                throw new NotSupportedException("tower dq != 0");
            }

            var jointLength = scanGeometry.TowerJointLength;
            var horizontalAngle = scanGeometry.TowerHorizontalRotationAngle;
            var angle = scanGeometry.TowerJointAngle;
            // Every preset has zero joint length and zero angles, so any non-zero value among
            // these rules out all presets at once.
            if (!(jointLength.Equals(0) && horizontalAngle.Equals(0) && angle.Equals(0)))
            {
                return TowerType.Custom;
            }

            var towerHeight = scanGeometry.TowerDh;
            var offsetForward = scanGeometry.TowerDs;
            var scanner = scanGeometry.ScannerType;
            // Custom is skipped because it is the fallback, not a preset with fixed values.
            foreach (var tower in types.Where(w => w != TowerType.Custom))
            {
                var height = tower.TowerHeight(scanner);
                var offset = tower.OffsetForward(scanner);
                // The comparison uses exact double equality, so a height of 0.4000001 does not
                // match 0.4.
                if (towerHeight.Equals(height) && offsetForward.Equals(offset))
                {
                    return tower;
                }
            }

            return TowerType.Custom;
        }

        /// <summary>
        /// Builds a sample geometry for the designer: one SX device, with its angles converted from
        /// 180 degrees to radians.
        /// </summary>
        private static ScanGeometry VisualStudioDesignerGeometry()
        {
            return new ScanGeometry(new[]
                                    {
                                        new ScanGeometryDevice()
                                        {
                                            ScannerType = ScannerType.SX
                                        }
                                    })
            {
                TowerDh = 0.725,
                TowerDs = 0.17,
                TowerHorizontalRotationAngle = Angle.FromDeg(180).Rad,
                TowerJointAngle = Angle.FromDeg(180).Rad
            };
        }
    }
}

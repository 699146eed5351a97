/*
 * Drives a modal export form for a scanned cross-section: the caller fills it through
 * InitializeData (and optionally SetGeoLocation), the user completes three input panels, and the
 * OK button asks for the text export file name and the image file name before closing. Whenever a
 * complete clearance file is chosen, a BackgroundWorker renders the hybrid image from the scan
 * points and the clearance polylines, and the result is shown and stored on the export object.
 * IsComplete combines the panels' states with the worker being idle, so OK stays disabled while an
 * image is rendering. After the dialog returns OK, the caller runs Export, which fills the header
 * from the panels and writes both files.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ValraVan.Core;
using ValraVan.LiraExport;
using ValraVan.LiraExport.Image;
using ValraVan.LiraExport.Minitrack;
using ValraVan.LiraExport.Records;
using ValraVan.UI.LiraExport.Constants;
using ValraVan.UI.LiraExport.Internal;
using ZalvaVia;
using SiGraphic;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Chainage.Internal;

namespace ValraVan.UI.LiraExport
{
    public class LiraExportDialog : Form
    {
        private const string ExtensionJpg = ".jpg";
        private const string ExtensionGif = ".gif";

        private bool _isComplete;
        /// <summary>
        /// Null until InitializeData runs; Export throws while it is still null, and SetGeoLocation
        /// and UpdateHeader dereference it directly.
        /// </summary>
        private LueExport _export;
        private double _internalProfileMidStation;
        private double _halfThickness;
        private BSplineTrack _sectionTrack;
        private List<PointXYZC> _allPoints;
        /// <summary>
        /// Set when a new render is wanted while one is still running; the completion handler reads
        /// it when that run ends, whatever its result, to start the render again.
        /// </summary>
        private volatile bool _restartRequested;
        private System.ComponentModel.IContainer components;
        private GroupBox gbLiraParams;
        private GroupBox gbImage;
        private GroupBox gbTrackFiles;
        private Button btnOk;
        private Button btnCancel;
        private PictureBox pictureBox;
        private GedoTrackFilesPanel gedoTrackFilesPanel;
        private LiraExportSettingsPanel liraExportSettingsPanel1;
        private GroupBox gbProfile;
        private FileSelectionPanel fspClearance;
        private BackgroundWorker backgroundWorker;
        private ProgressBar progressBarHybridImage;

        public event EventHandler<UserInputChangedEventArgs> UserInputChanged = delegate { };

        
        public LiraExportDialog()
        {
            InitializeComponent();
            FormBorderStyle = FormBorderStyle.FixedDialog;
        }

        
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsValid
        {
            // Checks only the validity of the three panels, while IsComplete also waits for the
            // background render to finish.
            get
            {
                return gedoTrackFilesPanel.IsValid
                    && fspClearance.IsValid
                    && liraExportSettingsPanel1.IsValid;
            }
        }

        
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsComplete
        {
            get
            {
                return _isComplete;
            }

            // The OK button's Enabled state is written on every assignment, but UserInputChanged
            // is raised only when the value actually changes.
            private set
            {
                btnOk.Enabled = value;

                if (_isComplete != value)
                {

                    _isComplete = value;
                    // ReSharper disable once PossibleNullReferenceException
                    UserInputChanged(this, new UserInputChangedEventArgs(IsValid, _isComplete));
                }
            }
        }

        
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string LueFilename { get; private set; }

        
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string ImageFilename { get; private set; }

        
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public System.Drawing.Imaging.ImageFormat ImageFormat { get; private set; }

        
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public GedoTrackFilesPanel GedoTrackFilesPanel
        {
            get
            {
                return gedoTrackFilesPanel;
            }
        }

        
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public FileSelectionPanel ClearanceFilePanel
        {
            get
            {
                return fspClearance;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public LiraExportSettingsPanel LiraExportSettingsPanel
        {
            get
            {
                return liraExportSettingsPanel1;
            }
        }

        
        public void InitializeData(List<SiGeoPolyline> exportPolyLines,
            List<PointXYZC> allPoints,
            double internalProfileMidStation,
            double halfProfileThickness,
            double cant,
            double gauge,
            BSplineTrack sectionTrack)
        {
            // These values are kept for the later background render and for UpdateHeader and
            // UpdateMiniTrack, which all run after this method.
            _allPoints = allPoints;
            _internalProfileMidStation = internalProfileMidStation;
            _halfThickness = halfProfileThickness;
            _sectionTrack = sectionTrack;

            //Header
            _export = new LueExport();
            // Cant is scaled by 1000, rounded and negated, e.g. 0.105 gives -105.
            var ueberhoeh = -(int)Math.Round(cant * 1000);
            _export.Header.Ueberhoeh = ueberhoeh;

            _export.SetExportPolyLines(exportPolyLines);

            // Gauge is scaled the same way without the sign change, e.g. 1.435 gives 1435.
            var spurweite = (int)Math.Round(gauge * 1000);
            liraExportSettingsPanel1.Spurweite = spurweite;

            // The kilometre fields are taken from the start of the section (mid station minus half
            // thickness, e.g. 500 - 0.5 = 499.5; an unknown thickness gives the mid station). If a
            // track is present and can be evaluated there, its global station is used.
            if (sectionTrack != null && sectionTrack.TryEvaluateAtInternalStation(internalProfileMidStation - GetHalfThicknessSafe(), out var trackPoint))
            {
                StationDe.GetModulo100Parts(trackPoint.GlobalStation, LiraKmRecord.RoundingStyle, out var km, out var meter);
                liraExportSettingsPanel1.KmKilometer = km;
                liraExportSettingsPanel1.KmMeter = meter;
            }
            else
            {
                // Without a track, or when evaluation fails, the internal station itself is
                // treated as the global station.
                StationDe.GetModulo100Parts(new Station(internalProfileMidStation - GetHalfThicknessSafe()), LiraKmRecord.RoundingStyle, out var km, out var meter);
                liraExportSettingsPanel1.KmKilometer = km;
                liraExportSettingsPanel1.KmMeter = meter;
            }

            // Starts a render only if a clearance file is already complete; otherwise the render
            // waits for the clearance panel's change event.
            UpdateHybridImage();
        }

        
        public void SetGeoLocation(double easting, double northing, double bearingGon)
        {
            _export.Header.Y = easting;
            _export.Header.X = northing;

            // A single 400 is added to a negative bearing, so -50 becomes 350.
            if (bearingGon < 0)
            {
                // 'Wirkungsrichtung' taste sich in [0..400[ GON
                bearingGon = bearingGon + 400;
            }

            _export.Header.Wirktrg = bearingGon;
        }

        
        public void ShowValidationErrors()
        {
            // Refreshes the OK button state before the panels show their own errors.
            UpdateCompleteStatus();

            ClearanceFilePanel.ShowValidationError();
            GedoTrackFilesPanel.ShowValidationErrors();
            LiraExportSettingsPanel.ShowValidationErrors();

        }

        

        
        public void Export()
        {
            if (_export == null)
            {
                throw new InvalidOperationException("Call InitializeData first");
            }

            // IsComplete is false while a render runs, so this also refuses to export before the
            // image exists.
            if (!IsComplete)
            {
                throw new InvalidOperationException("cannot export, when user input is not complete");
            }

            if (String.IsNullOrEmpty(LueFilename))
            {
                throw new ArgumentException("invalid filename '" + LueFilename + "'", "LueFilename");
            }

            if (String.IsNullOrEmpty(ImageFilename))
            {
                throw new ArgumentException("invalid filename: '" + ImageFilename + "'", "ImageFilename");
            }

            // UpdateMiniTrack runs after UpdateHeader and may overwrite the easting, northing and
            // bearing set through SetGeoLocation.
            UpdateHeader();
            UpdateMiniTrack();
            // The text file stores only the image's file name, without its folder.
            _export.HeaderExtended.HybridBild = Path.GetFileName(ImageFilename);

            // ReSharper disable once PossibleMultipleEnumeration
            var linesWritelyLue = _export.Export(true, true);
            using (var sw = new StreamWriter(LueFilename))
            {
                // ReSharper disable once PossibleMultipleEnumeration
                foreach (string line in linesWritelyLue)
                {
                    sw.WriteLine(line);
                }

                sw.Flush();
            }

            // The image is written after the text file, using the format chosen from the extension
            // in BtnOk_Click.
            _export.HybridImage.Save(ImageFilename, ImageFormat);
        }

        

        private void GedoTrackFilesPanel_UserInputChanged(object sender, UserInputChangedEventArgs e)
        {
            UpdateCompleteStatus();
        }

        private void FspClearance_UserInputChanged(object sender, UserInputChangedEventArgs e)
        {
            // Any change of the clearance panel re-renders the image once the file selection is
            // complete.
            UpdateCompleteStatus();

            if (fspClearance.IsComplete)
            {
                UpdateHybridImage();
            }

        }

        private void LiraExportSettingsPanel1_UserInputChanged(object sender, UserInputChangedEventArgs e)
        {
            UpdateCompleteStatus();
        }

        private void BtnOk_Click(object sender, EventArgs e)
        {
            // Shows every panel's errors at once and leaves OK disabled until an input changes and
            // UpdateCompleteStatus enables it again.
            if (!IsComplete)
            {
                GedoTrackFilesPanel.ShowValidationErrors();
                ClearanceFilePanel.ShowValidationError();
                LiraExportSettingsPanel.ShowValidationErrors();

                btnOk.Enabled = false; // disable button, until user finishes input field
                return;
            }

            using (var fileDialog = new SaveFileDialog())
            {
                fileDialog.FileName = "export01.lue";
                fileDialog.Filter = "WinLUE|*.lue";
                // Cancelling either save dialog returns without setting DialogResult, so the form
                // stays open and the file names already chosen are kept.
                if (fileDialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }

                LueFilename = fileDialog.FileName;
            }

            using (var fileDialog = new SaveFileDialog())
            {
                // The image name is suggested from the stem of the chosen export file name with a
                // .jpg extension.
                fileDialog.FileName = Path.GetFileNameWithoutExtension(Path.GetFileName(LueFilename)) + ExtensionJpg;
                fileDialog.Filter = "JPG Format|*.jpg|GIF Format|*.gif";
                // The handler is attached only for this dialog's lifetime. It can cancel the OK
                // click and keep the dialog open until the name passes validation.
                fileDialog.FileOk += SaveImageFileDialog_FileOk;
                var result = fileDialog.ShowDialog(this);
                fileDialog.FileOk -= SaveImageFileDialog_FileOk;
                if (result != DialogResult.OK)
                {
                    return;
                }

                ImageFilename = fileDialog.FileName;
                // FileOk has already limited the extension to .jpg or .gif (case-insensitive), so
                // the default branch is reached only if that check was bypassed.
                switch (Path.GetExtension(ImageFilename).ToLowerInvariant())
                {
                    case ExtensionGif:
                        ImageFormat = System.Drawing.Imaging.ImageFormat.Gif;
                        break;

                    case ExtensionJpg:
                        ImageFormat = System.Drawing.Imaging.ImageFormat.Jpeg;
                        break;

                    default:
                        throw new InvalidOperationException("invalid extension");
                }
            }

            // Setting DialogResult closes the modal form. The files themselves are written later
            // by Export.
            DialogResult = DialogResult.OK;
        }

        private void SaveImageFileDialog_FileOk(object sender, System.ComponentModel.CancelEventArgs e)
        {
            var fileDialog = (SaveFileDialog)sender;
            // The check uses the file name without its folder and extension; for "12345678.jpg"
            // the stem has 8 characters and the extension .jpg passes.
            var fileName = Path.GetFileNameWithoutExtension(Path.GetFileName(fileDialog.FileName));
            var extension = Path.GetExtension(fileDialog.FileName);

            var validExtensions = new HashSet<string> { ExtensionJpg, ExtensionGif };
            if (fileName == null || // if we don't have a file name (but just a directory), skip the validation
                String.IsNullOrEmpty(extension) ||
                fileName.Length != 8 ||
                !validExtensions.Contains(extension.ToLowerInvariant()))
            {
                MessageBox.Show(
                    this,
                    "WinLUE erwartet einen Dateinamen mit genau acht Zeichen und aktzeptiert nur die Dateiendungen 'jpg' und 'gif'. " +
                        "Ein gültiger Dateiname wäre z.B. '12345678.jpg'.",
                    "Ungültiger Dateiname",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                // Cancelling FileOk keeps the save dialog open so the user can enter another name.
                e.Cancel = true;
            }
        }

        private void UpdateCompleteStatus()
        {
            // The worker's IsBusy is part of the result, so OK stays disabled until a running
            // render has completed.
            IsComplete = gedoTrackFilesPanel.IsComplete
                && fspClearance.IsComplete
                && liraExportSettingsPanel1.IsComplete
                && !backgroundWorker.IsBusy;
        }

        private void UpdateHeader()
        {
            var header = _export.Header;
            var headerExtended = _export.HeaderExtended;
            var ls = liraExportSettingsPanel1;

            // A half thickness that is NaN, infinite or negative is treated as 0, so the section
            // length below is never negative or non-finite.
            var halfThickness = GetHalfThicknessSafe();

            // Calculate the From/To stations
            Station stationVon = new Station((double)(1000 * ls.KmKilometer + ls.KmMeter), Math.Abs(ls.KmMeter) >= 100, null); // in the track chainage
            // Default end station is the start plus the full thickness, e.g. 12345.6 + 2 * 0.5 =
            // 12346.6. It is replaced below only when the chainage line can convert it.
            Station stationBis = new Station(stationVon.Value + 2 * halfThickness, stationVon.IsOverlength, null);
            if (this._sectionTrack != null && 
                this._sectionTrack.TrackSource == BSplineTrackSource.VerticalAlignment) // only compute for vertical alignment. For horizontal or cant gedo doesn't have this values.
            {
                // The refined end is computed only when the start lies on the chainage line and
                // the shifted internal station stays within the line's begin and end. Otherwise
                // the simple sum above stands.
                if (_sectionTrack.ChainageLine.Contains(stationVon))
                {
                    var internalStationVon = _sectionTrack.ChainageLine.ConvertGlobalToInternalStation(stationVon, false);
                    var internalStationBis = internalStationVon + 2 * halfThickness;

                    if (internalStationBis >= _sectionTrack.ChainageLine.InternalBeginStation &&
                        internalStationBis <= _sectionTrack.ChainageLine.InternalEndStation) // validate, if value is in the compatible domain
                    {
                        stationBis = _sectionTrack.ChainageLine.ConvertInternalToGlobalStation(internalStationBis, false);
                    }
                }
            }
            // ReSharper disable once PossibleNullReferenceException
            header.DbNr = ls.DbNr;
            header.CadisNr = 1;
            header.Strecke = ls.Strecke;
            header.RichtKz = ls.RichtKz;

            header.Km = stationVon;

            // These description fields are always written as "?", since the panels supply no
            // values for them.
            header.KnaDstNr = "?";
            header.KnaObjBz = ls.KnaObjBz;
            header.KnaBeschr = "?";

            header.KneDstNr = "?";
            header.KneObjBz = ls.KneObjBz;
            header.KneBeschr = "?";

            header.KnEntfern = ls.KnEntfern;
            header.Guete = ls.Guete;
            header.GleisNr = ls.GleisNr;
            header.StrBereich = ls.StrBereich;
            header.StrGegenst = StrGegenst.ToAscii(ls.StrGegenst);
            header.StrLue = ls.StrLue;
            header.StrLuePr = ls.StrLueProf;
            header.NlAst = ls.NlAst;
            header.DatumErst = ls.DatumErst;
            header.DatumAkt = ls.DatumErst;
            header.BearbErst = ls.BearbErst;
            header.BearbAkt = ls.BearbAkt;
            header.Auftrag = ls.Auftrag;

            header.KneDatum = ls.DatumErst;

            header.KnaKuerzel = ls.KnaKuerzel;
            header.KneKuerzel = ls.KneKuerzel;
            header.GleisCargo = ls.GleisCargo;
            header.Spurweite = ls.Spurweite;

            headerExtended.MessDatum = ls.MessDatum;
            headerExtended.KmBis = stationBis;
            // The end distance follows the same rule as the end station: start distance plus the full
            // thickness, e.g. 120 + 2 * 0.5 = 121.
            headerExtended.KnEntfBis = ls.KnEntfern + 2 * halfThickness;
        }

        private double GetHalfThicknessSafe()
        {
            // Returns 0 for NaN, infinity or a negative value, so callers can add the result
            // without further checks.
            if (Double.IsNaN(_halfThickness) || Double.IsInfinity(_halfThickness) || _halfThickness < 0)
            {
                return 0;
            }

            return _halfThickness;
        }

        private void UpdateMiniTrack()
        {

            // A missing chainage file is passed as an empty string, while the other file names are
            // passed as the panel holds them.
            IMiniTrackFactory miniTrackFactory = new MiniTrackFactory(
                gedoTrackFilesPanel.HorizontalAlignmentFile,
                gedoTrackFilesPanel.VerticalAlignmentFile,
                gedoTrackFilesPanel.CantFile,
                gedoTrackFilesPanel.ChainageFile ?? String.Empty,
                gedoTrackFilesPanel.VerticalAlignmentRefersToChainage,
                gedoTrackFilesPanel.CantRefersToChainage);

            // The mini track is built around the section's mid station, not around its start.
            _export.SetMiniTrack(miniTrackFactory, _internalProfileMidStation);
            // A NaN bearing means no usable geo location came from the mini track, so any location
            // set earlier through SetGeoLocation is kept.
            if (!Double.IsNaN(miniTrackFactory.Bearing))
            {
                // we have mini track information, use them:
                SetGeoLocation(miniTrackFactory.Easting, miniTrackFactory.Northing, miniTrackFactory.Bearing);
            }
        }

        private void UpdateHybridImage()
        {
            if (!fspClearance.IsComplete)
            {
                return;
            }


            // A running render cannot be restarted directly. It is cancelled and flagged, and
            // RunWorkerCompleted starts the new run once the worker is idle.
            if (backgroundWorker.IsBusy)
            {
                _restartRequested = true;
                backgroundWorker.CancelAsync();
                return;
            }

            // Disables OK before the render starts, so no export can use an old or missing image.
            IsComplete = false;
            progressBarHybridImage.Value = 0;
            progressBarHybridImage.Visible = true;
            backgroundWorker.RunWorkerAsync();
        }

        private void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread. Only polylines from the clearance file are kept; other
            // objects are dropped.
            var profile = ClearanceDxfReader
                .ReadObjListClearance(fspClearance.SelectedFilename)
                .OfType<SiGeoPolyline>()
                .ToList();

            // Progress is forwarded as a percentage for the progress bar, and the factory polls
            // CancellationPending so it can stop early.
            var bmp = HybridImageFactory.Create(_allPoints, profile, i => backgroundWorker.ReportProgress(i), () => backgroundWorker.CancellationPending);
            // A cancelled run reports Cancel instead of a result, so a partial bitmap never
            // reaches the completion handler.
            if (backgroundWorker.CancellationPending)
            {
                e.Cancel = true;
                return;
            }

            e.Result = bmp;
        }

        private void BackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            progressBarHybridImage.Value = e.ProgressPercentage;
        }

        private void BackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            progressBarHybridImage.Visible = false;
            // The worker is no longer busy here, so the OK button can be enabled again if the
            // panels are complete.
            UpdateCompleteStatus();

            // A pending restart wins over any result, since that result may come from an outdated
            // clearance file.
            if (_restartRequested)
            {
                _restartRequested = false;
                UpdateHybridImage();
                return;
            }

            // On failure the previous image stays in the picture box and on the export object.
            if (e.Error != null)
            {
                var msg = e.Error.ToString();
                MessageBox.Show(this, msg, "Failed to create Hybrid Image", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // A cancelled run carries no result.
            if (e.Cancelled)
            {
                return;
            }

            var bmp = e.Result as System.Drawing.Bitmap;
            if (bmp == null)
            {
                return;
            }

            // ReSharper disable once PossibleNullReferenceException
            pictureBox.Image?.Dispose();
            pictureBox.Image = bmp;
            // The same bitmap instance is shared by the picture box and the export object, and
            // Export later saves this instance.
            _export.HybridImage = bmp;
        }

        /// <summary>
        /// Component Designer generated Code
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only the components container is disposed here; the child controls are disposed by
            // the base Form.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.gbLiraParams = new System.Windows.Forms.GroupBox();
            this.liraExportSettingsPanel1 = new ValraVan.UI.LiraExport.Internal.LiraExportSettingsPanel();
            this.gbImage = new System.Windows.Forms.GroupBox();
            this.progressBarHybridImage = new System.Windows.Forms.ProgressBar();
            this.pictureBox = new System.Windows.Forms.PictureBox();
            this.gbTrackFiles = new System.Windows.Forms.GroupBox();
            this.gedoTrackFilesPanel = new ValraVan.UI.LiraExport.Internal.GedoTrackFilesPanel();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOk = new System.Windows.Forms.Button();
            this.gbProfile = new System.Windows.Forms.GroupBox();
            this.fspClearance = new ValraVan.UI.LiraExport.Internal.FileSelectionPanel();
            this.backgroundWorker = new System.ComponentModel.BackgroundWorker();
            this.gbLiraParams.SuspendLayout();
            this.gbImage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).BeginInit();
            this.gbTrackFiles.SuspendLayout();
            this.gbProfile.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbLiraParams
            // 
            this.gbLiraParams.Controls.Add(this.liraExportSettingsPanel1);
            this.gbLiraParams.Location = new System.Drawing.Point(10, 271);
            this.gbLiraParams.Name = "gbLiraParams";
            this.gbLiraParams.Size = new System.Drawing.Size(743, 344);
            this.gbLiraParams.TabIndex = 2;
            this.gbLiraParams.TabStop = false;
            this.gbLiraParams.Text = "LIRA Parameter";
            // 
            // liraExportSettingsPanel1
            // 
            this.liraExportSettingsPanel1.AutoSize = true;
            this.liraExportSettingsPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.liraExportSettingsPanel1.IsStrictChecking = true;
            this.liraExportSettingsPanel1.Location = new System.Drawing.Point(3, 16);
            this.liraExportSettingsPanel1.Name = "liraExportSettingsPanel1";
            this.liraExportSettingsPanel1.ShowCant = true;
            this.liraExportSettingsPanel1.ShowGage = true;
            this.liraExportSettingsPanel1.Size = new System.Drawing.Size(737, 325);
            this.liraExportSettingsPanel1.TabIndex = 0;
            this.liraExportSettingsPanel1.UserInputChanged += new System.EventHandler<ValraVan.Core.UserInputChangedEventArgs>(this.LiraExportSettingsPanel1_UserInputChanged);
            // 
            // gbImage
            // 
            this.gbImage.Controls.Add(this.progressBarHybridImage);
            this.gbImage.Controls.Add(this.pictureBox);
            this.gbImage.Location = new System.Drawing.Point(508, 10);
            this.gbImage.Name = "gbImage";
            this.gbImage.Size = new System.Drawing.Size(242, 255);
            this.gbImage.TabIndex = 0;
            this.gbImage.TabStop = false;
            this.gbImage.Text = "Hybridbild";
            // 
            // progressBarHybridImage
            // 
            this.progressBarHybridImage.Location = new System.Drawing.Point(8, 21);
            this.progressBarHybridImage.Name = "progressBarHybridImage";
            this.progressBarHybridImage.Size = new System.Drawing.Size(226, 22);
            this.progressBarHybridImage.TabIndex = 1;
            this.progressBarHybridImage.Visible = false;
            // 
            // pictureBox
            // 
            this.pictureBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pictureBox.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.pictureBox.Location = new System.Drawing.Point(3, 16);
            this.pictureBox.Name = "pictureBox";
            this.pictureBox.Size = new System.Drawing.Size(236, 236);
            this.pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox.TabIndex = 0;
            this.pictureBox.TabStop = false;
            // 
            // gbTrackFiles
            // 
            this.gbTrackFiles.Controls.Add(this.gedoTrackFilesPanel);
            this.gbTrackFiles.Location = new System.Drawing.Point(10, 10);
            this.gbTrackFiles.Name = "gbTrackFiles";
            this.gbTrackFiles.Size = new System.Drawing.Size(492, 188);
            this.gbTrackFiles.TabIndex = 1;
            this.gbTrackFiles.TabStop = false;
            this.gbTrackFiles.Text = "Solltrasse";
            // 
            // gedoTrackFilesPanel
            // 
            this.gedoTrackFilesPanel.CantFile = "";
            this.gedoTrackFilesPanel.CantRefersToChainage = false;
            this.gedoTrackFilesPanel.ChainageFile = "";
            this.gedoTrackFilesPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gedoTrackFilesPanel.HorizontalAlignmentFile = "";
            this.gedoTrackFilesPanel.IsStrictChecking = true;
            this.gedoTrackFilesPanel.Location = new System.Drawing.Point(3, 16);
            this.gedoTrackFilesPanel.MinimumSize = new System.Drawing.Size(434, 167);
            this.gedoTrackFilesPanel.Name = "gedoTrackFilesPanel";
            this.gedoTrackFilesPanel.Size = new System.Drawing.Size(486, 169);
            this.gedoTrackFilesPanel.TabIndex = 0;
            this.gedoTrackFilesPanel.VerticalAlignmentFile = "";
            this.gedoTrackFilesPanel.VerticalAlignmentRefersToChainage = false;
            this.gedoTrackFilesPanel.UserInputChanged += new System.EventHandler<ValraVan.Core.UserInputChangedEventArgs>(this.GedoTrackFilesPanel_UserInputChanged);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.btnCancel.Location = new System.Drawing.Point(679, 625);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 0;
            this.btnCancel.Text = "Abbrechen";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnOk
            // 
            this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOk.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.btnOk.Location = new System.Drawing.Point(598, 625);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 1;
            this.btnOk.Text = "OK";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.BtnOk_Click);
            // 
            // gbProfile
            // 
            this.gbProfile.Controls.Add(this.fspClearance);
            this.gbProfile.Location = new System.Drawing.Point(10, 207);
            this.gbProfile.Name = "gbProfile";
            this.gbProfile.Size = new System.Drawing.Size(489, 58);
            this.gbProfile.TabIndex = 3;
            this.gbProfile.TabStop = false;
            this.gbProfile.Text = "Lichtraum";
            // 
            // fspClearance
            // 
            this.fspClearance.Dock = System.Windows.Forms.DockStyle.Fill;
            this.fspClearance.FileFilter = "|*.dxf";
            this.fspClearance.IsRequired = false;
            this.fspClearance.LabelText = "Profil";
            this.fspClearance.LabelWidth = 80;
            this.fspClearance.Location = new System.Drawing.Point(3, 16);
            this.fspClearance.Margin = new System.Windows.Forms.Padding(0);
            this.fspClearance.Name = "fspClearance";
            this.fspClearance.SelectedFilename = "";
            this.fspClearance.Size = new System.Drawing.Size(483, 39);
            this.fspClearance.TabIndex = 0;
            this.fspClearance.UserInputChanged += new System.EventHandler<ValraVan.Core.UserInputChangedEventArgs>(this.FspClearance_UserInputChanged);
            // 
            // backgroundWorker
            // 
            this.backgroundWorker.WorkerReportsProgress = true;
            this.backgroundWorker.WorkerSupportsCancellation = true;
            this.backgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.BackgroundWorker_DoWork);
            this.backgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.BackgroundWorker_RunWorkerCompleted);
            this.backgroundWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.BackgroundWorker_ProgressChanged);
            // 
            // LiraExportDialog
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(766, 660);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.gbTrackFiles);
            this.Controls.Add(this.gbProfile);
            this.Controls.Add(this.gbImage);
            this.Controls.Add(this.gbLiraParams);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LiraExportDialog";
            this.Text = "LIRA Export";
            this.gbLiraParams.ResumeLayout(false);
            this.gbLiraParams.PerformLayout();
            this.gbImage.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).EndInit();
            this.gbTrackFiles.ResumeLayout(false);
            this.gbProfile.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

    }
}

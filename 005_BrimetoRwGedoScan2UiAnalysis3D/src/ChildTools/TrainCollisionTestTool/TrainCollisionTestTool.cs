/*
 * Tests, at the current camera position on the primary track, whether the clearance envelope on
 * the reference track overlaps the one on a chosen compared track, and caches OpenGL vertex arrays
 * so the 3D view can draw the section markers, both envelopes and the overlap. Changes of track,
 * profile or position run CalculateCollision, which stores the result in CurrentTrainCollision.
 * UpdateClearanceVertices then maps the 2D profile points into 3D using the track frame at that
 * position. Draw only reads the cached arrays on each frame. Status doubles as a busy flag that
 * stops recalculation while asynchronous work runs, and CalculateCollision must run before
 * UpdateClearanceVertices because the latter reads its result.
 */
using log4net;
using SharpGL;
using SharpGL.Enumerations;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media;
using Brimeto.Rw.Core.ClearanceProfiles;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;
using Brimeto.Rw.GedoScan2.Core;
using Brimeto.Rw.GedoScan2.Core.TrainCollisionTest;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrainCollisionTestTool.Commands;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.Core.Avalon;
using Brimeto.Rw.GedoScan2.Ui.Core.Controls.ClearanceProfileSelection;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.Core.Settings;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.SdeViewer;
using Brimeto.Rw.Wpf.SdeViewer.Objects;
using ColorSettings = Brimeto.Rw.GedoScan2.Ui.Core.Settings.ColorSettings;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrainCollisionTestTool
{
	/// <summary>
	/// Tool class implementation for train collision test
	/// </summary>
	public class TrainCollisionTestTool : AvalonToolBase, IAnalysisAvalonTool, IAppSettingsAware, ISettingsAware, IOpenGlObject
	{
		#region Constants

		/// <summary>
		/// The same id names the docked content and the logger.
		/// </summary>
		private const string AvalonContentId = nameof(TrainCollisionTestTool);

		private static readonly ILog Logger = LogManager.GetLogger(AvalonContentId);

		#endregion

		#region Fields

		/// <summary>
		/// Used to recentre the camera on a chainage and handed to the save command.
		/// </summary>
		private readonly PointCloud3DViewModel _pointCloud3DViewModel;

		private AsyncCommandBase _runTrainCollisionTestCommand;
		private CommandBase _collisionToolCancelCommand;
		private CommandBase _saveTrainCollisionCommand;
		private CommandBase _exportCollisionsToCsvCommand;
		private CommandBase _clearCollisionsCommand;
		private BSplineTrack _referenceTrack;
		private ILinkedTrack _comparedTrack;
		private int _progress;
		private CollisionStatus _status;

		/// <summary>
		/// Six points forming two marker triangles, one at the start and one at the end of the
		/// station range. They are preallocated so Draw can iterate before any range exists, and
		/// UpdateVertices swaps in new arrays once a range is known.
		/// </summary>
		private readonly double[][] _triangleVertices = new double[][]
		{
			new double[3],
			new double[3],
			new double[3],
			new double[3],
			new double[3],
			new double[3]
		};

		private Color _referenceTrackClearanceColor;
		private Color _comparedTrackClearanceColor;
		private Color _collisionColor;
		private bool _polygonError;
		private ITrackInfo _cameraStation;

		/// <summary>
		/// Depth test applied before the envelopes are drawn, read from the application settings.
		/// </summary>
		private DepthFunction _openGlDepthFunc;
		/// <summary>
		/// Cached envelope and overlap vertices in world space. A null means nothing to draw, and
		/// Draw stops at the first null it meets.
		/// </summary>
		private double[][] _referenceClearanceVertices;
		private double[][] _referenceClearanceDynVertices;
		private double[][] _comparedClearanceVertices;
		/// <summary>
		/// One three-vertex array per triangle of the intersection polygons.
		/// </summary>
		private double[][][] _collisionVertices;

		private TrainCollisionTestResultItem _currentTrainCollision;

		#endregion

		#region Constructor

		public TrainCollisionTestTool(PointCloud3DViewModel pointCloud3DViewModel) : base(AvalonContentId)
		{
			_pointCloud3DViewModel = pointCloud3DViewModel;

			// TrainCollisions is already built by its initializer, so clearing here resets
			// progress and raises a reset event from a known empty state.
			ClearCollisionCommandExecute();

			StationRange = new TrainCollisionStationRange();

			_status = CollisionStatus.Completed;

			// Both selections report into the same Progress property, so the shared bar shows
			// whichever selection reported last.
			ReferenceTrackClearanceSelection = ClearanceProfileSelectionViewModel.CreateFor3DAnalysis(() => ActiveAnalysis, new Progress<int>(i => Progress = i));
			ReferenceTrackClearanceSelection.SelectedClearanceProfileChanged += OnSelectedClearanceProfileChanged;
			ReferenceTrackClearanceSelection.SelectedDynamicClearanceProfileChanged += OnSelectedClearanceProfileChanged;

			// While a dynamic clearance is being computed, Status turns IsBusy true, which blocks
			// recalculation on camera moves until completion.
			ReferenceTrackClearanceSelection.DynamicClearanceCalculationStarted += (_, _) => Status = CollisionStatus.Calculate;
			ReferenceTrackClearanceSelection.DynamicClearanceCalculationCompleted +=
				(_, _) => Status = CollisionStatus.Completed;

			ComparedTrackClearanceSelection = ClearanceProfileSelectionViewModel.CreateFor3DAnalysis(() => ActiveAnalysis, new Progress<int>(i => Progress = i));
			ComparedTrackClearanceSelection.SelectedClearanceProfileChanged += OnSelectedClearanceProfileChanged;
			ComparedTrackClearanceSelection.SelectedDynamicClearanceProfileChanged += OnSelectedClearanceProfileChanged;

			ComparedTrackClearanceSelection.DynamicClearanceCalculationStarted += (_, _) => Status = CollisionStatus.Calculate;
			ComparedTrackClearanceSelection.DynamicClearanceCalculationCompleted += (_, _) => Status = CollisionStatus.Completed;

			// The setting is stored as a number and cast to the SharpGL depth enumeration.
			_openGlDepthFunc = (DepthFunction)AppSettings.Default.RenderingDepthFunc;

			AppSettings.Register(this);
			// A new range moves the start and end markers, so the marker vertices are rebuilt.
			StationRange.StationRangeChanged += (_, _) => UpdateVertices();

			((ISettingsAware)this).OnSettingsChanged<ColorSettings>(ColorSettings.Instance);
			// The colour fields were filled from the current instance just above, so Draw has
			// colours before any later notification arrives.
			ColorSettings.Register(this);
		}

		#endregion

		#region Properties

		public TrainCollisionStationRange StationRange { get; }

		public ObservableCollection<TrainCollisionTestResultItem> TrainCollisions { get; } = new ObservableCollection<TrainCollisionTestResultItem>();
		public ObservableCollection<ILinkedTrack> ComparedTracks { get; } = new ObservableCollection<ILinkedTrack>();

		public ClearanceProfileSelectionViewModel ReferenceTrackClearanceSelection { get; }
		public ClearanceProfileSelectionViewModel ComparedTrackClearanceSelection { get; }

		/// <summary>
		/// The setter order matters. It clears old results, points the selection at the new track,
		/// recomputes the range, recentres the camera at the range start and rebuilds the markers.
		/// Only then does it either hide the tool for a null track or refill the compared tracks,
		/// which triggers a new calculation.
		/// </summary>
		public BSplineTrack ReferenceTrack
		{
			get => _referenceTrack;
			private set
			{
				_referenceTrack = value;
				OnPropertyChanged();

				ClearCollisionCommandExecute();
				ReferenceTrackClearanceSelection.CurrentTrack = value;

				StationRange.UpdateTracks(value, ComparedTrack?.Track);
				// The camera station falls back to the range start until the next position event
				// arrives.
				_cameraStation = StationRange.StartInfo;

				if (_cameraStation != null)
				{
					_pointCloud3DViewModel.CenterOnLocalChainage(_cameraStation.LocalStation);
				}

				UpdateVertices();

				if (value == null)
				{
					IsVisible = false;
					return;
				}

				UpdateLinkedTracks();
			}
		}

		/// <summary>
		/// The calculation runs before UpdateVertices, so the vertex rebuild inside it sees the new
		/// CurrentTrainCollision.
		/// </summary>
		public ILinkedTrack ComparedTrack
		{
			get => _comparedTrack;
			set
			{
				_comparedTrack = value;
				OnPropertyChanged();
				ClearCollisionCommandExecute();

				ComparedTrackClearanceSelection.CurrentTrack = value?.Track;
				StationRange.UpdateTracks(ReferenceTrack, value?.Track);

				CalculateCollision(_cameraStation);
				UpdateVertices();
			}
		}

		/// <summary>
		/// These read StationRange.StartInfo and EndInfo directly, so they need a range with both
		/// ends set.
		/// </summary>
		public double InternalStartStation => StationRange.StartInfo.InternalStation;
		public double InternalEndStation => StationRange.EndInfo.InternalStation;

		public TrainCollisionTestResultItem CurrentTrainCollision
		{
			get => _currentTrainCollision;
			set
			{
				if (_currentTrainCollision != value)
				{
					_currentTrainCollision = value;
					OnPropertyChanged();
				}
			}
		}

		public bool IsBusy => Status != CollisionStatus.Completed;

		/// <summary>
		/// A change also re-queries the cancel command, because whether it can run depends on
		/// IsBusy.
		/// </summary>
		public CollisionStatus Status
		{
			get => _status;
			set
			{
				if (_status != value)
				{
					Logger.Info("Status " + value);

					_status = value;
					OnPropertyChanged();
					OnPropertyChanged(nameof(IsBusy));
					CollisionToolCancelCommand.RaiseCanExecuteChanged();
				}
			}
		}

		#region Progress Reporting

		/// <summary>
		/// Zero is the value after clearing, so a reset or not-yet-reporting run shows an
		/// indeterminate bar.
		/// </summary>
		public bool IsIndeterminate => Progress <= 0;

		public int Progress
		{
			get => _progress;
			set
			{
				if (_progress == value)
				{
					return;
				}

				_progress = value;
				OnPropertyChanged();
				OnPropertyChanged(nameof(IsIndeterminate));
			}
		}

		#endregion

		public bool PolygonError
		{
			get => _polygonError;
			set
			{
				if (value == _polygonError)
				{
					return;
				}

				_polygonError = value;
				OnPropertyChanged();
			}
		}

		public IAnalysis3D ActiveAnalysis { get; set; }

		#endregion

		#region Commands

		/// <summary>
		/// Commands are created lazily on first access and reused afterwards.
		/// </summary>
		public AsyncCommandBase RunTrainCollisionTestCommand => _runTrainCollisionTestCommand ??= new RunTrainCollisionTestCommand(this);

		/// <summary>
		/// The cancel command is given the whole set of cancellable asynchronous commands described
		/// below.
		/// </summary>
		public CommandBase CollisionToolCancelCommand => _collisionToolCancelCommand ??= new CancelAsyncCommand(CancellableCommands);

		public CommandBase SaveTrainCollisionCommand => _saveTrainCollisionCommand ??= new SaveTrainCollisionCommand(this, _pointCloud3DViewModel);

		public CommandBase ExportCollisionsToCsvCommand => _exportCollisionsToCsvCommand ??= new ExportTrainCollisionsToCsvCommand(this);

		public ICommand ClearCollisionsCommand => _clearCollisionsCommand ??=
			new DelegateCommand(ClearCollisionCommandExecute, ClearCollisionCommandCanExecute, nameof(ClearCollisionsCommand))
				.ListenOn(this, vm => vm.TrainCollisions);

		#region Command Implementation

		private bool ClearCollisionCommandCanExecute(object parameter)
		{
			return true;
		}

		/// <summary>
		/// Called from the constructor, the track setters and profile changes. The parameter exists
		/// only to fit the command delegate.
		/// </summary>
		internal void ClearCollisionCommandExecute(object parameter = null)
		{
			TrainCollisions.Clear();
			RaiseTrainCollisionsChanged(TrainCollisionsChangedEventArgs.ResetAll());

			Progress = 0;
		}

		#endregion

		#endregion

		#region Events

		/// <summary>
		/// The commands which may be called asynchronously and should be cancellable.
		/// </summary>
		private IEnumerable<AsyncCommandBase> CancellableCommands
		{
			// This is an iterator, so each enumeration fetches the commands afresh, covering the
			// run command and the profile-loading commands of both selections.
			get
			{
				yield return RunTrainCollisionTestCommand;
				yield return ReferenceTrackClearanceSelection.LoadNorraviaDynamicClearanceCommand;
				yield return ReferenceTrackClearanceSelection.LoadCustomFunctionClearanceCommand;
				yield return ReferenceTrackClearanceSelection.SelectWagonCompositionsCommand;
				yield return ComparedTrackClearanceSelection.LoadNorraviaDynamicClearanceCommand;
				yield return ComparedTrackClearanceSelection.LoadCustomFunctionClearanceCommand;
				yield return ComparedTrackClearanceSelection.SelectWagonCompositionsCommand;
			}
		}

		internal event EventHandler<TrainCollisionsChangedEventArgs> TrainCollisionsChanged;

		internal void RaiseTrainCollisionsChanged(TrainCollisionsChangedEventArgs args)
		{
			// Subscribers always receive arguments, because null is rejected before logging.
			ArgumentNullException.ThrowIfNull(args);

			Logger.DebugFormat("TrainCollisionsChanged: {0}", args);

			TrainCollisionsChanged?.Invoke(this, args);
		}

		#endregion

		#region Methods

		public ValueTask OnProjectLoadedAsync(GedoScan2Project project)
		{
			Logger.Info("Loading Project...");

			ReferenceTrackClearanceSelection.Initialize();
			ComparedTrackClearanceSelection.Initialize();

			return ValueTask.CompletedTask;
		}

		/// <summary>
		/// Only the run command is cancelled, and the wait is capped at 2000. If the tool is still
		/// busy, the thrown exception is caught and logged, so the selections are not cleared in
		/// that case.
		/// </summary>
		public async ValueTask OnProjectClosingAsync()
		{
			try
			{
				if (IsBusy)
				{
					Logger.Warn($"Project is closing while train collision tool is busy ({Status} @ {Progress}%)... trying to abort before database gets disposed");
					// The continuation resumes on the captured context before the selections are
					// cleared.
					await RunTrainCollisionTestCommand.CancelAndWaitAsync(2000).ConfigureAwait(true);
				}

				if (IsBusy)
				{
					throw new InvalidOperationException("Failed to cancel train collision test while project is closing");
				}

				ReferenceTrackClearanceSelection.Clear();
				ComparedTrackClearanceSelection.Clear();
			}
			catch (Exception e)
			{
				Logger.Error("Failed to cancel train collision test while project is closing: " + e);
			}
		}

		/// <summary>
		/// Nothing happens while busy or without a position. Setting ReferenceTrack refreshes the
		/// compared tracks first, then the collision and envelopes are computed for the given
		/// position.
		/// </summary>
		public ValueTask OnToolActivatedAsync(IAnalysis3D activeAnalysis, ITrackInfo trackInfo, CameraChangedEventArgs cameraOrientation)
		{
			if (!IsBusy && trackInfo != null)
			{
				ReferenceTrack = ActiveAnalysis.PrimaryTrack.Track;

				CalculateCollision(trackInfo);
				UpdateClearanceVertices(trackInfo);
			}

			return ValueTask.CompletedTask;
		}

		public ValueTask OnPrimaryTrackPositionChangedAsync(object sender, ITrackInfo trackInfo)
		{
			// The position is stored even while busy, so the next recalculation uses the latest
			// camera station.
			_cameraStation = trackInfo;

			if (!IsBusy && trackInfo != null)
			{
				CalculateCollision(trackInfo);
				UpdateClearanceVertices(trackInfo);
			}

			return ValueTask.CompletedTask;
		}

		public ValueTask OnPrimaryTrackChangedAsync(ILinkedTrack primaryTrack)
		{
			ReferenceTrack = primaryTrack.Track;

			return ValueTask.CompletedTask;
		}

		/// <summary>
		/// The reference envelope is refreshed even when no comparison is possible. The guard
		/// requires each side to have a static or dynamic profile, because CalculateCollision reads
		/// the Points of whichever one it picks.
		/// </summary>
		private void OnSelectedClearanceProfileChanged(object sender, EventArgs e)
		{
			ClearCollisionCommandExecute();

			CurrentTrainCollision = null;
			UpdateVertices();

			if (ReferenceTrack is null || ComparedTrack is null ||
			    ReferenceTrackClearanceSelection.SelectedClearanceProfile is null && ReferenceTrackClearanceSelection.SelectedDynamicClearanceProfile is null ||
				ComparedTrackClearanceSelection.SelectedClearanceProfile is null && ComparedTrackClearanceSelection.SelectedDynamicClearanceProfile is null)
			{
				return;
			}

			CalculateCollision(_cameraStation);
			UpdateClearanceVertices(_cameraStation);
		}


		/// <summary>
		/// A null argument keeps the current depth function.
		/// </summary>
		public void OnSettingsChanged(AppSettings settings)
		{
			if (settings != null)
			{
				_openGlDepthFunc = (DepthFunction)settings.RenderingDepthFunc;
			}
		}

		/// <summary>
		/// Drawing proceeds in layers and stops at the first missing layer. Without a reference
		/// envelope, neither the compared envelope nor the overlap is drawn, and without a compared
		/// envelope the overlap is skipped.
		/// </summary>
		public void Draw(OpenGL gl, Point3D cameraOffset)
		{
			if (!IsVisible || gl == null)
			{
				return;
			}

			gl.LineWidth(1);

			// measured section
			gl.Color((byte)255, (byte)100, (byte)0, (byte)127);
			gl.PolygonMode(FaceMode.FrontAndBack, PolygonMode.Filled);

			// The section is drawn twice: first as semi-transparent filled triangles with alpha
			// 127, then as outlines in the clearance colour.
			gl.Begin(OpenGL.GL_TRIANGLES);
			foreach (double[] vertex in _triangleVertices)
			{
				gl.Vertex(vertex, cameraOffset);
			}
			gl.End();

			// outline of measured section
			gl.Color(_referenceTrackClearanceColor);
			gl.PolygonMode(FaceMode.FrontAndBack, PolygonMode.Lines);

			gl.Begin(OpenGL.GL_TRIANGLES);
			foreach (double[] vertex in _triangleVertices)
			{
				gl.Vertex(vertex, cameraOffset);
			}
			gl.End();

			// clearance vertices of refrence train
			gl.DepthFunc(_openGlDepthFunc);
			// When both profiles exist, the dynamic envelope takes precedence over the static one.
			if (_referenceClearanceDynVertices != null)
			{
				gl.Begin(OpenGL.GL_LINE_LOOP);
				foreach (double[] profilePoint in _referenceClearanceDynVertices)
				{
					gl.Vertex(profilePoint, cameraOffset);
				}
			}
			else if (_referenceClearanceVertices != null)
			{
				gl.Begin(OpenGL.GL_LINE_LOOP);
				foreach (double[] profilePoint in _referenceClearanceVertices)
				{
					gl.Vertex(profilePoint, cameraOffset);
				}
			}
			else
			{
				return;
			}

			gl.End();


			// clearance vertices of compared train
			gl.Color(_comparedTrackClearanceColor);
			gl.DepthFunc(_openGlDepthFunc);

			// The field is read once, so the null check and the loop use the same array.
			var comparedClearanceVertices = _comparedClearanceVertices;
			if (comparedClearanceVertices == null)
			{
				return;
			}

			gl.Begin(OpenGL.GL_LINE_LOOP);

			foreach (double[] vertex in comparedClearanceVertices)
			{
				gl.Vertex(vertex, cameraOffset);
			}

			gl.End();

			// collision polygons
			var collisionVertices = _collisionVertices;
			if (collisionVertices == null)
			{
				return;
			}
			gl.PolygonMode(FaceMode.FrontAndBack, PolygonMode.Filled);
			gl.Color(_collisionColor);

			// Each entry is a single triangle from SetCollisionVertices, so a three-vertex fan
			// draws exactly that triangle.
			foreach (double[][] polygon in collisionVertices)
			{
				gl.Begin(OpenGL.GL_TRIANGLE_FAN);

				foreach (double[] vertex in polygon)
				{
					gl.Vertex(vertex, cameraOffset);
				}

				gl.End();
			}
		}

		/// <summary>
		/// Updates a list of all linked compared tracks and sets the first one as compared track.
		/// </summary>
		public void UpdateLinkedTracks()
		{
			ComparedTracks.Clear();

			// Where is lazy, so the filter runs when the loop below enumerates it. A null analysis
			// leaves the list empty.
			var comparedTracks = ActiveAnalysis?.LinkedTracks.Where(t => !t.IsPrimaryTrack);
			if (comparedTracks == null)
			{
				return;
			}

			// Only one track available?
			if (ActiveAnalysis?.LinkedTracks.Count() < 2)
			{
				IsVisible = false;
				return;
			}

			foreach (var track in comparedTracks)
			{
				ComparedTracks.Add(track);
			}

			// Assigning ComparedTrack triggers a collision calculation through its setter.
			ComparedTrack = ComparedTracks.FirstOrDefault();
		}

		/// <summary> Updates the pre-computed vertices for the trainset-polygon in the 3D view </summary>
		private void UpdateVertices()
		{
			// Each marker triangle spans both inner rail edges, and its apex sits 0.3 gauges from
			// the track centre toward the inside of the range. For example, a gauge of 1.435 puts
			// the apex 0.4305 along the forward direction at the start and the same distance
			// backward at the end.
			var startInfo = StationRange.StartInfo;
			var endInfo = StationRange.EndInfo;

			if (startInfo == null || endInfo == null)
			{
				// reset visible polygon
				foreach (double[] vertex in _triangleVertices)
				{
					// Setting every point to the origin collapses both triangles, so nothing
					// visible is drawn.
					vertex[0] = vertex[1] = vertex[2] = 0;
				}

				return;
			}

			// update visible polygon
			_triangleVertices[0] = startInfo.LeftRailAtInnerEdge.ToArray();
			_triangleVertices[1] = startInfo.RightRailAtInnerEdge.ToArray();
			var point = startInfo.TrackCenter + (0.3 * startInfo.Gauge * startInfo.DirectionForward);
			_triangleVertices[2] = point.ToArray();

			_triangleVertices[3] = endInfo.LeftRailAtInnerEdge.ToArray();
			_triangleVertices[4] = endInfo.RightRailAtInnerEdge.ToArray();
			point = endInfo.TrackCenter - (0.3 * endInfo.Gauge * endInfo.DirectionForward);
			_triangleVertices[5] = point.ToArray();

			// The envelopes follow the camera station, falling back to the range start.
			UpdateClearanceVertices(_cameraStation ?? startInfo);
		}

		/// <summary>
		/// Both reference arrays are built, and Draw prefers the dynamic one. The dynamic profile
		/// is linearised for the local station of the position.
		/// </summary>
		private void UpdateClearanceVertices(ITrackInfo fromInfo)
		{
			IClearanceProfile referenceClearance = ReferenceTrackClearanceSelection.SelectedClearanceProfile;
			_referenceClearanceVertices = referenceClearance != null ? ProfileToOpenGlVertices(referenceClearance.Linearized, fromInfo) : null;

			IDynamicClearanceProfile referenceDynamicClearance = ReferenceTrackClearanceSelection.SelectedDynamicClearanceProfile;
			_referenceClearanceDynVertices = referenceDynamicClearance != null && fromInfo != null ? ProfileToOpenGlVertices(referenceDynamicClearance.GetLinearizedProfileForRendering(fromInfo.LocalStation), fromInfo) : null;

			if (CurrentTrainCollision is null)
			{
				Logger.Info("No collision");
				_comparedClearanceVertices = null;
				_collisionVertices = null;

				return;
			}

			// The compared envelope comes from the collision result, not from the compared
			// selection, so it appears only after CalculateCollision has produced a result.
			_comparedClearanceVertices = CurrentTrainCollision is { ComparedProfile: not null } ? ProfileToOpenGlVertices(CurrentTrainCollision.ComparedProfile, fromInfo) : null;

			// Null polygons in the result are dropped. An empty remainder means the envelopes were
			// found not to overlap.
			var polygons = CurrentTrainCollision.IntersectionPolygons.Where(p => p is not null).ToArray();
			if (polygons.Length > 0)
			{
				SetCollisionVertices(polygons, fromInfo);
				return;
			}

			_collisionVertices = null;
		}

		/// <summary>
		/// Each polygon is triangulated into a flat index list, which is consumed three at a time.
		/// For example, six indices yield two triangles. Each triangle's 2D points are then mapped
		/// into 3D at the given position, and complex polygons are logged and skipped.
		/// </summary>
		private void SetCollisionVertices(Polygon2D[] polygons, ITrackInfo fromInfo)
		{
			var triaPolygons = new List<double[][]>();

			foreach (var polygon in polygons)
			{
				if (polygon.PolygonType == Polygon2D.Type.ComplexPolygon)
				{
					Logger.Error("Complex polygons are skipped");
					continue;
				}

				var triangleIndices = polygon.Triangulate().ToArray();

				for (int i = 0; i < triangleIndices.Length; i += 3)
				{
					var triaIndices = triangleIndices.Skip(i).Take(3).ToArray();
					var triaPolygon = TrainCollisionTestResultItem.ConvertPoint2DArrayToDoubleArray(new[]
					{
						polygon.Vertices[triaIndices[0]],
						polygon.Vertices[triaIndices[1]],
						polygon.Vertices[triaIndices[2]]
					});

					triaPolygons.Add(ProfileToOpenGlVertices(triaPolygon, fromInfo));
				}
			}

			_collisionVertices = triaPolygons.ToArray();
		}

		/// <summary>
		/// Calculates a collision of the <see cref="ReferenceTrack"/> and  the <see cref="ComparedTrack"/>
		/// </summary>
		/// <param name="info">Local track info</param>
		private void CalculateCollision(ITrackInfo info)
		{
			// The previous result is cleared first, so a short profile, an empty result or an
			// exception leaves CurrentTrainCollision null and the overlap hidden.
			CurrentTrainCollision = null;

			if (info == null || ReferenceTrack == null || ComparedTrack == null)
			{
				return;
			}

			// A dynamic profile, when selected, overrides the static one on each side.
			var referenceClearance = ReferenceTrackClearanceSelection.SelectedDynamicClearanceProfile ?? ReferenceTrackClearanceSelection.SelectedClearanceProfile;
			var comparedClearanceprofile = ComparedTrackClearanceSelection.SelectedDynamicClearanceProfile ?? ComparedTrackClearanceSelection.SelectedClearanceProfile;

			// A profile with fewer than three points cannot enclose an area, so no test is run.
			if (referenceClearance == null || comparedClearanceprofile == null ||
			    referenceClearance.Points.Length < 3 || comparedClearanceprofile.Points.Length < 3)
			{
				return;
			}

			var trainCollisionTest = new TrainCollisionTest(ReferenceTrack, ComparedTrack.Track, referenceClearance, comparedClearanceprofile);

			try
			{
				PolygonError = false;

				// The test is evaluated at the internal station of the given position.
				var testResult = trainCollisionTest.CalculateCollision(info.InternalStation);
				if (testResult != null)
				{
					CurrentTrainCollision = testResult;
				}
			}
			catch (ArgumentException e)
			{
				// The parameter name is compared case-insensitively to choose a specific log
				// message for direction or closed-polygon problems.
				if (e.ParamName != null && e.ParamName.ToLower().Equals("direction"))
				{
					Logger.Error("Clearance profiles have not the same direction: " + e);
				}
				else if (e.ParamName != null && e.ParamName.ToLower().Equals("closed"))
				{
					Logger.Error("Clearance profiles are closed polygons: " + e);
				}
				else
				{
					Logger.Error(e);
				}
			}
			catch (Exception e)
			{
				Logger.Error(e);
			}
		}

		/// <summary>
		/// Each profile point holds a lateral and a vertical offset. It becomes trackCenter + right
		/// * DirectionRight + up * DirectionUpwards. For example, the point (1, 2) lies one unit
		/// right and two units up from the track centre. Without track info the method returns
		/// null, which Draw treats as nothing to draw.
		/// </summary>
		private static double[][] ProfileToOpenGlVertices(double[][] profilePoints, ILocalTrackInfo trackInfo)
		{
			if (trackInfo == null)
			{
				return null;
			}

			int numArrayRows = profilePoints.Length;
			var doubles = new List<double[]>(numArrayRows);

			var trackCenter = trackInfo.TrackCenter;
			var directionRight = trackInfo.DirectionRight;
			var directionUp = trackInfo.DirectionUpwards;

			for (int i = 0; i < numArrayRows; i++)
			{
				double[] point = profilePoints[i];
				var right = point[0];
				var upwards = point[1];

				var newPoint = trackCenter + (right * directionRight) + (upwards * directionUp);
				doubles.Add(newPoint.ToArray());
			}

			return doubles.ToArray();
		}

		#endregion

		#region ISettingsAware Implementation

		/// <summary>
		/// The argument is not read. Any settings change reloads all three colours from
		/// ColorSettings.Instance, and both envelopes share the clearance colour.
		/// </summary>
		void ISettingsAware.OnSettingsChanged<T>(BaseSettings<T> settings)
		{
			var trackClearanceColor = ColorSettings.Instance.Analysis3DClearanceColor;
			_referenceTrackClearanceColor = Color.FromArgb(trackClearanceColor.A, trackClearanceColor.R, trackClearanceColor.G, trackClearanceColor.B);
			_comparedTrackClearanceColor = Color.FromArgb(trackClearanceColor.A, trackClearanceColor.R, trackClearanceColor.G, trackClearanceColor.B);

			var trainCollisionColor = ColorSettings.Instance.Analysis3DTrainCollisionColor;
			_collisionColor = Color.FromArgb(trainCollisionColor.A, trainCollisionColor.R, trainCollisionColor.G, trainCollisionColor.B);
		}

		#endregion
	}
}

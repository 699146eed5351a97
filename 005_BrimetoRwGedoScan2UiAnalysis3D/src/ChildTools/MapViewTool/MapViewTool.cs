/*
 * Shows the analysis tracks, registered points and photo positions on a tiled geographic map, plus
 * a rotated marker for the point-cloud camera. Grid coordinates from the tracks and images are
 * turned into longitude and latitude through the transformer built from the active coordinate
 * system. UpdateMapView rebuilds the whole annotation stack: axes, then the tile layer, points,
 * photos, tracks and finally the camera marker on top. Host callbacks for activation, primary
 * track, track position and camera changes update that stack in place. Mouse wheel and left-click
 * handlers are installed on the plot controller for zooming and for jumping along the primary
 * track.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media;
using log4net;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Wpf;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.Core.Avalon;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging.Args;
using Brimeto.Rw.GedoScan2.Ui.Core.Services;
using Brimeto.Rw.OrthoPhoto;
using Brimeto.Rw.OxyPlotExtensions;
using Brimeto.Rw.OxyPlotExtensions.Annotations;
using Brimeto.Rw.OxyPlotExtensions.Axes;
using Brimeto.Rw.TGL.Transforms;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.SdeViewer;
using ImageMetadata = Brimeto.Rw.OrthoPhoto.ImageMetadata;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.MapViewTool;

public class MapViewTool : AvalonToolBase, IAnalysisAvalonTool
{
	private const string AvalonContentId = "MapViewTool";

	private static readonly ILog Logger = LogManager.GetLogger("MapViewTool");

	/// <summary>
	/// Track colors are kept as OxyPlot colors because the handlers compare and restore them by
	/// value; a Transparent line means the track is hidden.
	/// </summary>
	private static readonly OxyColor TrackColor = OxyColors.Violet;

	private static readonly OxyColor PrimaryTrackColor = OxyColors.Aqua;

	public const string RegisteredPointsLayer = "RegisteredPoint";

	private static readonly OxyColor RegisteredPointsColor = OxyColors.DodgerBlue;

	public const string PhotoLayer = "Photo";

	/// <summary>
	/// Photo fill for automatically captured images; ColorManual is used for the rest, and the
	/// chosen color is also stored in each marker's Tag.
	/// </summary>
	private static readonly OxyColor ColorAutomatic = OxyColor.FromRgb(byte.MaxValue, 139, 0);

	private static readonly OxyColor ColorManual = OxyColor.FromRgb(251, 173, 38);

	private const double LatitudeAbsoluteOffset = 0.05;

	private const double LongitudeAbsoluteOffset = 0.05;

	private const double LatitudeOffset = 0.0002;

	private const double LongitudeOffset = 0.0002;

	private const int RegisteredPointSize = 7;

	private const int PhotoSize = 10;

	/// <summary>
	/// View limits computed by CalculateLongitudeLatitudeAxes and restored by ResetView.
	/// </summary>
	private double _xAxisDefaultMinimum;

	private double _xAxisDefaultMaximum;

	private double _yAxisDefaultMinimum;

	private double _yAxisDefaultMaximum;

	private readonly PlotModel _plotModel;

	/// <summary>
	/// The camera marker, a rotated glyph whose position and rotation are set in SetCameraPosition.
	/// </summary>
	private readonly TextAnnotation _textAnnotation;

	private MapTileAnnotation _mapTileAnnotation;

	private readonly LongitudeAxis _xAxis;

	private readonly LatitudeAxis _yAxis;

	private readonly IGeodeticCoordinateSystem _coordinateSystem;

	private GeodeticCoordinateTransformer _transformer;

	private DataPoint _currentPosition;

	private Station _currentStation;

	private MapTileType _mapTileType;

	/// <summary>
	/// Raw flag; readers should use the CanUseMapTiles property, which also applies the contract
	/// check.
	/// </summary>
	private bool _canUseMapTiles;

	/// <summary>
	/// Counts tile server errors; UpdateMapView shows its dialog only when the count is exactly 1,
	/// and deactivation resets it.
	/// </summary>
	private int _mapTilesWarningCount;

	private ICommand _switchLayerCommand;

	private ICommand _resetLayoutCommand;

	private ICommand _centerLayoutCommand;

	/// <summary>
	/// Captured on the constructing thread and handed to each tile provider, which the provider
	/// takes for its callbacks.
	/// </summary>
	private readonly SynchronizationContext _synchronizationContext;

	public IPlotController PlotController { get; }

	public PlotModel PlotModel
	{
		get
		{
			return _plotModel;
		}
		private init
		{
			_plotModel = value;
			OnPropertyChanged("PlotModel");
		}
	}

	/// <summary>
	/// True only when the raw flag is set and the warranty contract list contains the required
	/// entry, so a contract change affects the getter immediately.
	/// </summary>
	public bool CanUseMapTiles
	{
		get
		{
			if (_canUseMapTiles)
			{
				return AppArmor.WarrantyContracts.Contains(202u);
			}
			return false;
		}
		set
		{
			if (value != _canUseMapTiles)
			{
				// Stores false when the contract is missing even if true was requested, so a later
				// request for true is compared against false again.
				_canUseMapTiles = value && AppArmor.WarrantyContracts.Contains(202u);
				OnPropertyChanged("CanUseMapTiles");
			}
		}
	}

	public DataPoint CurrentPosition
	{
		get
		{
			return _currentPosition;
		}
		set
		{
			if (!value.Equals(_currentPosition))
			{
				_currentPosition = value;
				OnPropertyChanged("CurrentPosition");
			}
		}
	}

	public Station CurrentStation
	{
		get
		{
			return _currentStation;
		}
		set
		{
			if (!value.Equals(_currentStation))
			{
				_currentStation = value;
				OnPropertyChanged("CurrentStation");
			}
		}
	}

	public MapTileType MapTileType
	{
		get
		{
			return _mapTileType;
		}
		// Changing the tile type immediately rebuilds the tile layer through SwitchLayer.
		set
		{
			if (value != _mapTileType)
			{
				_mapTileType = value;
				OnPropertyChanged("MapTileType");
				SwitchLayer();
			}
		}
	}

	public IAnalysis3D ActiveAnalysis { get; set; }

	/// <summary>
	/// WPF brushes built from the same OxyPlot colors used for the map annotations.
	/// </summary>
	public Brush PrimaryTrackBrush { get; }

	public Brush TrackBrush { get; }

	public Brush RegisteredPointsBrush { get; }

	public Brush PhotoBrush { get; }

	public ICommand SwitchLayerCommand => _switchLayerCommand ?? (_switchLayerCommand = new SwitchLayerCommand(this));

	public ICommand ResetLayoutCommand => _resetLayoutCommand ?? (_resetLayoutCommand = new ResetLayoutCommand(this));

	public ICommand CenterLayoutCommand => _centerLayoutCommand ?? (_centerLayoutCommand = new CenterLayoutCommand(this));

	public MapViewTool(IGeodeticCoordinateSystem coordinateSystem)
		: base(AvalonContentId)
	{
		_xAxis = new LongitudeAxis
		{
			Position = AxisPosition.Bottom
		};
		_yAxis = new LatitudeAxis
		{
			Position = AxisPosition.Left
		};
		PrimaryTrackBrush = PrimaryTrackColor.ToBrush();
		TrackBrush = TrackColor.ToBrush();
		RegisteredPointsBrush = RegisteredPointsColor.ToBrush();
		PhotoBrush = ColorAutomatic.ToBrush();
		// The tool must be constructed on a thread that has a SynchronizationContext; otherwise
		// construction fails.
		_synchronizationContext = SynchronizationContext.Current ?? throw new ApplicationException();
		_coordinateSystem = coordinateSystem ?? throw new ArgumentNullException("coordinateSystem");
		// Transformer creation and availability of tiles follow this event, so without it no
		// coordinates can be converted.
		_coordinateSystem.ActiveCoordinateSystemChanged += CoordinateSystemOnActiveCoordinateSystemChanged;
		PlotController = new BasePlotController();
		PlotModel = new PlotModel
		{
			PlotType = PlotType.Cartesian,
			Background = OxyColor.FromRgb(240, 237, 230),
			PlotMargins = new OxyThickness(-9.0),
			Axes = { _xAxis, _yAxis }
		};
		(PlotController as BasePlotController)?.SetMouseWheelHandler(HandleZoom);
		_textAnnotation = new TextAnnotation
		{
			Text = "⊾",
			FontSize = 40.0,
			StrokeThickness = 0.0,
			TextColor = OxyColors.Red,
			TextHorizontalAlignment = HorizontalAlignment.Left,
			TextVerticalAlignment = VerticalAlignment.Middle
		};
		(PlotController as BasePlotController)?.SetMouseDownHandler(HandleMouseDown);
	}

	/// <summary>
	/// An empty track list closes the tool; the view is then rebuilt, and UpdateMapView returns
	/// early when there are no tracks.
	/// </summary>
	public void UpdateLinkedTracksAsync(ILinkedTrack[] linkedTracks)
	{
		if (linkedTracks.Length == 0)
		{
			Logger.Info("No tracks found -> close window");
			CloseExecute(null);
		}
		if (PlotModel != null)
		{
			UpdateMapView();
		}
	}

	/// <summary>
	/// With sizeChanged the axes are reset and only the pending tile-zoom correction is applied;
	/// otherwise args supplies the wheel delta and the screen point to zoom around.
	/// </summary>
	public void ZoomPlot(OxyMouseWheelEventArgs args, bool sizeChanged = false)
	{
		if (sizeChanged)
		{
			PlotModel.ResetAllAxes();
			RecalculateZoom();
			return;
		}
		// Delta 120 gives factor 1.12 (zoom in) and -120 gives 0.88 (zoom out); -1000 or less
		// would give zero or below and is clamped to 0.1.
		double zoomFactor = args.Delta * 0.001;
		zoomFactor = 1.0 + zoomFactor;
		if (zoomFactor < 0.1)
		{
			zoomFactor = 0.1;
		}
		bool canZoom = true;
		// Zooming out is refused once either axis already shows its full absolute range within
		// 0.01 degrees.
		if (zoomFactor < 1.0 && ((Math.Abs(_xAxis.ActualMinimum - _xAxis.AbsoluteMinimum) < 0.01 && Math.Abs(_xAxis.ActualMaximum - _xAxis.AbsoluteMaximum) < 0.01) || (Math.Abs(_yAxis.ActualMinimum - _yAxis.AbsoluteMinimum) < 0.01 && Math.Abs(_yAxis.ActualMaximum - _yAxis.AbsoluteMaximum) < 0.01)))
		{
			canZoom = false;
		}
		if (canZoom)
		{
			_xAxis.ZoomAt(zoomFactor, _xAxis.InverseTransform(args.Position.X));
			_yAxis.ZoomAt(zoomFactor, _yAxis.InverseTransform(args.Position.Y));
			foreach (GedoScanOfficePointAnnotation item in PlotModel.Annotations.OfType<GedoScanOfficePointAnnotation>())
			{
				// Photo markers use size 10, registered points 7; at tile zoom level 15 or below
				// all point markers and their labels are hidden.
				int markerSize = ((item.EntityLayer == PhotoLayer) ? PhotoSize : RegisteredPointSize);
				item.Size = ((_mapTileAnnotation.CurrentZoomLevel <= 15) ? 0 : markerSize);
				item.TextColor = ((_mapTileAnnotation.CurrentZoomLevel <= 15) ? OxyColors.Transparent : OxyColors.Black);
			}
		}
		PlotModel.InvalidatePlot(updateData: false);
		RecalculateZoom();
	}

	/// <summary>
	/// Restores the font size and the default axis limits, then applies the same PreventZoom
	/// correction as RecalculateZoom.
	/// </summary>
	public void ResetView()
	{
		_textAnnotation.FontSize = 40.0;
		_xAxis.Minimum = _xAxisDefaultMinimum;
		_xAxis.Maximum = _xAxisDefaultMaximum;
		_yAxis.Minimum = _yAxisDefaultMinimum;
		_yAxis.Maximum = _yAxisDefaultMaximum;
		PlotModel.ResetAllAxes();
		PlotModel.InvalidatePlot(updateData: false);
		if (_mapTileAnnotation != null && _mapTileAnnotation.PreventZoom)
		{
			_mapTileAnnotation.PreventZoom = false;
			OxyMouseWheelEventArgs args = new OxyMouseWheelEventArgs
			{
				Delta = 120
			};
			ZoomPlot(args);
		}
	}

	/// <summary>
	/// Keeps the current visible span on each axis and moves the view so the camera marker sits in
	/// its middle.
	/// </summary>
	public void CenterLayout()
	{
		double xSpan = _xAxis.ActualMaximum - _xAxis.ActualMinimum;
		double ySpan = _yAxis.ActualMaximum - _yAxis.ActualMinimum;
		_xAxis.Minimum = _textAnnotation.TextPosition.X - xSpan / 2.0;
		_xAxis.Maximum = _textAnnotation.TextPosition.X + xSpan / 2.0;
		_yAxis.Minimum = _textAnnotation.TextPosition.Y - ySpan / 2.0;
		_yAxis.Maximum = _textAnnotation.TextPosition.Y + ySpan / 2.0;
		PlotModel.ResetAllAxes();
		PlotModel.InvalidatePlot(updateData: false);
	}

	/// <summary>
	/// Purges expired cached tiles on a worker thread; errors are logged and never thrown to the
	/// caller.
	/// </summary>
	public async ValueTask OnProjectClosingAsync()
	{
		try
		{
			DirectoryInfo mapTilesDir = new DirectoryInfo(Appdata.MapTilesDirectory);
			if (!mapTilesDir.Exists)
			{
				return;
			}
			await Task.Run(delegate
			{
				Stopwatch stopwatch = Stopwatch.StartNew();
				int tileCount = 0;
				int deletedCount = 0;
				foreach (FileInfo item in mapTilesDir.EnumerateFiles("*.png", SearchOption.AllDirectories))
				{
					tileCount++;
					// Each cached .png has a sibling .txt whose first line is the expiry as a
					// Windows file time.
					FileInfo fileInfo = new FileInfo(Path.ChangeExtension(item.FullName, "txt"));
					// A tile is deleted when its .txt is missing or empty, the .png is empty, the
					// first line doesn't parse, or the expiry is earlier than now; both files are
					// removed.
					if (!fileInfo.Exists || fileInfo.Length <= 0 || item.Length <= 0 || !long.TryParse(File.ReadLines(fileInfo.FullName).First(), out var result) || !(DateTime.FromFileTimeUtc(result) >= DateTime.UtcNow))
					{
						deletedCount++;
						File.Delete(item.FullName);
						File.Delete(fileInfo.FullName);
					}
				}
				stopwatch.Stop();
				Logger.DebugFormat("Deleted {0}/{1} expired map tiles in {2:F1}s.", deletedCount, tileCount, stopwatch.Elapsed.TotalSeconds);
			});
		}
		catch (Exception ex)
		{
			Logger.Error("Failed to delete files: " + ex);
		}
	}

	/// <summary>
	/// Subscribes to track visibility changes; OnToolDeactivatedAsync removes the handler, so the
	/// two calls must stay paired or the handler runs more than once.
	/// </summary>
	public ValueTask OnToolActivatedAsync(IAnalysis3D activeAnalysis, ITrackInfo trackInfo, CameraChangedEventArgs cameraOrientation)
	{
		TrackMessageBus.TrackVisibilityChanged += TrackMessageBusOnTrackVisibilityChanged;
		UpdateMapView();
		SetCameraPosition(cameraOrientation.Target, cameraOrientation.LookingDirection);
		return ValueTask.CompletedTask;
	}

	public ValueTask OnToolDeactivatedAsync()
	{
		TrackMessageBus.TrackVisibilityChanged -= TrackMessageBusOnTrackVisibilityChanged;
		_mapTilesWarningCount = 0;
		return ValueTask.CompletedTask;
	}

	/// <summary>
	/// Recolors every visible track line; the line named after the new primary track is recolored,
	/// moved to the top, photos are rebuilt and the station is set to the track start.
	/// </summary>
	public ValueTask OnPrimaryTrackChangedAsync(ILinkedTrack? primaryTrack)
	{
		_synchronizationContext.Send(delegate
		{
			foreach (GedoScanOfficePolyLineAnnotation item in PlotModel.Annotations.OfType<GedoScanOfficePolyLineAnnotation>().OrderBy((GedoScanOfficePolyLineAnnotation a) => a.EntityLayer != null && a.EntityLayer.Equals(primaryTrack?.Name)))
			{
				// Lines that are Transparent belong to hidden tracks and keep that color.
				if (!item.Color.ToUint().Equals(OxyColors.Transparent.ToUint()))
				{
					item.Color = TrackColor;
					if (item.EntityLayer != null && item.EntityLayer.Equals(primaryTrack?.Name))
					{
						item.Color = PrimaryTrackColor;
						CreatePhotoAnnotations();
						// Removing and re-adding puts the primary line last, so it is drawn above
						// the others, and the camera marker is then re-added above it.
						PlotModel.Annotations.Remove(item);
						PlotModel.Annotations.Add(item);
						PlotModel.Annotations.Remove(_textAnnotation);
						PlotModel.Annotations.Add(_textAnnotation);
						ITrackInfo currentPosition = primaryTrack?.Track.EvaluateAtInternalStation(primaryTrack.Track.InternalBeginStation);
						SetStation(currentPosition);
						PlotModel.InvalidatePlot(updateData: false);
						return;
					}
				}
			}
			// Reached only when no visible line matches the new primary track, in which case the
			// whole view is rebuilt.
			UpdateMapView();
		}, null);
		return ValueTask.CompletedTask;
	}

	public ValueTask OnPointCloudCameraChanged(object sender, CameraChangedEventArgs cameraOrientation)
	{
		SetCameraPosition(cameraOrientation.Target, cameraOrientation.LookingDirection);
		PlotModel.InvalidatePlot(updateData: false);
		return ValueTask.CompletedTask;
	}

	public ValueTask OnPrimaryTrackPositionChangedAsync(object sender, ITrackInfo trackInfo)
	{
		CurrentStation = trackInfo.GlobalStation;
		// Recenters when the camera marker comes within 0.0002 degrees of any edge of the visible
		// area.
		if (_textAnnotation.TextPosition.X < _xAxis.ActualMinimum + 0.0002 || _textAnnotation.TextPosition.X > _xAxis.ActualMaximum - 0.0002 || _textAnnotation.TextPosition.Y < _yAxis.ActualMinimum + 0.0002 || _textAnnotation.TextPosition.Y > _yAxis.ActualMaximum - 0.0002)
		{
			CenterLayout();
		}
		return ValueTask.CompletedTask;
	}

	private void TrackMessageBusOnTrackVisibilityChanged(object sender, TrackVisibilityChangedEventArgs e)
	{
		// Finds the track line whose EntityLayer matches the track name; tracks without a line are
		// ignored.
		if (!(PlotModel.Annotations.FirstOrDefault((Annotation a) => a is GedoScanOfficePolyLineAnnotation { EntityLayer: not null } polyLine && polyLine.EntityLayer.Equals(e.Track.Name)) is GedoScanOfficePolyLineAnnotation trackLine))
		{
			return;
		}
		// Hidden tracks become Transparent, shown tracks get the primary or normal color.
		trackLine.Color = ((!e.Track.IsDisplayed) ? OxyColors.Transparent : ((!e.Track.IsPrimaryTrack) ? TrackColor : PrimaryTrackColor));
		foreach (GedoScanOfficePointAnnotation item in from a in PlotModel.Annotations.OfType<GedoScanOfficePointAnnotation>()
			where a.EntityLayer == PhotoLayer
			select a)
		{
			if (e.Track.IsPrimaryTrack)
			{
				// Photo fills follow only the primary track's visibility; the original color is
				// taken back from the marker's Tag.
				item.Fill = (e.Track.IsDisplayed ? (OxyColor)item.Tag : OxyColors.Transparent);
			}
		}
		PlotModel.InvalidatePlot(updateData: false);
	}

	private void CoordinateSystemOnActiveCoordinateSystemChanged(object sender, GeodeticCoordinateSystemChangedEventArgs e)
	{
		// With no active coordinate system the transformer is disposed, tiles are disabled and the
		// tool closes; otherwise a new transformer is created and the view rebuilt.
		if (e.ActiveCoordinateSystem == null)
		{
			_transformer?.Dispose();
			string errorDescription = Localizer.Get("MapViewTool/NoCoordinateSystemError/Message");
			Logger.Error(errorDescription);
			CanUseMapTiles = false;
			CloseExecute(null);
		}
		else
		{
			_transformer?.Dispose();
			_transformer = _coordinateSystem.CreateTransformer();
			CanUseMapTiles = true;
			UpdateMapView();
		}
	}

	private bool HandleZoom(IView view, OxyMouseWheelEventArgs args)
	{
		ZoomPlot(args);
		return true;
	}

	/// <summary>
	/// Only the left button is handled; returning false leaves other buttons to the default
	/// controller, while true consumes the click.
	/// </summary>
	private bool HandleMouseDown(IView view, OxyMouseDownEventArgs args)
	{
		if (args.ChangedButton != OxyMouseButton.Left)
		{
			return false;
		}
		ILinkedTrack[] linkedTracks = ActiveAnalysis?.LinkedTracks.ToArray();
		ILinkedTrack primaryTrack = ((linkedTracks != null) ? (from t in linkedTracks
			where t.IsPrimaryTrack
			select t).FirstOrDefault() : null);
		if (primaryTrack == null)
		{
			return true;
		}
		DataPoint dataPoint = Axis.InverseTransform(args.Position, _xAxis, _yAxis);
		// A hit needs the primary track line within a quarter of the x axis minor step of the
		// click point; the closest matching line is chosen.
		if ((from a in PlotModel.Annotations
			where a is GedoScanOfficePolyLineAnnotation line && line.EntityLayer == primaryTrack.Name && line.GetDistance(dataPoint) < PlotModel.Axes[0].ActualMinorStep / 4.0
			select a).MinBy((Annotation a) => ((GedoScanOfficePolyLineAnnotation)a).GetDistance(dataPoint)) != null)
		{
			if (_coordinateSystem?.ActiveCoordinateSystem == null)
			{
				return false;
			}
			// Plot coordinates are in degrees with X as longitude and Y as latitude, while the
			// transformer takes radians in latitude, longitude, height order; height is taken as
			// 0.
			GeodeticCoordinateLLH globalPoint = new GeodeticCoordinateLLH(dataPoint.Y * Math.PI / 180.0, dataPoint.X * Math.PI / 180.0, 0.0);
			GeodeticReturnCode geodeticReturnCode = _transformer.TryGlobalToGrid(in globalPoint, out var gridPoint);
			if (!geodeticReturnCode.IsSuccess)
			{
				return true;
			}
			// The grid point is projected onto the primary track, and the resulting position is
			// published to the other tools through the message bus.
			if (primaryTrack.Track.TryProject(false, new Point3D(gridPoint.Easting, gridPoint.Northing, gridPoint.Elevation), false, out var result))
			{
				TrackMessageBus.RaiseCurrentPositionChanged(this, result);
			}
		}
		return true;
	}

	/// <summary>
	/// All existing registered-point markers are removed first, so repeated calls never leave
	/// duplicates.
	/// </summary>
	private void CreateRegisteredPointAnnotations()
	{
		while (PlotModel.Annotations.Any((Annotation a) => a is GedoScanOfficePointAnnotation { EntityLayer: RegisteredPointsLayer }))
		{
			Annotation item = PlotModel.Annotations.First((Annotation a) => a is GedoScanOfficePointAnnotation { EntityLayer: RegisteredPointsLayer });
			PlotModel.Annotations.Remove(item);
		}
		foreach (RegisteredPoint registeredPoint in ActiveAnalysis.RegisteredPointList.RegisteredPoints)
		{
			// Points whose coordinates cannot be converted are skipped without a message.
			if (GetCoordinates(registeredPoint.Point, out var longitude, out var latitude))
			{
				GedoScanOfficePointAnnotation pointAnnotation = new GedoScanOfficePointAnnotation
				{
					EntityLayer = RegisteredPointsLayer,
					Shape = MarkerType.Square,
					Fill = RegisteredPointsColor,
					Size = RegisteredPointSize,
					Text = registeredPoint.PointNumber,
					X = longitude,
					Y = latitude
				};
				PlotModel.Annotations.Add(pointAnnotation);
			}
		}
	}

	/// <summary>
	/// Does nothing unless there are image collections and a primary track with a track object;
	/// otherwise all photo markers are replaced.
	/// </summary>
	private void CreatePhotoAnnotations()
	{
		if (!(ActiveAnalysis.ImageCollections.Any() && ActiveAnalysis.LinkedTracks.FirstOrDefault((ILinkedTrack t) => t.IsPrimaryTrack)?.Track != null))
		{
			return;
		}
		while (PlotModel.Annotations.Any((Annotation a) => a is GedoScanOfficePointAnnotation { EntityLayer: PhotoLayer }))
		{
			Annotation item = PlotModel.Annotations.First((Annotation a) => a is GedoScanOfficePointAnnotation { EntityLayer: PhotoLayer });
			PlotModel.Annotations.Remove(item);
		}
		foreach (IImageCollection imageCollection in ActiveAnalysis.ImageCollections)
		{
			// Panorama collections are drawn as circles, other collections as squares.
			MarkerType shape = MarkerType.Square;
			if (imageCollection.IsPanoramaCollection)
			{
				shape = MarkerType.Circle;
			}
			foreach (ImageMetadata image in imageCollection.Images)
			{
				if (GetCoordinates(image.CameraPosition, out var longitude, out var latitude))
				{
					GedoScanOfficePointAnnotation photoAnnotation = new GedoScanOfficePointAnnotation
					{
						EntityLayer = PhotoLayer,
						Shape = shape,
						Size = PhotoSize,
						Fill = (image.IsAutomaticImageDuringMovement ? ColorAutomatic : ColorManual),
						X = longitude,
						Y = latitude,
						Tag = (image.IsAutomaticImageDuringMovement ? ColorAutomatic : ColorManual)
					};
					PlotModel.Annotations.Add(photoAnnotation);
				}
			}
		}
	}

	/// <summary>
	/// When the tile layer has set PreventZoom, the flag is cleared and a synthetic zoom-in of
	/// delta 120 (factor 1.12) is applied; clearing it first stops the recursive call from ZoomPlot
	/// from repeating it.
	/// </summary>
	private void RecalculateZoom()
	{
		if (_mapTileAnnotation != null && _mapTileAnnotation.PreventZoom)
		{
			_mapTileAnnotation.PreventZoom = false;
			OxyMouseWheelEventArgs args = new OxyMouseWheelEventArgs
			{
				Delta = 120
			};
			ZoomPlot(args);
		}
	}

	/// <summary>
	/// Replaces any existing tile layer with a new provider for the current MapTileType, inserted
	/// at index 0 so it is drawn beneath every other annotation.
	/// </summary>
	private void CreateMapTiles()
	{
		Annotation annotation = PlotModel.Annotations.FirstOrDefault((Annotation a) => a is MapTileAnnotation);
		if (annotation != null)
		{
			PlotModel.Annotations.Remove(annotation);
		}
		HttpTileMapImageProvider httpTileMapImageProvider = new HttpTileMapImageProvider(_synchronizationContext, Appdata.MapTilesDirectory, MapTileType);
		httpTileMapImageProvider.OnRePlot += HttpTileMapImageProviderOnOnRePlot;
		_mapTileAnnotation = new MapTileAnnotation(httpTileMapImageProvider);
		PlotModel.Annotations.Insert(0, _mapTileAnnotation);
	}

	/// <summary>
	/// A non-null error disables tiles and counts the warning; the plot is redrawn in either case.
	/// </summary>
	private void HttpTileMapImageProviderOnOnRePlot(object sender, ErrorEventArgs e)
	{
		if (e != null)
		{
			_mapTilesWarningCount++;
			CanUseMapTiles = false;
		}
		PlotModel.InvalidatePlot(updateData: false);
	}

	/// <summary>
	/// Builds one line per track with a track object from its linearized reference spline; the
	/// primary line is added last so it is drawn on top.
	/// </summary>
	private bool CreateTracks()
	{
		GedoScanOfficePolyLineAnnotation primaryTrackLine = null;
		ILinkedTrack[] linkedTracks = ActiveAnalysis.LinkedTracks.ToArray();
		foreach (ILinkedTrack linkedTrack in linkedTracks)
		{
			BSplineTrack track = linkedTrack.Track;
			if (track == null)
			{
				continue;
			}
			GedoScanOfficePolyLineAnnotation trackLine = new GedoScanOfficePolyLineAnnotation
			{
				Color = (linkedTrack.IsDisplayed ? (linkedTrack.IsPrimaryTrack ? PrimaryTrackColor : TrackColor) : OxyColors.Transparent),
				EntityLayer = linkedTrack.Name,
				StrokeThickness = 5.0,
				LineStyle = LineStyle.Solid
			};
			foreach (Point3D item in track.LocalTrack.ReferenceSpline.ComputeLinearization())
			{
				// The first point that fails to convert disables tiles, logs and shows a dialog,
				// and stops the build; the text explains a missing coordinate system when none is
				// active.
				if (!GetCoordinates(item, out var longitude, out var latitude))
				{
					CanUseMapTiles = false;
					string caption = Localizer.Get("MapViewTool/CoordinateSystemError/Header");
					string message = Localizer.Get("MapViewTool/CoordinateSystemError/Message", linkedTrack.Name);
					if (_coordinateSystem?.ActiveCoordinateSystem == null)
					{
						caption = Localizer.Get("MapViewTool/NoCoordinateSystemError/Header");
						message = Localizer.Get("MapViewTool/NoCoordinateSystemError/Message");
					}
					Logger.Error(message);
					Dialogs.Show(message, caption);
					return false;
				}
				trackLine.Points.Add(new DataPoint(longitude, latitude));
			}
			if (linkedTrack.IsPrimaryTrack)
			{
				primaryTrackLine = trackLine;
			}
			else
			{
				PlotModel.Annotations.Add(trackLine);
			}
		}
		if (primaryTrackLine != null)
		{
			PlotModel.Annotations.Add(primaryTrackLine);
		}
		return true;
	}

	private void SetStation(ITrackInfo? trackInfo)
	{
		if (trackInfo != null)
		{
			CurrentStation = trackInfo.GlobalStation;
		}
	}

	/// <summary>
	/// Moves and rotates the camera marker; skipped while tiles are unavailable, and any exception
	/// disables them.
	/// </summary>
	private void SetCameraPosition(Point3D target, Vector3D lookingDirection)
	{
		if (!CanUseMapTiles)
		{
			return;
		}
		try
		{
			GetCoordinates(target, out var longitude, out var latitude);
			_textAnnotation.TextPosition = new DataPoint(longitude, latitude);
			CurrentPosition = _textAnnotation.TextPosition;
			// The heading is converted to degrees and shifted by -45; the glyph is offset 16
			// pixels along that angle, so at 90 degrees the rotation is 45 and the offset is about
			// (11.3, -11.3).
			double headingDegrees = lookingDirection.HorizontalAngle() * 180.0 / Math.PI;
			_textAnnotation.TextRotation = headingDegrees - 45.0;
			Angle angle = Angle.FromDeg(_textAnnotation.TextRotation);
			_textAnnotation.Offset = new ScreenVector(16.0 * Math.Sin(angle.Rad), -16.0 * Math.Cos(angle.Rad));
		}
		catch (Exception ex)
		{
			CanUseMapTiles = false;
			Console.WriteLine(ex);
		}
	}

	/// <summary>
	/// Without an active coordinate system the grid X and Y are returned unchanged and the result
	/// is false; otherwise converted degrees are returned with the transformer's success flag.
	/// </summary>
	private bool GetCoordinates(Point3D point, out double longitude, out double latitude)
	{
		longitude = point.X;
		latitude = point.Y;
		if (_coordinateSystem?.ActiveCoordinateSystem == null)
		{
			return false;
		}
		GeodeticReturnCode result = _transformer.TryGridToGlobal(new GeodeticCoordinateENE(point.X, point.Y, point.Z), out var globalPoint);
		latitude = globalPoint.LatitudeDegree;
		longitude = globalPoint.LongitudeDegree;
		return result.IsSuccess;
	}

	/// <summary>
	/// Finds the latitude and longitude extent of all tracks and derives a scale of ten times the
	/// larger extent, but not below 1.
	/// </summary>
	private void CalculateLongitudeLatitudeAxes()
	{
		double minLatitude = double.MaxValue;
		double maxLatitude = double.MinValue;
		double minLongitude = double.MaxValue;
		double maxLongitude = double.MinValue;
		ILinkedTrack[] linkedTracks = ActiveAnalysis.LinkedTracks.ToArray();
		foreach (ILinkedTrack linkedTrack in linkedTracks)
		{
			if (linkedTrack.Track == null)
			{
				continue;
			}
			foreach (Point3D item in linkedTrack.Track.LocalTrack.ReferenceSpline.ComputeLinearization())
			{
				GetCoordinates(item, out var longitude, out var latitude);
				minLatitude = Math.Min(minLatitude, Math.Min(minLatitude, latitude));
				maxLatitude = Math.Max(maxLatitude, Math.Max(maxLatitude, latitude));
				minLongitude = Math.Min(minLongitude, Math.Min(minLongitude, longitude));
				maxLongitude = Math.Max(maxLongitude, Math.Max(maxLongitude, longitude));
			}
		}
		// For an extent of 0.3 degrees the scale is 3, giving absolute limits 0.15 degrees and
		// default view padding 0.0006 degrees beyond the tracks; a 0.02 degree extent gives scale
		// 1, limits 0.05 and padding 0.0002.
		double scale = Math.Max(maxLatitude - minLatitude, maxLongitude - minLongitude) * 10.0;
		scale = ((scale >= 1.0) ? scale : 1.0);
		_xAxis.AbsoluteMinimum = minLongitude - LongitudeAbsoluteOffset * scale;
		_xAxis.AbsoluteMaximum = maxLongitude + LongitudeAbsoluteOffset * scale;
		_xAxis.Minimum = (_xAxisDefaultMinimum = minLongitude - LongitudeOffset * scale);
		_xAxis.Maximum = (_xAxisDefaultMaximum = maxLongitude + LongitudeOffset * scale);
		_yAxis.AbsoluteMinimum = minLatitude - LatitudeAbsoluteOffset * scale;
		_yAxis.AbsoluteMaximum = maxLatitude + LatitudeAbsoluteOffset * scale;
		_yAxis.Minimum = (_yAxisDefaultMinimum = minLatitude - LatitudeOffset * scale);
		_yAxis.Maximum = (_yAxisDefaultMaximum = maxLatitude + LatitudeOffset * scale);
		PlotModel.ResetAllAxes();
	}

	/// <summary>
	/// Rebuilds the whole map; any exception disables tiles, is logged and closes the tool.
	/// </summary>
	private void UpdateMapView()
	{
		// The server error dialog is shown only when the warning count is exactly 1, so it appears
		// once until the tool is deactivated.
		if (_mapTilesWarningCount == 1)
		{
			Dialogs.Show(Localizer.Get("MapViewTool/MapTilesServerError/Message"), Localizer.Get("MapViewTool/MapTilesServerError/Header"));
		}
		if (ActiveAnalysis == null || !ActiveAnalysis.LinkedTracks.Any())
		{
			return;
		}
		try
		{
			CanUseMapTiles = true;
			// Axes are computed before the annotations are cleared and rebuilt; the tiles go
			// first, the tracks later and the camera marker last, which sets the drawing order.
			CalculateLongitudeLatitudeAxes();
			PlotModel.Annotations.Clear();
			CreateMapTiles();
			CreateRegisteredPointAnnotations();
			CreatePhotoAnnotations();
			SetStation(TrackMessageBus.CurrentPosition?.CurrentPosition);
			if (!CreateTracks())
			{
				CanUseMapTiles = false;
				CloseExecute(null);
				return;
			}
			// The camera marker is added only when there is a primary track.
			if (!PlotModel.Annotations.Contains(_textAnnotation) && ActiveAnalysis.LinkedTracks.FirstOrDefault((ILinkedTrack t) => t.IsPrimaryTrack) != null)
			{
				PlotModel.Annotations.Add(_textAnnotation);
			}
			PlotModel.InvalidatePlot(updateData: false);
		}
		catch (Exception ex)
		{
			CanUseMapTiles = false;
			Logger.Error(ex);
			CloseExecute(null);
		}
	}

	/// <summary>
	/// Only the tile layer is rebuilt; tracks, points and the camera marker stay in place.
	/// </summary>
	private void SwitchLayer()
	{
		CreateMapTiles();
		PlotModel.InvalidatePlot(updateData: false);
	}
}

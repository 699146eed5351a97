/*
 * Wraps an SDE Model as a render item for the 3D view, so the view can compare items, order them
 * and query their world bounds. The constructor gives the model its color mode and visual
 * settings, then maps the source object to a render source with its Id, point count and rendering
 * order. SetVisualProperties checks all ranges before it changes any state. An optional extra
 * dispose action runs at most once, and only after all rendering threads have been awaited.
 */
using System;
using System.Windows.Media.Media3D;
using log4net;
using Brimeto.Sde;
using Rect3D = System.Windows.Media.Media3D.Rect3D;

namespace Brimeto.Rw.Wpf.SdeViewer
{
	public sealed class SdeRenderModel : IEquatable<SdeRenderModel>
	{
		public SdeRenderModel(Model model, double brightness, double contrast, double blendingFactor, int scanPointSize, SdeColorMode colorMode)
		{
			SdeModel = model ?? throw new ArgumentNullException(nameof(model));

			ColorMode = colorMode;
			model.SetColorMode(colorMode);
			SetVisualProperties(brightness, contrast, blendingFactor, scanPointSize);

			// Each source kind reads Id and PointCount from its own object. ScanId gets rendering
			// order 0, Cloud and both inspection kinds get 1, and CloudId keeps the default 0. Any
			// other source object throws, but only after the model's color mode and blending have
			// already been set.
			switch (model.SourceObject)
			{
				case ScanId scanId:
					Source = SdeRenderSource.ScanId;
					Id = scanId.Id;
					PointCount = scanId.PointCount;
					RenderingOrder = 0;
					break;
				case Cloud cloud:
					Source = SdeRenderSource.Cloud;
					Id = cloud.HandleId();
					PointCount = cloud.PointCount;
					RenderingOrder = 1;
					break;
				case CloudId cloudId:
					Source = SdeRenderSource.CloudId;
					Id = cloudId.Id;
					PointCount = cloudId.PointCount;
					break;
				case Inspection inspection:
					Source = SdeRenderSource.ColorizedInspection;
					Id = inspection.HandleId();
					PointCount = inspection.PointCount;
					RenderingOrder = 1;
					break;
				// An Inspection and an InspectionId share the ColorizedInspection source, so
				// models built from each compare equal when their Ids match.
				case InspectionId inspectionId:
					Source = SdeRenderSource.ColorizedInspection;
					Id = inspectionId.Id;
					PointCount = inspectionId.PointCount;
					RenderingOrder = 1;
					break;
				default:
					throw new NotSupportedException("unknown source object to render: " + model.SourceObject);
			}
		}

		/// <summary>
		/// Null when the source object does not implement IMergeablePointSet.
		/// </summary>
		public IMergeablePointSet SdePointSet => SdeModel.SourceObject as IMergeablePointSet;

		public SdeRenderSource Source { get; }

		public Guid Id { get; }

		public Model SdeModel { get; }

		public long PointCount { get; }

		public SdeColorMode ColorMode { get; }

		/// <summary>
		/// Gets or sets the rendering order within the 3D viewer.
		/// </summary>
		/// <value>
		/// The rendering order.
		/// Smaller values are rendered farther in the background.
		/// Larger values are rendered nearer in the foreground.
		/// </value>
		public byte RenderingOrder { get; set; }

		#region Sde Visual properties

		/// <summary>
		/// Gets the brightness.
		/// </summary>
		/// <value>
		/// -1 is minimum brightness, +1 is maximum brightness.
		/// </value>
		public double Brightness { get; private set; }

		/// <summary>
		/// Gets the Contrast.
		/// </summary>
		/// <value>
		/// 0 is no contrast at all, 1 is normal contrast, 2 is max.
		/// </value>
		public double Contrast { get; private set; }

		/// <summary>
		/// Gets the Blending factor.
		/// </summary>
		/// <value>
		/// 0 is no blending at all, 1 is max blending.
		/// </value>
		public double BlendingFactor { get; private set; }

		/// <summary>
		/// Gets the point size (valid size values are 0-4).
		/// </summary>
		/// <value>
		/// The size of the scan point.
		/// </value>
		public int ScanPointSize { get; private set; }

		#endregion Sde Visual properties

		/// <summary>
		/// Gets the bounding box (in world coordinates).
		/// </summary>
		/// <value>
		/// The bounding box (in world coordinates).
		/// </value>
		public Rect3D BoundingBox
		{
			get
			{
				// Cloud sources read their bounds from the cloud itself, and all other sources use
				// the model's box. The result is rebuilt as a WPF Rect3D from the corner X, Y, Z
				// and the three sizes.
				Brimeto.Sde.Ext.Rect3D rect3D;
				switch (Source)
				{
					case SdeRenderSource.ScanId:
					case SdeRenderSource.CloudId:
						rect3D = SdeModel.BoundingBox;
						break;

					case SdeRenderSource.Cloud:
						rect3D = ((Cloud)SdePointSet).BoundingBox;
						break;

					case SdeRenderSource.ColorizedInspection:
						rect3D = SdeModel.BoundingBox;
						break;

					default:
						throw new ArgumentOutOfRangeException();
				}

				return new Rect3D(rect3D.X, rect3D.Y, rect3D.Z, rect3D.SizeX, rect3D.SizeY, rect3D.SizeZ);
			}
		}

		public bool IsExtraDisposeActionEnabled { get; set; }

		/// <summary>
		/// Passing null clears the action and disables it. A non-null action arms it for
		/// DisposeOnceAfterRenderingIsCompletedAsync.
		/// </summary>
		public void SetExtraDisposeAction(Action extraDisposeAction)
		{
			_extraDisposeAction = extraDisposeAction;
			IsExtraDisposeActionEnabled = extraDisposeAction != null;
		}

		private Action _extraDisposeAction;

		/// <summary>
		/// Defines the logger
		/// </summary>
		private static readonly ILog Logger = LogManager.GetLogger("SdeRenderModel");

		public void SetVisualProperties(double brightness, double contrast, double blendingFactor, int scanPointSize)
		{
			// All four values are checked before any of them is stored, so one bad value leaves
			// the properties and the model unchanged. For example, brightness 1.2 throws even when
			// the other three values are valid.
			if (brightness < -1 || brightness > 1)
				throw new ArgumentOutOfRangeException(nameof(brightness));
			if (contrast < 0 || contrast > 2)
				throw new ArgumentOutOfRangeException(nameof(contrast));
			if (blendingFactor < 0 || blendingFactor > 1)
				throw new ArgumentOutOfRangeException(nameof(blendingFactor));
			if (scanPointSize < 0 || scanPointSize > 4)
				throw new ArgumentOutOfRangeException(nameof(scanPointSize));

			Brightness = brightness;
			Contrast = contrast;
			BlendingFactor = blendingFactor;
			ScanPointSize = scanPointSize;

			SdeModel.SetBlending(brightness, contrast, blendingFactor);
			SdeModel.SetPointSize((SdePointSize)scanPointSize);
		}

		/// <summary>
		/// Applies the four settings with the same checks, then passes the color mode to the model.
		/// The ColorMode property keeps the value given to the constructor.
		/// </summary>
		public void SetVisualProperties(double brightness, double contrast, double blendingFactor, int scanPointSize, SdeColorMode colorMode)
		{
			SetVisualProperties(brightness, contrast, blendingFactor, scanPointSize);
			SdeModel.SetColorMode(colorMode);
		}

		/// <summary>
		/// Identity is the pair of Id and Source, not the model instance.
		/// </summary>
		public bool Equals(SdeRenderModel other)
		{
			if (other is null)
				return false;
			return Id == other.Id && Source == other.Source;
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(this, obj))
				return true;
			if (obj is SdeRenderModel cloudRenderModel)
				return Equals(cloudRenderModel);
			return false;
		}

		public override int GetHashCode() => unchecked((Id.GetHashCode() * 397) ^ Source.GetHashCode());

		public override string ToString() => $"{Source}({Id}/M{SdeModel.HandleId()})";

		internal async System.Threading.Tasks.Task DisposeOnceAfterRenderingIsCompletedAsync()
		{
			// The flag is only a quick exit. The lock takes and clears the action in one step, so
			// repeated or concurrent calls run it once, and later calls return at the null check.
			if (!IsExtraDisposeActionEnabled)
				return;

			System.Action extraDispose;
			lock (_lock)
			{
				extraDispose = _extraDisposeAction;
				if (extraDispose == null)
					return;
				_extraDisposeAction = null;
			}

			Logger.DebugFormat("Wait for rendering...");
			// Waits on all rendering threads with a limit of 1000 * 60 before running the action.
			// Because of ConfigureAwait(false), the action may run on a thread-pool thread instead
			// of the caller's thread.
			await PointCloud3DViewManager.WaitForAllRenderingThreadsAsync(1000 * 60).ConfigureAwait(false);
			Logger.DebugFormat("WARN calling extra dispose action for " + Id);
			extraDispose();
		}

		private readonly object _lock = new object();
	}

	public class SelectedSdePointChangedEventArgs : EventArgs
	{
		public SelectedSdePointChangedEventArgs(SdePickingResult pickingResult)
		{
			PickingResult = pickingResult;
		}

		public SdePickingResult PickingResult { get; }
	}
}

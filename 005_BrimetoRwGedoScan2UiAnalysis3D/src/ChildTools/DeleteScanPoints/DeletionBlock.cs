/*
 * Holds the result of splitting one source's points into a deleted cloud and a remaining cloud,
 * along with the counts derived from them. The deleted part can be shown as a cached red render
 * model, and the remaining part replaces the source in the analysis after being registered in the
 * database.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using SharpGL.SceneGraph;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.Wpf.SdeViewer;
using Brimeto.Rw.Wpf.SdeViewer.Objects;
using Brimeto.Sde;
using Brimeto.Sde.Ext;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.DeleteScanPoints
{
    public sealed class DeletionBlock
    {
        /// <summary>
        /// The render model is created lazily and then reused, so adding it to and removing it from
        /// a view use the same instance.
        /// </summary>
        private SdeRenderModel _model;

        internal DeletionBlock(DeletionScanDataSource source, Cloud deletionCloud, Cloud remainingCloud)
        {
            Source = source ?? throw new ArgumentNullException(nameof(source));
            DeletionCloud = deletionCloud ?? throw new ArgumentNullException(nameof(deletionCloud));
            RemainingCloud = remainingCloud ?? throw new ArgumentNullException(nameof(remainingCloud));
            DeletedPointCount = deletionCloud.PointCount;
            // The remaining count is derived from the source, not from RemainingCloud; a source of
            // 1000 points with 250 deleted gives 750.
            RemainingPointCount = source.PointCount - DeletedPointCount;
        }

        public DeletionScanDataSource Source { get; }
        public Cloud DeletionCloud { get; }

        public Cloud RemainingCloud { get; }

        public long DeletedPointCount { get; }

        public long RemainingPointCount { get; }

        /// <summary>
        /// True when nothing would be deleted, even if the source has points.
        /// </summary>
        public bool IsEmpty => DeletedPointCount == 0;

        internal SdeRenderModel GetOrCreateRenderingModel()
        {
            if (_model != null)
                return _model;

            var deletionModel = new Model(DeletionCloud);
            deletionModel.SetColor(Color.FromRgb(218, 33, 44));
            var settings = AppSettings.Default;
            // The rendering settings are read once here, so later changes to them do not affect a
            // model that was already created.
            _model = new SdeRenderModel(
                deletionModel,
                settings.RenderingBrightness,
                settings.RenderingContrast,
                settings.RenderingBlendingFactor,
                settings.RenderingScanPointSize,
                SdeColorMode.Off);

            return _model;
        }

        internal async ValueTask<Guid?> ReplaceInAnalysisAsync(Database db)
        {
            ArgumentNullException.ThrowIfNull(db, nameof(db));
            // When no points remain, the source is replaced with null and no cloud is added to the
            // database.
            if (RemainingPointCount <= 0)
            {
                Source.ReplaceInAnalysis(null);
                return null;
            }

            // The remaining cloud is registered with the database on a background task
            var cloudId = await Task.Run(() => db.AddCloudId(RemainingCloud));
            Source.ReplaceInAnalysis(cloudId);
            return cloudId.Id;
        }

        public override string ToString()
        {
            long deletedPoints = DeletedPointCount;
            long remainingPoints = RemainingPointCount;

            if (deletedPoints == 0 && remainingPoints == 0)
                return "empty";
            if (deletedPoints == 0)
                return $"nothing removed from {remainingPoints} points";
            if (remainingPoints == 0)
                return $"all {deletedPoints} points removed";

            // For example, 250 deleted and 750 remaining gives 0.25, which the P format shows as
            // 25 percent in the current culture's style, followed by 250/1000.
            double percentage = (double)deletedPoints / (deletedPoints + remainingPoints);
            return $"{percentage:P} {deletedPoints}/{deletedPoints + remainingPoints} points removed";

        }
    }
}

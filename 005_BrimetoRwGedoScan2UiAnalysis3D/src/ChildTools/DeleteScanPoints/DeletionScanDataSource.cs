/*
 * Wraps one rendered scan or cloud that box deletion may act on, linking its render model and
 * point set to the analysis node it came from. Enumerate keeps only models that have points, a
 * bounding box of positive volume and a matching analysis node, and builds one wrapper for each.
 * The point cloud is built on first use and cached per instance. ReplaceInAnalysis removes the
 * original node and, if given a replacement, adds it back as a modeled cloud under the same name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Rw.Core.VectorMath.Geometry;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.IO.Project.Analysis;
using Brimeto.Rw.Wpf.SdeViewer;
using Brimeto.Sde;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.DeleteScanPoints
{
    public sealed class DeletionScanDataSource
    {
        private readonly SdeRenderModel _renderModel;
        private readonly DbObject _dbObject;
        private readonly IAnalysis3D _analysis;
        private readonly ILinkedScan _scanNode;
        private readonly IAnalysis3DCloud _cloudNode;
        private Cloud _cloud;

        /// <summary>
        /// Yields candidates lazily, and a null analysis yields none. Models whose point set is not
        /// a DbObject fall through the switch and are skipped.
        /// </summary>
        public static IEnumerable<DeletionScanDataSource> Enumerate(IAnalysis3D analysis, IList<SdeRenderModel> scanData)
        {
            if (analysis == null)
                yield break;

            foreach (var model in scanData)
            {
                if (null == model || model.PointCount <= 0)
                    continue;

                if (model.Source != SdeRenderSource.ScanId && model.Source != SdeRenderSource.CloudId)
                    continue;

                switch (model.SdePointSet)
                {
                    case DbObject dbo:
                    {
                        var boundingBox = dbo.GetBoundingBox();
                        // A flat or empty box (volume zero) is skipped.
                        if (boundingBox.Volume <= 0d)
                            continue;

                        // A ScanId model is matched against linked scan ids and a CloudId
                        // model against cloud ids. If neither matches, the model is dropped.
                        if (model.Source == SdeRenderSource.ScanId && TryGetNode(analysis, dbo.Id, out ILinkedScan scan))
                        {
                            yield return new DeletionScanDataSource(model, dbo, boundingBox, analysis, scan);
                            continue;
                        }

                        if (model.Source == SdeRenderSource.CloudId && TryGetNode(analysis, dbo.Id, out IAnalysis3DCloud cloud))
                        {
                            yield return new DeletionScanDataSource(model, dbo, boundingBox, analysis, cloud);
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Both overloads take the first node whose id equals the point set id. With a null
        /// analysis the out value is null and the result is false.
        /// </summary>
        private static bool TryGetNode(IAnalysis3D analysis, Guid id, out ILinkedScan scan)
        {
            scan = analysis?.LinkedScans.FirstOrDefault(f => f.ScanId == id);
            return scan != null;
        }

        private static bool TryGetNode(IAnalysis3D analysis, Guid id, out IAnalysis3DCloud cloud)
        {
            cloud = analysis?.Clouds.FirstOrDefault(f => f.CloudId == id);
            return cloud != null;
        }

        /// <summary>
        /// Exactly one of the two node fields is set, and ReplaceInAnalysis relies on this to pick
        /// the node to remove.
        /// </summary>
        private DeletionScanDataSource(SdeRenderModel model, DbObject dbo, OrientedBoundingBox3D obb, IAnalysis3D analysis, ILinkedScan scanNode)
        {
            _renderModel = model;
            _dbObject = dbo;
            BoundingBox = obb;
            _analysis = analysis;
            _scanNode = scanNode ?? throw new ArgumentNullException(nameof(scanNode));
            _cloudNode = null;
            Name = scanNode.Name;
        }
        public DeletionScanDataSource(SdeRenderModel model, DbObject dbo, OrientedBoundingBox3D obb, IAnalysis3D analysis, IAnalysis3DCloud cloudNode)
        {
            _renderModel = model;
            _dbObject = dbo;
            BoundingBox = obb;
            _analysis = analysis;
            _scanNode = null;
            _cloudNode = cloudNode ?? throw new ArgumentNullException(nameof(cloudNode));
            Name = cloudNode.Name;
        }

        public string Name { get; }

        public long PointCount => _renderModel.PointCount;
        public SdeRenderSource Source => _renderModel.Source;
        public OrientedBoundingBox3D BoundingBox { get; }

        public Guid SourceId => _dbObject.Id;

        /// <summary>
        /// The cloud is created from the point set on the first call and reused afterwards.
        /// </summary>
        public Cloud GetOrCreateCloud() => _cloud ??= new Cloud(_dbObject);

        /// <summary>
        /// The original node is always removed first. A null replacement leaves the source removed
        /// with nothing added. Otherwise the new node keeps the old name and gets a fully
        /// transparent colour.
        /// </summary>
        internal void ReplaceInAnalysis(CloudId replacement)
        {
            if (_scanNode != null)
                _analysis.RemoveScanNode(_scanNode);
            else if (_cloudNode != null)
                _analysis.RemoveCloudNode(_cloudNode);
            else
                throw new InvalidOperationException();

            if (replacement == null)
                return;

            const Analysis3DCloudSource source = Analysis3DCloudSource.Modeled;

            var color = System.Windows.Media.Color.FromArgb(0, 0, 0, 0);
            _analysis.AddCloudNode(replacement, Name, source, color, null);
        }

        /// <summary>
        /// Only cloud-backed sources report a previous id. Scan-backed ones return false with an
        /// empty Guid.
        /// </summary>
        internal bool TryGetPreviousCloudId(out Guid cloudId)
        {
            if (_cloudNode != null)
            {
                cloudId = _cloudNode.CloudId;
                return true;
            }

            cloudId = default;
            return false;
        }

        /// <summary>
        /// Example: 5000 points from a Scan with axis lengths 2, 1.2 and 0.5 give "5000 points from
        /// Scan OBB[2.0 x 1.2 x 0.5]".
        /// </summary>
        public override string ToString()
        {
            var l0 = BoundingBox.Axis1.Length();
            var l1 = BoundingBox.Axis2.Length();
            var l2 = BoundingBox.Axis3.Length();
            return $"{PointCount} points from {Source} OBB[{l0:0.0} x {l1:0.0} x {l2:0.0}]";
        }
    }
}

/*
 * Holds the fixpoint selections recorded for one point cloud measurement as a data contract: a
 * header string that links the selection to a fixpoint node, plus local coordinates and local
 * coordinate offsets, each keyed by string. Inside the class only the constructor assigns the
 * properties, and the private setters let the data contract serializer fill them when reading.
 * Serialized element names come from the DataMember Name values and are written in the listed
 * Order. Those strings, not the property names, must stay unchanged for existing files to keep
 * loading. IsRequired makes a missing element fail deserialization.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.GedoScan2.IO.Project.Measurement
{
    /// <summary>
    /// The <see cref="PointSelectionMetaData"/> is used as part of the Point Cloud Measurement meta data
    /// It stores all fixpoint selections taken for a point cloud selection
    /// </summary>
    [DataContract(Namespace = "urn:Brimeto.Rw.GedoScan2", Name = "PointSelection")]
    public class PointSelectionMetaData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PointSelectionMetaData"/> class.
        /// </summary>
        /// <param name="localCoordinates">The local coordinates.</param>
        /// <param name="localOffsets">The local offsets.</param>
        /// <param name="fixPointHeader">The fix point header.</param>
        public PointSelectionMetaData(
            Dictionary<string, Point3D> localCoordinates,
            Dictionary<string, CoordinateOffset> localOffsets,
            string fixPointHeader)
        {
            // The dictionaries are stored by reference, not copied, so later changes the caller
            // makes to them show up in this instance.
            FixPointNodeHeader = fixPointHeader;
            LocalCoordinates = localCoordinates;
            LocalOffsets = localOffsets;
        }

        /// <summary>
        /// Gets the fix point node header.
        /// </summary>
        /// <value>The fix point node header.</value>
        [DataMember(IsRequired = true, Order = 0, Name = "LinkedFixPointNode")]
        public string FixPointNodeHeader { get; private set; }

        /// <summary>
        /// Gets the local coordinates.
        /// </summary>
        /// <value>The local coordinates.</value>
        [DataMember(IsRequired = true, Order = 1, Name = "LokalCoordinates")]
        public Dictionary<string, Point3D> LocalCoordinates { get; private set; }

        /// <summary>
        /// Gets the local offsets.
        /// </summary>
        /// <value>The local offsets.</value>
        [DataMember(IsRequired = true, Order = 2, Name = "LokalOffets")]
        public Dictionary<string, CoordinateOffset> LocalOffsets { get; private set; }
    }
}

/*
 * Summarizes a set of selected data-tree items as one flag mask of node kinds, built once in the
 * constructor and then read by the query members. Each item is matched to exactly one kind by its
 * interface. The mask then answers whether the selection is empty, spans several kinds, falls
 * within a given set of kinds, or covers all of a given set.
 */
using System;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.Core.DataTree
{
    public class DataTreeSelection
    {
        public DataTreeSelection(ITreeViewItemViewModel[] selectedItems)
        {
            // A null array throws. An empty array is allowed and leaves the mask at None, so
            // IsEmpty is true and Count is zero.
            this.SelectedItems = selectedItems ?? throw new ArgumentNullException(nameof(selectedItems));

            DataTreeNodes selectedTypes = DataTreeNodes.None;

            foreach (var item in selectedItems)
            {
                // Cases are tried top to bottom, so an item implementing several of these
                // interfaces gets only the first matching kind. A repeated kind just sets the same
                // bit again, so the mask records which kinds occur, not how many.
                switch (item)
                {
                    case ITrack _:
                        selectedTypes |= DataTreeNodes.Track;
                        break;

                    case IMeasurement _:
                        selectedTypes |= DataTreeNodes.Measurement;
                        break;

                    case IScan _:
                        selectedTypes |= DataTreeNodes.Scan;
                        break;

                    case IAnalysis3D _:
                        selectedTypes |= DataTreeNodes.Analysis3D;
                        break;

                    case ILinkedTrack _:
                        selectedTypes |= DataTreeNodes.LinkedTrack;
                        break;

                    case ILinkedScan _:
                        selectedTypes |= DataTreeNodes.LinkedScan;
                        break;

                    case IAnalysis3DCloud _:
                        selectedTypes |= DataTreeNodes.Analysis3DCloud;
                        break;

                    case IRegisteredPointList _:
                        selectedTypes |= DataTreeNodes.RegisteredPointList;
                        break;

                    case IReferencePointDictionary _:
                        selectedTypes |= DataTreeNodes.ReferencePointList;
                        break;

                    case IOverheadLine _:
                        selectedTypes |= DataTreeNodes.OverheadLine;
                        break;

                    case ICalibration _:
                        selectedTypes |= DataTreeNodes.Calibration;
                        break;

                    case IRegisteredLinesList _:
                        selectedTypes |= DataTreeNodes.RegisteredLinesList;
                        break;

                    case IShapeTracingLine _:
                        selectedTypes |= DataTreeNodes.ShapeTracingLine;
                        break;

                    case IImageCollection _:
                        selectedTypes |= DataTreeNodes.Images;
                        break;

                    // A group and its entries share one kind, so selecting a group together with
                    // one of its entries does not count as mixed.
                    case Profiles2D.IExport2DGroup _:
                    case Profiles2D.IExport2DEntry _:
                        selectedTypes |= DataTreeNodes.Export2D;
                        break;

                    case Profiles2D.IProfile2DGroup _:
                    case Profiles2D.IProfile2DEntry _:
                        selectedTypes |= DataTreeNodes.Profile2D;
                        break;

                    // Any item type not listed here makes the whole constructor fail, so a new
                    // node type needs its own case here.
                    default:
                        throw new NotSupportedException("Unknown item selected: " + item.GetType().Name);
                }
            }

            this.SelectedTypes = selectedTypes;
        }

        public int Count => this.SelectedItems.Length;

        public ITreeViewItemViewModel[] SelectedItems { get; }

        public DataTreeNodes SelectedTypes { get; }

        public bool IsEmpty => this.SelectedTypes == DataTreeNodes.None;

        public bool IsMixed
        {
            get
            {
                var c = this.SelectedTypes;
                // c & (c - 1) clears the lowest set bit of the mask, so the result is nonzero only
                // when two or more bits are set. For example, Track|Scan still leaves one bit
                // after clearing, while Track alone leaves zero.
                return (c & (c - 1)) != 0;
            }
        }

        public bool ContainsOnly(DataTreeNodes listenersNodeTypes)
        {
            var sel = this.SelectedTypes;
            // OR-ing with the allowed mask changes nothing only when every selected bit is already
            // in it, so the selection's kinds must be a subset of the argument. The Count check
            // makes an empty selection answer false.
            return (sel | listenersNodeTypes) == listenersNodeTypes && this.Count > 0;
        }

        /// <summary>
        /// Check if selection contains all of the given data node types
        /// </summary>
        /// <param name="listenersNodeTypes">Mask with data node types</param>
        /// <returns>True if selection contains items of all listenersNodeTypes</returns>
        public bool Contains(DataTreeNodes listenersNodeTypes)
        {
            var sel = this.SelectedTypes;
            // With None as the argument this is always true, since nothing has to be present.
            return (sel & listenersNodeTypes) == listenersNodeTypes;
        }

        public override string ToString() => $"Selection: {this.Count} items, {this.SelectedTypes}";
    }
}

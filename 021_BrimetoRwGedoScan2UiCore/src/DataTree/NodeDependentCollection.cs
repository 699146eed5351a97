/*
 * Keeps one item list per analysis node behind a single observable collection that a view can bind
 * to. Setting ActiveNode stores the current contents under the old node and refills the collection
 * from the new node's saved list. Edits made through Items therefore persist per node across
 * switches.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Brimeto.Rw.GedoScan2.Ui.Core.DataTree
{
    /// <summary>Manages a separate (observable) collection for each active node (Analysis3D)</summary>
    public class NodeDependentCollection<T>
    {
        private readonly Dictionary<IAnalysis3D, List<T>> _dict;
        private IAnalysis3D _acticiveNode;

        public NodeDependentCollection()
        {
            this.Items = new ObservableCollection<T>();
            _dict = new Dictionary<IAnalysis3D, List<T>>();
        }

        public ObservableCollection<T> Items { get; set; }

        public IAnalysis3D ActiveNode
        {
            get => _acticiveNode;
            set
            {
                // Assigning the node that is already active is ignored, so the current contents
                // are neither saved nor reloaded.
                if (value != this.ActiveNode)
                {
                    this.SwitchToNode(value);
                }
            }
        }

        private void SwitchToNode(IAnalysis3D node)
        {
            // check if there is a active node already, and save the points
            if (_acticiveNode != null)
            {
                // The saved list is replaced, not appended to, so it matches Items exactly at the
                // moment of the switch.
                _dict[_acticiveNode].Clear();
                _dict[_acticiveNode].AddRange(this.Items.ToList());
                this.Items.Clear();
            }
            _acticiveNode = node;

            // A null node leaves Items empty with no node active, and the next switch then has
            // nothing to save.
            if (node == null)
            {
                return;
            }

            // if we already computed the points, simply check if we have points and put it to it!
            if (_dict.ContainsKey(node))
            {
                foreach (var item in _dict[node])
                {
                    this.Items.Add(item);
                }
            }
            else
            {
                // A node seen for the first time gets an empty list here, so the save step above
                // can later index it without a missing-key failure.
                _dict.Add(node, new List<T>());
            }
        }

        public void Clear()
        {
            _dict.Clear();
            this.Items.Clear();
            _acticiveNode = null;
        }
    }
}

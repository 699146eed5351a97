/*
 * Defines track identification types and a tree view that remembers where its selection sits.
 * TrackIdList starts with a fixed table of twenty entries, each a letter, a track pattern and a
 * name. TreeViewMulti rebuilds SelectedIndices after every selection as one path of child indices
 * from the root down.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Serialization;
namespace ValraVan
{
    [Serializable()]
    public class TrackId
    {
        public string Letter = "";
        public string Track = "";
        public string Name = "";
        public TrackId(string let, string tr, string na)
        {
            Letter = let;
            Track = tr;
            Name = na;
        }
        /// <summary>
        /// For example, letter A, track 1***, name Up gives "A 1*** Up".
        /// </summary>
        public string AsString { get { return Letter + " " + Track + " " + Name; } }
    }
    [Serializable()]
    public class TrackIdList : List<TrackId>
    {
        /// <summary>
        /// Letters run A to T and are unique, but track patterns repeat: B and C both use 11**, so
        /// a track pattern alone does not identify one entry.
        /// </summary>
        public TrackIdList()
        {
            Add(new TrackId("A","1***","Up"));
            Add(new TrackId("B","11**","Up Main"));
            Add(new TrackId("C","11**","Up Fast"));
            Add(new TrackId("D","12**","Up Relief"));
            Add(new TrackId("E","12**","Up Slow"));
            Add(new TrackId("F","13**","Up Goods"));
            Add(new TrackId("G","2***","Down"));
            Add(new TrackId("H","21**","Down Main"));
            Add(new TrackId("I","21**","Down Fast"));
            Add(new TrackId("J","22**","Down Relief"));
            Add(new TrackId("K","22**","Down Slow"));
            Add(new TrackId("L","23**","Down Goods"));
            Add(new TrackId("M","3***","BI Directional"));
            Add(new TrackId("N","16**","Up Bay"));
            Add(new TrackId("O","26**","Down Bay"));
            Add(new TrackId("P","4***","Platform"));
            Add(new TrackId("Q","15**","Up Loop"));
            Add(new TrackId("R","25**","Down Loop"));
            Add(new TrackId("S","5***","Loop"));
            Add(new TrackId("T","8***","Other"));
        }
    }
    [Serializable()]
    public class TrackFixatyItem
    {
        public int ix;
        public string Name = "";
        public TrackFixatyItem(int i, string nam) { ix = i; Name = nam; }
    }

    class TreeViewMulti : TreeView
    {
        /// <summary>
        /// Holds one path after each selection because it is cleared first. Indices run from the
        /// root level down; for example, the second child of the first root node gives [0, 1].
        /// </summary>
        public List<List<int>> SelectedIndices = new List<List<int>>();
        protected override void OnAfterSelect(TreeViewEventArgs e)
        {
            SelectedIndices.Clear();
            List<int> list = new List<int>();
            TreeNode nod = e.Node;
            list.Add(nod.Index);
            // Walks up to the root, collecting each node's index within its parent, then reverses
            // the list so the root index comes first.
            while (nod.Parent != null)
            {
                nod = nod.Parent;
                list.Add(nod.Index);
            }
            list.Reverse();
            SelectedIndices.Add(list);
            // The base call comes last, so AfterSelect handlers already see the new path.
            base.OnAfterSelect(e);
        }
    }
}

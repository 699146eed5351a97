/*
 * Captures an analysis session as a serializable snapshot and rebuilds it later. The constructor
 * turns each section into a list of deactivated point indices and a copy of its added points. It
 * turns each top-level node of the two tree views into a ParameterNode or EvaluationNode, which
 * reads the node's Tag and children. Deserialize runs the same path in reverse: it applies the
 * point states back onto live sections and rebuilds both trees from scratch. Sections are matched
 * by FileName, so stored point data only reaches sections whose file name appears in the list
 * passed to Deserialize.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using SiGraphic;
using System.ServiceModel.Configuration;

namespace ValraVan
{
    [Serializable]

    public class SaveClassAnalysis
    {
        public String version = "1.0.0";
        public AnalysisParameterCommon parametersCommon = new AnalysisParameterCommon();
        public List<DeactivatedList> deactivatedLists = new List<DeactivatedList>();
        public List<AddedList> addedLists = new List<AddedList>();
        public List<ParameterNode> filterNodes = new List<ParameterNode>();
        public List<EvaluationNode> evaluationNodes = new List<EvaluationNode>();

        public SaveClassAnalysis()
        {
        }
        /// <summary>
        /// Only top-level tree nodes are read here, because each node class reads its own children;
        /// the common parameters are kept by reference.
        /// </summary>
        public SaveClassAnalysis(AnalysisParameterCommon pars, ClassSectionList orgSl, TreeView filtered, TreeView evaluation)
        {
            parametersCommon = pars;
            foreach (ClassSection sect in orgSl)
            {
                DeactivatedList p = new DeactivatedList(sect);
                deactivatedLists.Add(p);
                AddedList sh = new AddedList(sect);
                addedLists.Add(sh);
            }
            foreach (TreeNode treeNode in filtered.Nodes)
            {
                ParameterNode parameterNode = new ParameterNode(treeNode);
                filterNodes.Add(parameterNode);
            }
            foreach (TreeNode treeNode in evaluation.Nodes)
            {
                EvaluationNode evaluationNode = new EvaluationNode(treeNode);
                evaluationNodes.Add(evaluationNode);
            }
        }

        public void Deserialize(AnalysisDataPanel panel, ClassSectionList orgSl, TreeView filtered, TreeView evaluation)
        {
            if (parametersCommon != null)
            {
                panel.Parameters.Common = parametersCommon.Clone();
                // Stored values that are unset are replaced by defaults. For example, a
                // MaxPointsPerSection of 0 becomes 100000, while ScannerDq and ScannerDh are
                // replaced only when exactly 0.0.
                if (panel.Parameters.Common.MaxPointsPerSection < 1) panel.Parameters.Common.MaxPointsPerSection = 100000;
                if (panel.Parameters.Common.ScannerDq == 0.0) panel.Parameters.Common.ScannerDq = 0.72;
                if (panel.Parameters.Common.ScannerDh == 0.0) panel.Parameters.Common.ScannerDh = 0.78;
            }

            // Point states are restored only when a section list is given, but both trees are
            // rebuilt in every case.
            if (orgSl != null)
            {
                foreach (DeactivatedList ko in deactivatedLists)
                {
                    ko.Deserialize(orgSl);
                }
                foreach (AddedList r in addedLists)
                {
                    r.Deserialize(orgSl);
                }
            }
            // Clearing first means the restored tree replaces what the view showed instead of
            // merging with it.
            filtered.Nodes.Clear();
            foreach (ParameterNode ko in filterNodes)
            {
                // The top-level text is the first filter's name, so every stored parameter set
                // needs at least one FilterList entry.
                TreeNode treeNode = new TreeNode(ko.pars.FilterList[0].Name);
                ko.Deserialize(treeNode, panel);
                filtered.Nodes.Add(treeNode);
            }

            evaluation.Nodes.Clear();
            foreach (EvaluationNode ko in evaluationNodes)
            {
                TreeNode treeNode = new TreeNode(panel.evaluationTypeList.GetByType(ko.evType).Text);
                ko.Deserialize(treeNode, panel);
                evaluation.Nodes.Add(treeNode);
            }
        }

        [Serializable]
        public class DeactivatedList
        {
            /// <summary>
            /// Deactivation is stored as positions in OrgFullPliste. A point counts as deactivated
            /// when its colour equals ColorDeactivated, so points 3 and 7 in that colour are stored
            /// as [3, 7].
            /// </summary>
            readonly string fileName = "";
            readonly List<int> pointIxs = new List<int>();

            public DeactivatedList(ClassSection sect)
            {
                fileName = sect.FileName;
                Color deactColor = sect.Parameters.Common.ColorDeactivated;
                for (int i = 0; i < sect.OrgFullPliste.Count; i++)
                {
                    if (sect.OrgFullPliste[i].C.Equals(deactColor))
                        pointIxs.Add(i);
                }
            }

            public void Deserialize(ClassSectionList orgSl)
            {
                ClassSection sect = orgSl.GetByFileName(fileName);
                if (sect == null) return;
                foreach (int i in pointIxs)
                {
                    // Indices beyond the current point count are skipped. Points not listed keep
                    // their present colour, so nothing is switched back on.
                    if (i < sect.OrgFullPliste.Count)
                        sect.OrgFullPliste[i].C = sect.Parameters.Common.ColorDeactivated;
                }
            }

        }

        [Serializable]
        public class AddedList
        {
            readonly string fileName = "";
            readonly PointXYZCList pointList = new PointXYZCList();

            public AddedList(ClassSection sect)
            {
                fileName = sect.FileName;
                pointList = sect.AddedPliste.Clone(1);
            }

            public void Deserialize(ClassSectionList orgSl)
            {
                ClassSection sect = orgSl.GetByFileName(fileName);
                if (sect == null) return;
                // The stored points replace AddedPliste and are also appended to OrgFullPliste,
                // and each call appends them again.
                sect.AddedPliste = pointList.Clone(1);
                sect.OrgFullPliste.AddRange(pointList.Clone(1));
            }
        }

        [Serializable]
        public class ParameterNode
        {
            public AnalysisParameters pars = new AnalysisParameters();
            readonly ClassSectionList slist = new ClassSectionList();

            public ParameterNode(TreeNode node)
            {
                // The node Tag must hold AnalysisParameters and each child Tag a ClassSection, or
                // the casts throw. Each section's clone has its OrgFullPliste cleared, so the
                // stored section carries no full point list.
                pars = (AnalysisParameters)node.Tag;
                foreach (TreeNode sectNode in node.Nodes)
                {
                    ClassSection sect = ((ClassSection)sectNode.Tag).Clone();
                    sect.OrgFullPliste.Clear();
                    slist.Add(sect);
                }
            }
            public void Deserialize(TreeNode node, AnalysisDataPanel panel)
            {
                node.Tag = pars;
                node.Nodes.Clear();
                foreach (ClassSection sect in slist)
                {
                    TreeNode n = new TreeNode(sect.Name); 
                    // Each restored section gets the panel's UnitManager before it is attached to
                    // a new child node.
                    sect.UnitManager = panel.UnitManager;
                    n.Tag = sect;
                    node.Nodes.Add(n);
                }
            }
        }
        [Serializable]
        public class EvaluationNode
        {
            public AnalysisDataPanel.EvaluationType evType;
            readonly List<ParameterNode> sectionNodes = new List<ParameterNode>();

            public EvaluationNode(TreeNode node)
            {
                // The top-level Tag is the evaluation type, and each child is stored as a
                // ParameterNode. Children therefore need AnalysisParameters tags and ClassSection
                // grandchildren.
                evType = (AnalysisDataPanel.EvaluationType)node.Tag;
                foreach (TreeNode sectNode in node.Nodes)
                {
                    ParameterNode pn = new ParameterNode(sectNode);
                    sectionNodes.Add(pn);
                }
            }
            public void Deserialize(TreeNode node, AnalysisDataPanel panel)
            {
                node.Tag = evType;
                foreach (ParameterNode pn in sectionNodes)
                {
                    TreeNode sn = new TreeNode();
                    // The child text is the first entry of the parameter list that matches the
                    // evaluation type; a type missing from the switch leaves the text empty.
                    switch (evType)
                    {
                        case AnalysisDataPanel.EvaluationType.Dxf: sn.Text = pn.pars.DxfList[0].Name; break;
                        case AnalysisDataPanel.EvaluationType.ClearRoute: sn.Text = pn.pars.ClearRouteList[0].Name; break;
                        case AnalysisDataPanel.EvaluationType.Pdf: sn.Text = pn.pars.PdfList[0].Name; break;
                        case AnalysisDataPanel.EvaluationType.WinLUE: sn.Text = pn.pars.WinlueList[0].Name; break;
                        case AnalysisDataPanel.EvaluationType.OverHeadLines: sn.Text = pn.pars.OverheadLinesList[0].Name; break;
                        case AnalysisDataPanel.EvaluationType.Banedanmark: sn.Text = pn.pars.ElronorList[0].Name; break;
                    }
                    pn.Deserialize(sn, panel);
                    node.Nodes.Add(sn);
                }
            }
        }
    }
}

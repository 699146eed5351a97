/*
 * Manages the evaluation tree of the analysis panel. Level-0 nodes carry an EvaluationType in Tag,
 * level-1 nodes an AnalysisParameters holding one parameter set, and level-2 nodes a ClassSection.
 * A right-click rebuilds the licence-filtered menus that add evaluation types and parameter sets,
 * and selecting a node goes through AfterSelect to either a type-specific parameter editor or the
 * graphic view. Editors report Save, Close or Cancel (or the matching EventAction) back to the
 * Modify handlers. These write the edited set into the node, can push it to every child section,
 * set the modified flag and then re-enter the view through SwitchToNextEvaluationNode, which saves
 * the current state before anything else.
 */
namespace ValraVan
{
    using System;
    using System.Windows.Forms;

    using ValraVan.Core.UI;
    using ValraVan.Forms.Analysis.Banedanmark;
    using ValraVan.Forms.Analysis.Lira;
    using ValraVan.License;
    using ValraVan.LiraExport;
    using ValraVan.Forms.Analysis;

    public partial class AnalysisDataPanel : UserControl
    {
        #region Evaluation-Handling


        /// <summary>
        /// Runs before a context menu opens, so every right-click rebuilds the add menus from the
        /// current tree and parameter lists; a left press only arms the drag flag, which MouseUp
        /// and MouseLeave disarm.
        /// </summary>
        private void treeViewEvaluation_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                // Rebuilt on each right-click because its entries depend on which type nodes
                // already exist in the tree.
                this.CreateContextMenuEvaluationType();
                this.CreateContextMenuDxfAddParameter();
                this.CreateContextMenuClearRouteAddParameter();
                this.CreateContextMenuWinlueAddParameter();
                this.CreateContextMenuOverheadLinesAddParameter();
                this.CreateContextMenuBanedanmarkAddParameter();
            }
            else if (e.Button == MouseButtons.Left)
            {
                // Stays true until the button is released or the pointer leaves the tree.
                dragDropEvaluationStart = true;
            }
        }

        private void treeViewEvaluation_MouseUp(object sender, MouseEventArgs e)
        {
            this.dragDropEvaluationStart = false;
        }

        private void treeViewEvaluation_MouseLeave(object sender, EventArgs e)
        {
            this.dragDropEvaluationStart = false;
        }

        /// <summary>
        /// Hands keyboard focus back to the tree when the hovered tree's selected node is the one
        /// already shown in a visible DXF, clear-route or overhead-lines editor or in the graph, so
        /// arrow keys move through the tree.
        /// </summary>
        private void treeViewEvaluation_MouseHover(object sender, EventArgs e)
        {
            // Skipped while a node or filter label is being edited, because taking focus away
            // would break off that edit.
            if (this.editingEvaluationNode || this.editingFilterNode)
            {
                return;
            }

            var tw = (TreeView)sender;
            if ((this.panelModifyDxfParameters1.Visible && this.panelModifyDxfParameters1.Node == tw.SelectedNode)
                || (this.panelModifyClearRouteParameters1.Visible
                    && this.panelModifyClearRouteParameters1.Node == tw.SelectedNode)
                || (this.panelModifyOverheadLinesParameters1.Visible
                    && this.panelModifyOverheadLinesParameters1.Node == tw.SelectedNode)
                || (this.graphControl.Visible && this.graphControl.Node != null
                    && this.graphControl.Node == tw.SelectedNode))
            {
                tw.Focus();
            }
        }

        /// <summary>
        /// Offers each evaluation type at most once: a type is listed only if its licence check
        /// passes and no level-0 node of that type exists yet. For example, with a ClearRoute node
        /// already in the tree and every check passing, the menu lists WinLUE, Banedanmark and the
        /// default-branch types but not ClearRoute.
        /// </summary>
        private void CreateContextMenuEvaluationType()
        {
            this.contextMenuEvaluationType.Items.Clear();

            foreach (var et in this.evaluationTypeList)
            {
                var license = true;
                // Each named type needs its own licence code; every other type is allowed if
                // either of two codes passes.
                switch (et.Type)
                {
                    case EvaluationType.WinLUE:
                        license = AppArmor.Check(203u);
                        break;
                    case EvaluationType.ClearRoute:
                        license = AppArmor.Check(204u);
                        break;
                    case EvaluationType.Banedanmark:
                        license = AppArmor.Check(206u);
                        break;
                    default:
                        license = AppArmor.Check(202u) || AppArmor.Check(210u);
                        break;
                }

                // Level-0 tags hold the EvaluationType itself, so a match here means that type is
                // already in the tree and is not offered again.
                foreach (TreeNode node in this.treeViewEvaluation.Nodes)
                {
                    if ((EvaluationType)node.Tag == et.Type)
                    {
                        license = false;
                        break;
                    }
                }

                if (license)
                {
                    var item = this.contextMenuEvaluationType.Items.Add(et.Text);
                    item.Tag = et.Type;
                    item.Click += this.contexMenuEvaluationType_Add_Click;
                }
            }
        }

        /// <summary>
        /// Repeats the same licence switch as the menu builder before adding the node, so a click
        /// still adds nothing if the check now fails.
        /// </summary>
        private void contexMenuEvaluationType_Add_Click(object sender, EventArgs e)
        {
            var tag = ((ToolStripItem)sender).Tag;
            var evaluationType = this.evaluationTypeList.GetByType((EvaluationType)tag);

            bool license;
            switch (evaluationType.Type)
            {
                case EvaluationType.WinLUE:
                    license = AppArmor.Check(203u);
                    break;
                case EvaluationType.ClearRoute:
                    license = AppArmor.Check(204u);
                    break;
                case EvaluationType.Banedanmark:
                    license = AppArmor.Check(206u);
                    break;
                default:
                    license = AppArmor.Check(202u) || AppArmor.Check(210u);
                    break;
            }

            if (!license)
            {
                return;
            }

            // The new root node takes the menu text as its label and the type as Tag; later code
            // reads that Tag to choose editors and graphic modes for all nodes below it.
            var node0 = this.treeViewEvaluation.Nodes.Add(((ToolStripItem)sender).Text);
            node0.Tag = tag;
            // The type's level-0 menu is the one that offers its parameter sets, rebuilt on every
            // right-click by the CreateContextMenu…AddParameter methods.
            node0.ContextMenuStrip = evaluationType.ContexMenuNode0;

            node0.ImageIndex = 0;
            node0.SelectedImageIndex = node0.ImageIndex;
        }

        /// <summary>
        /// Fills the DXF level-0 menu with one entry per stored DXF parameter set. Each entry's
        /// text is the set name, which EvaluationParameters_Add_Click later uses to look the set up
        /// again.
        /// </summary>
        private void CreateContextMenuDxfAddParameter()
        {
            var cms = this.contextMenuDxfN0;
            cms.Items.Clear();

            foreach (var par in this.parameters.DxfList)
            {
                var item = cms.Items.Add(par.Name);
                item.Click += this.EvaluationParameters_Add_Click;
            }
        }

        private void CreateContextMenuClearRouteAddParameter()
        {
            var cms = this.contextMenuClearRouteN0;
            cms.Items.Clear();

            foreach (var par in this.parameters.ClearRouteList)
            {
                var item = cms.Items.Add(par.Name);
                item.Click += this.EvaluationParameters_Add_Click;
            }
        }

        private void CreateContextMenuWinlueAddParameter()
        {
            var cms = this.contextMenuWinlueN0;
            cms.Items.Clear();

            foreach (var par in this.parameters.WinlueList)
            {
                var item = cms.Items.Add(par.Name);
                item.Click += this.EvaluationParameters_Add_Click;
            }
        }

        private void CreateContextMenuOverheadLinesAddParameter()
        {
            var cms = this.contextMenuOverheadLinesN0;
            cms.Items.Clear();

            foreach (var par in this.parameters.OverheadLinesList)
            {
                var item = cms.Items.Add(par.Name);
                item.Click += this.EvaluationParameters_Add_Click;
            }
        }

        private void CreateContextMenuBanedanmarkAddParameter()
        {
            var cms = this.contextMenuBanedanmarkN0;
            cms.Items.Clear();

            foreach (var par in this.parameters.BanedanmarkList)
            {
                var item = cms.Items.Add(par.Name);
                item.Click += this.EvaluationParameters_Add_Click;
            }
        }



        /// <summary>
        /// Adds a parameter-set node under the selected type node. The clicked item's text is used
        /// as the set name. The node's Tag gets a new AnalysisParameters whose slot 0 of the
        /// matching list holds a clone of the stored set with that name, so edits made under this
        /// node do not change the stored template.
        /// </summary>
        private void EvaluationParameters_Add_Click(object sender, EventArgs e)
        {
            var node0 = this.treeViewEvaluation.SelectedNode;
            if (node0 == null)
            {
                return;
            }

            // The parameter menus act only on a root type node; any other selection is ignored.
            if (node0.Level != 0)
            {
                return;
            }

            var evaluationType = this.evaluationTypeList.GetByType((EvaluationType)node0.Tag);

            // Added before the lookup because the lookup below reads the name back from
            // node1.Text.
            var node1 = node0.Nodes.Add(((ToolStripItem)sender).Text);

            // Built with capacity for one entry per list; only index 0 of the list matching the
            // root type is filled, and every editor reads and writes that index. For example,
            // clicking "A" under a WinLUE root sets WinlueList[0] to a clone of the stored WinLUE
            // set named "A".
            var par = new AnalysisParameters(1)
            {
                Common = this.parameters.Common
            };

            // Types without a case here leave slot 0 as the AnalysisParameters constructor set it.
            switch (evaluationType.Type)
            {
                case EvaluationType.Dxf:
                    par.DxfList[0] = this.parameters.DxfList.GetByName(node1.Text).Clone();
                    break;
                case EvaluationType.ClearRoute:
                    par.ClearRouteList[0] = this.parameters.ClearRouteList.GetByName(node1.Text).Clone();
                    break;
                case EvaluationType.WinLUE:
                    par.WinlueList[0] = this.parameters.WinlueList.GetByName(node1.Text).Clone();
                    break;
                case EvaluationType.Pdf:
                    par.PdfList[0] = this.parameters.PdfList.GetByName(node1.Text).Clone();
                    break;
                case EvaluationType.OverHeadLines:
                    par.OverheadLinesList[0] = this.parameters.OverheadLinesList.GetByName(node1.Text).Clone();
                    break;
                case EvaluationType.Banedanmark:
                    par.BanedanmarkList[0] = this.parameters.BanedanmarkList.GetByName(node1.Text).Clone();
                    break;
            }

            node1.Tag = par;
            node1.ContextMenuStrip = evaluationType.ContexMenuNode1;

            node1.ImageIndex = 1;
            node1.SelectedImageIndex = node1.ImageIndex;
            // Expanded so the new child shows at once.
            node0.ExpandAll();
        }


        /// <summary>
        /// Removes the selected node and moves the view to whatever is selected afterwards.
        /// Sections (level 2) and empty parameter sets are removed without asking. A parameter set
        /// or type node that still has children is removed only after the user confirms deleting
        /// all subsections.
        /// </summary>
        private void toolStripItemEvaluationErase_Click(object sender, EventArgs e)
        {
            var node = this.treeViewEvaluation.SelectedNode;
            if (node == null)
            {
                return;
            }

            var tw = node.TreeView;

            if (node.Level == 2)
            {
                var parent = node.Parent;

                parent.Nodes.RemoveAt(node.Index);
                // If siblings remain, the view follows the tree's selection after the removal;
                // otherwise selection moves up to the parent, which opens the parent's editor, or
                // clears the view when the parent is a root.
                if (parent.Nodes.Count > 0)
                {
                    this.SwitchToNextEvaluationNode(tw.SelectedNode);
                }
                else
                {
                    tw.SelectedNode = parent;
                    this.SwitchToNextEvaluationNode(parent);
                }
            }
            else if (node.Level == 1)
            {
                var parent = node.Parent;
                if (node.Nodes.Count == 0)
                {
                    parent.Nodes.RemoveAt(node.Index);
                    if (parent.Nodes.Count > 0)
                    {
                        this.SwitchToNextEvaluationNode(tw.SelectedNode);
                    }
                    else
                    {
                        tw.SelectedNode = parent;
                        this.SwitchToNextEvaluationNode(parent);
                    }
                }
                else
                {
                    if (this.Parent.MessageBoxYesNo(this.txtAreYouSureToEraseAllSubsections) == DialogResult.Yes)
                    {
                        // Children are cleared before the node itself is removed from its parent.
                        node.Nodes.Clear();

                        parent.Nodes.RemoveAt(node.Index);
                        if (parent.Nodes.Count > 0)
                        {
                            this.SwitchToNextEvaluationNode(tw.SelectedNode);
                        }
                        else
                        {
                            tw.SelectedNode = parent;
                            this.SwitchToNextEvaluationNode(parent);
                        }
                    }
                }
            }
            else if (node.Level == 0)
            {
                if (node.Nodes.Count == 0)
                {
                    tw.Nodes.RemoveAt(node.Index);
                    // After removing an empty root node the selection may be null, which
                    // SwitchToNextEvaluationNode handles by clearing the view.
                    this.SwitchToNextEvaluationNode(tw.SelectedNode);
                }
                else
                {
                    if (this.Parent.MessageBoxYesNo(this.txtAreYouSureToEraseAllSubsections) == DialogResult.Yes)
                    {
                        node.Nodes.Clear();

                        node.TreeView.Nodes.RemoveAt(node.Index);
                        if (tw.Nodes.Count > 0)
                        {
                            this.SwitchToNextEvaluationNode(tw.SelectedNode);
                        }
                        else
                        {
                            // No roots remain, so the graph and editors are reset.
                            this.SwitchToNextEvaluationNode(null);
                        }
                    }
                }
            }
            else
            {
                // Levels deeper than two are not removed; the view is only reset.
                this.SwitchToNextEvaluationNode(null);
            }
        }

        /// <summary>
        /// Opens the clear-route editor for the selected node whatever its root type is.
        /// </summary>
        private void toolStripItemEvaluationClrExport_Click(object sender, EventArgs e)
        {
            var node = this.treeViewEvaluation.SelectedNode;
            if (node == null)
            {
                return;
            }

            this.SwitchToEvaluationClearRouteParameterMode(node);
        }

        /// <summary>
        /// A click with any button resets the progress bar to zero and selects the clicked node. A
        /// right-click therefore selects the node too, so the erase and add handlers, which act on
        /// SelectedNode, work on the node under the pointer.
        /// </summary>
        private void treeViewEvaluation_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            this.progressPercent = 0;
            this.SetProgressControl(this.progressBar, this.progressPercent);

            var tw = (TreeView)sender;
            tw.SelectedNode = e.Node;
        }

        /// <summary>
        /// Opens the view that fits the newly selected node: nothing for a root, the type's
        /// parameter editor for a parameter set, and the type's graphic mode for a section.
        /// </summary>
        private void treeViewEvaluation_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Reselecting the parameter set an editor is already showing returns early. Reopening
            // it would reload the editor from the node's stored values, as
            // SwitchToEvaluationDxfParameterMode does with a fresh clone, and unsaved edits would
            // be lost.
            if (e.Node.Level == 1)
            {
                if (this.panelModifyDxfParameters1.Visible && this.panelModifyDxfParameters1.Node == e.Node)
                {
                    return;
                }

                if (this.panelModifyClearRouteParameters1.Visible
                    && this.panelModifyClearRouteParameters1.Node == e.Node)
                {
                    return;
                }

                if (this.panelModifyWinLueParameters.Visible && this.panelModifyWinLueParameters.Node == e.Node)
                {
                    return;
                }

                if (this.panelModifyOverheadLinesParameters1.Visible
                    && this.panelModifyOverheadLinesParameters1.Node == e.Node)
                {
                    return;
                }

                if (this.panelModifyBanedanmarkParameters.Visible && this.panelModifyBanedanmarkParameters.Node == e.Node)
                {
                    return;
                }
            }

            // Reached only when the view actually changes; the flag belongs to Parent and is
            // cleared here.
            this.Parent.AvoidClosing.state = false;

            if (e.Node.Level == 0)
            {
                this.graphControl.Hide();
                this.ActivatePanel(AnalysisActivePanel.None);
            }
            else if (e.Node.Level == 1)
            {
                // A parameter set's type comes from its root's Tag. Types without a case, such as
                // Pdf, leave the current view as it is.
                switch ((EvaluationType)e.Node.Parent.Tag)
                {
                    case EvaluationType.Dxf:
                        this.SwitchToEvaluationDxfParameterMode(e.Node);
                        break;
                    case EvaluationType.ClearRoute:
                        this.SwitchToEvaluationClearRouteParameterMode(e.Node);
                        break;
                    case EvaluationType.WinLUE:
                        this.SwitchToEvaluationWinLueParameterMode(e.Node);
                        break;
                    case EvaluationType.OverHeadLines:
                        this.SwitchToEvaluationOverheadLinesParameterMode(e.Node);
                        break;
                    case EvaluationType.Banedanmark:
                        this.SwitchToEvaluationBanedanmarkParameterMode(e.Node);
                        break;
                }
            }
            else if (e.Node.Level == 2)
            {
                // A section's type is two levels up, on its root.
                switch ((EvaluationType)e.Node.Parent.Parent.Tag)
                {
                    case EvaluationType.Dxf:
                        this.SwitchToGraphicMode(e.Node, ProfileState.Dxf);
                        break;
                    case EvaluationType.ClearRoute:
                        this.SwitchToGraphicMode(e.Node, ProfileState.ClearRoute);
                        break;
                    case EvaluationType.WinLUE:
                        this.SwitchToGraphicMode(e.Node, ProfileState.WinLUE);
                        break;
                    case EvaluationType.OverHeadLines:
                        this.SwitchToGraphicMode(e.Node, ProfileState.OverHeadLines);
                        break;
                    case EvaluationType.Banedanmark:
                        this.SwitchToGraphicMode(e.Node, ProfileState.Banedanmark);
                        break;
                }
            }
        }

        /// <summary>
        /// Opens the parameter editor for a parameter set or a section. For a section, the editor
        /// is handed the section node itself, so the section's own parameters are edited and not
        /// its parent's.
        /// </summary>
        private void toolStripItemModifyParameters_Click(object sender, EventArgs e)
        {
            var node = this.treeViewEvaluation.SelectedNode;
            if (node == null)
            {
                return;
            }

            if (node.Level < 1 || node.Level > 2)
            {
                return;
            }

            // Level 1 reads the type from the parent and level 2 from the grandparent, since only
            // roots carry the EvaluationType tag.
            var evalType = node.Level == 1 ? (EvaluationType)node.Parent.Tag : (EvaluationType)node.Parent.Parent.Tag;

            switch (evalType)
            {
                case EvaluationType.Dxf:
                    this.SwitchToEvaluationDxfParameterMode(node);
                    break;
                case EvaluationType.ClearRoute:
                    this.SwitchToEvaluationClearRouteParameterMode(node);
                    break;
                case EvaluationType.WinLUE:
                    this.SwitchToEvaluationWinLueParameterMode(node);
                    break;
                case EvaluationType.OverHeadLines:
                    this.SwitchToEvaluationOverheadLinesParameterMode(node);
                    break;
                case EvaluationType.Banedanmark:
                    this.SwitchToEvaluationBanedanmarkParameterMode(node);
                    break;
            }
        }

        #region DxfParameterEditor

        /// <summary>
        /// Receives DXF editor results. "Save" stores the set into the node and re-shows that node.
        /// "Close" asks whether to save when the editor's set differs from the stored one, then
        /// saves through the "Save" branch. "Cancel" re-shows the node, which reloads the editor
        /// from stored values and so drops the edits.
        /// </summary>
        private void ModifyDxfParameterEvent(string msg, TreeNode destNode, AnalysisParameterDxf par)
        {
            if (destNode == null)
            {
                return;
            }

            if (msg == "Save")
            {
                // Marks the panel as having unsaved changes for any save, whether or not sections
                // are reprocessed.
                this.modified = true;
                if (destNode.Level == 1)
                {
                    ((AnalysisParameters)destNode.Tag).DxfList[0] = par.Clone();
                    // The node label follows the set name, so renaming in the editor renames the
                    // tree node.
                    destNode.Text = par.Name;

                    // Sections that already exist keep their old parameters unless the user agrees
                    // to reprocess them. Each section is then updated with the new set and the
                    // graph's current dimension arrow.
                    if (destNode.Nodes.Count > 0
                        && this.Parent.MessageBoxYesNo(this.txtProcessModifiedParameters) == DialogResult.Yes)
                    {
                        foreach (TreeNode node in destNode.Nodes)
                        {
                            var s = (ClassSection)node.Tag;
                            s.UpdateParametersDxf(par, this.graphControl.CurrentDimensionArrow);
                        }
                    }
                }
                else if (destNode.Level == 2)
                {
                    // Saving on a section updates only that section and makes it the panel's
                    // current section.
                    this.section = (ClassSection)destNode.Tag;
                    this.section.UpdateParametersDxf(par, this.graphControl.CurrentDimensionArrow);
                }

                // Re-shows the same node, which saves state and opens its editor or graph again
                // with the stored values.
                this.SwitchToNextEvaluationNode(destNode);
            }
            else if (msg == "Close")
            {
                // Comparison is against what the node stores now: for a parameter set its slot 0,
                // for a section its own parameters.
                AnalysisParameterDxf testPar = null;
                if (destNode.Level == 1)
                {
                    testPar = ((AnalysisParameters)destNode.Tag).DxfList[0];
                }
                else if (destNode.Level == 2)
                {
                    testPar = ((ClassSection)destNode.Tag).Parameters.DxfList[0];
                }

                // Nothing happens on close if either side is null or the values are equal.
                if (testPar != null && par != null && !testPar.IsEqual(par)
                    && this.Parent.MessageBoxYesNo(this.txtSaveModifiedParametersToNode) == DialogResult.Yes)
                {
                    ModifyDxfParameterEvent("Save", destNode, par);
                }
            }
            else if (msg == "Cancel")
            {
                this.SwitchToNextEvaluationNode(destNode);
            }
        }
        #endregion

        #region LiraWinLueParameterEditor

        /// <summary>
        /// WinLUE counterpart of the DXF handler, driven by EventAction. ApplyNewParameters (from
        /// the export dialog) and Close (the editor hidden) play the Close role: it compares with
        /// the stored set and, if the user confirms, re-enters as a Save event. Cancel re-shows the
        /// node.
        /// </summary>
        private void ModifyWinLueParameterEvent(object sender, WinLueParametersModifiedEventArgs e)
        {
            var destNode = e.Node;
            var par = e.WinLueParameters;

            // Unlike the DXF handler, a null parameter set ends every action here, Cancel
            // included.
            if (destNode == null || par == null)
            {
                return;
            }

            if (e.EventAction == EventAction.Save)
            {
                this.modified = true;
                if (destNode.Level == 1)
                {
                    ((AnalysisParameters)destNode.Tag).WinlueList[0] = par.Clone();
                    destNode.Text = par.Name;
                    // Confirmed reprocessing sends the new set to every child section; the DXF
                    // dimension arrow plays no part here.
                    if (destNode.Nodes.Count > 0
                        && this.Parent.MessageBoxYesNo(this.txtProcessModifiedParameters) == DialogResult.Yes)
                    {
                        foreach (TreeNode node in destNode.Nodes)
                        {
                            var s = (ClassSection)node.Tag;
                            s.UpdateParametersWinLue(par);
                        }
                    }
                }
                else if (destNode.Level == 2)
                {
                    this.section = (ClassSection)destNode.Tag;
                    this.section.UpdateParametersWinLue(par);
                }

                this.SwitchToNextEvaluationNode(destNode);
            }
            else if (e.EventAction == EventAction.ApplyNewParameters || e.EventAction == EventAction.Close)
            {
                AnalysisParameterWinlue testpar = null;
                if (destNode.Level == 1)
                {
                    testpar = ((AnalysisParameters)destNode.Tag).WinlueList[0];
                }
                else if (destNode.Level == 2)
                {
                    testpar = ((ClassSection)destNode.Tag).Parameters.WinlueList[0];
                }

                if (testpar != null && !testpar.IsEqual(par)
                    && this.Parent.MessageBoxYesNo(this.txtSaveModifiedParametersToNode) == DialogResult.Yes)
                {
                    // A new Save event is built so both paths share the same save code.
                    var newEvent = new WinLueParametersModifiedEventArgs(destNode, par, EventAction.Save);
                    this.ModifyWinLueParameterEvent(this, newEvent);
                }
            }
            else if (e.EventAction == EventAction.Cancel)
            {
                this.SwitchToNextEvaluationNode(destNode);
            }
        }

        /// <summary>
        /// Merges a WinLUE set from the template editor into the panel's stored list and writes the
        /// whole list to the parameter file. Names match case-insensitively, so "Line" and "LINE"
        /// count as the same set. A new name is appended; an existing one is replaced only if the
        /// user agrees, and declining also skips writing the file.
        /// </summary>
        private void ModifyWinLueParametersOnWinLueTemplatesUpdated(object sender, WinLueParametersEventArgs e)
        {
            var par = e.WinLueParameters;
            var plist = this.Parameters.WinlueList;

            var idx = -1;
            for (var i = 0; i < plist.Count; i++)
            {
                if (string.Equals(plist[i].Name, par.Name, StringComparison.InvariantCultureIgnoreCase))
                {
                    idx = i;
                    break;
                }
            }

            if (idx < 0)
            {
                // The event's object goes into the list as it is, not as a clone.
                plist.Add(par);
            }
            else
            {
                if (MessageBox.Show(
                        this.ParentForm,
                        "Parameterlist already exists with different values, override?",
                        "Override Existing Parameters?",
                        MessageBoxButtons.YesNo,
                        MessageBoxIcon.Question) != DialogResult.Yes)
                {
                    return;
                }

                plist[idx] = par;
            }

            // The whole parameter collection is written, not just the changed list.
            this.Parameters.SaveToXml(this.FileParameters);
        }
        #endregion

        #region BanedanmarkParameterEditor


        /// <summary>
        /// Banedanmark counterpart of the WinLUE handler, with the same Save, ApplyNewParameters
        /// and Cancel flow. It uses the Banedanmark list and the section's Banedanmark update.
        /// </summary>
        private void ModifyLorralorParemterEvent(object sender, BanedanmarkParametersModifiedEventArgs e)
        {
            var destNode = e.Node;
            var par = e.LorralorParameters;

            if (destNode == null || par == null)
            {
                return;
            }

            if (e.EventAction == EventAction.Save)
            {
                this.modified = true;
                if (destNode.Level == 1)
                {
                    ((AnalysisParameters)destNode.Tag).BanedanmarkList[0] = par.Clone();
                    destNode.Text = par.Name;
                    if (destNode.Nodes.Count > 0
                        && this.Parent.MessageBoxYesNo(this.txtProcessModifiedParameters) == DialogResult.Yes)
                    {
                        foreach (TreeNode node in destNode.Nodes)
                        {
                            var s = (ClassSection)node.Tag;
                            s.UpdateParametersBanedanmark(par);
                        }
                    }
                }
                else if (destNode.Level == 2)
                {
                    this.section = (ClassSection)destNode.Tag;
                    this.section.UpdateParametersBanedanmark(par);
                }

                this.SwitchToNextEvaluationNode(destNode);
            }
            else if (e.EventAction == EventAction.ApplyNewParameters || e.EventAction == EventAction.Close)
            {
                AnalysisParameterBanedanmark testpar = null;
                if (destNode.Level == 1)
                {
                    testpar = ((AnalysisParameters)destNode.Tag).BanedanmarkList[0];
                }
                else if (destNode.Level == 2)
                {
                    testpar = ((ClassSection)destNode.Tag).Parameters.BanedanmarkList[0];
                }

                // Asks to save only when the editor's set differs from the stored one and the
                // stored one exists.
                if (testpar != null && !testpar.IsEqual(par)
                    && this.Parent.MessageBoxYesNo(this.txtSaveModifiedParametersToNode) == DialogResult.Yes)
                {
                    var newEvent = new BanedanmarkParametersModifiedEventArgs(destNode, par, EventAction.Save);
                    this.ModifyLorralorParemterEvent(this, newEvent);
                }
            }
            else if (e.EventAction == EventAction.Cancel)
            {
                this.SwitchToNextEvaluationNode(destNode);
            }
        }

        /// <summary>
        /// Same merge as the WinLUE template handler, applied to the Banedanmark list: match by
        /// case-insensitive name, append or replace after confirmation, then write the file.
        /// </summary>
        private void ModifyLorralorParameterOnTemplatesUpdated(object sender, BanedanmarkParametersEventArgs e)
        {
            var par = e.LorralorParameters;
            var plist = this.Parameters.BanedanmarkList;

            var idx = -1;
            for (var i = 0; i < plist.Count; i++)
            {
                if (string.Equals(plist[i].Name, par.Name, StringComparison.InvariantCultureIgnoreCase))
                {
                    idx = i;
                    break;
                }
            }

            if (idx < 0)
            {
                plist.Add(par);
            }
            else
            {
                if (MessageBox.Show(
                        this.ParentForm,
                        "Parameterlist already exists with different values, override?",
                        "Override Existing Parameters?",
                        MessageBoxButtons.YesNo,
                        MessageBoxIcon.Question) != DialogResult.Yes)
                {
                    return;
                }

                // The replaced entry keeps its place in the list, so menu order does not change.
                plist[idx] = par;
            }

            this.Parameters.SaveToXml(this.FileParameters);
        }

        #endregion

        #region ClearRouteParameterEditor
        /// <summary>
        /// Receives clear-route editor results with the string-message protocol of the DXF handler.
        /// The set is assigned directly into the section's list slot instead of going through a
        /// section update method.
        /// </summary>
        private void ModifyClearRouteParameterEvent(string msg, TreeNode destNode, AnalysisParameterClearRoute parc)
        {
            if (destNode == null)
            {
                return;
            }

            if (msg == "Save")
            {
                this.modified = true;
                if (destNode.Level == 1)
                {
                    ((AnalysisParameters)destNode.Tag).ClearRouteList[0] = parc;
                    destNode.Text = parc.Name;
                    if (destNode.Nodes.Count > 0
                        && this.Parent.MessageBoxYesNo(this.txtProcessModifiedParameters) == DialogResult.Yes)
                    {
                        foreach (TreeNode node in destNode.Nodes)
                        {
                            var s = (ClassSection)node.Tag;
                            s.Parameters.ClearRouteList[0] = parc.Clone();
                        }
                    }
                }

                // A separate if, not else-if; destNode has a single level, so only one of the two
                // blocks runs.
                if (destNode.Level == 2)
                {
                    var s = (ClassSection)destNode.Tag;
                    s.Parameters.ClearRouteList[0] = parc.Clone();
                }

                this.SwitchToNextEvaluationNode(destNode);
            }
            else if (msg == "Close")
            {
                AnalysisParameterClearRoute testPar = null;
                if (destNode.Level == 1)
                {
                    testPar = ((AnalysisParameters)destNode.Tag).ClearRouteList[0];
                }
                else if (destNode.Level == 2)
                {
                    testPar = ((ClassSection)destNode.Tag).Parameters.ClearRouteList[0];
                }

                // Compared with the extra true argument of IsEqual; a save is offered only when
                // the sets differ and the user confirms.
                if (parc != null && testPar != null && !parc.IsEqual(testPar, true)
                    && this.Parent.MessageBoxYesNo(this.txtSaveModifiedParametersToNode) == DialogResult.Yes)
                {
                    this.ModifyClearRouteParameterEvent("Save", destNode, parc);
                }
            }
            else if (msg == "Cancel")
            {
                // Cancel re-shows the node, reloading the editor from the stored set.
                this.SwitchToNextEvaluationNode(destNode);
            }
        }
        #endregion

        #region OverheadLinesParameterEditor

        /// <summary>
        /// Receives overhead-lines editor results with the same flow as the clear-route handler:
        /// the node stores the editor's object, sections get clones, and Close offers a save when
        /// the sets differ.
        /// </summary>
        private void ModifyOverheadLinesParameterEvent(
            string msg,
            TreeNode destNode,
            AnalysisParameterOverheadLines parc)
        {
            if (destNode == null)
            {
                return;
            }

            if (msg == "Save")
            {
                this.modified = true;
                if (destNode.Level == 1)
                {
                    ((AnalysisParameters)destNode.Tag).OverheadLinesList[0] = parc;
                    destNode.Text = parc.Name;

                    if (destNode.Nodes.Count > 0
                        && this.Parent.MessageBoxYesNo(this.txtProcessModifiedParameters) == DialogResult.Yes)
                    {
                        foreach (TreeNode node in destNode.Nodes)
                        {
                            var s = (ClassSection)node.Tag;
                            s.Parameters.OverheadLinesList[0] = parc.Clone();
                        }
                    }
                }

                if (destNode.Level == 2)
                {
                    var s = (ClassSection)destNode.Tag;
                    s.Parameters.OverheadLinesList[0] = parc.Clone();
                }

                this.SwitchToNextEvaluationNode(destNode);
            }
            else if (msg == "Close")
            {
                AnalysisParameterOverheadLines testPar = null;
                if (destNode.Level == 1)
                {
                    testPar = ((AnalysisParameters)destNode.Tag).OverheadLinesList[0];
                }
                else if (destNode.Level == 2)
                {
                    testPar = ((ClassSection)destNode.Tag).Parameters.OverheadLinesList[0];
                }

                if (parc != null && testPar != null && !parc.IsEqual(testPar)
                    && this.Parent.MessageBoxYesNo(this.txtSaveModifiedParametersToNode) == DialogResult.Yes)
                {
                    this.ModifyOverheadLinesParameterEvent("Save", destNode, parc);
                }
            }
            else if (msg == "Cancel")
            {
                // Cancel re-shows the node the overhead-lines panel holds, not destNode.
                this.SwitchToNextEvaluationNode(this.panelModifyOverheadLinesParameters1.Node);
            }
        }
        #endregion

        /// <summary>
        /// Central view switch used after every save, cancel and erase. It calls SaveCurrentState
        /// first, then picks the view by level: a null or root node clears and hides the graph and
        /// editors, a parameter set opens its type's editor, and a section opens the graph in its
        /// type's profile state.
        /// </summary>
        private void SwitchToNextEvaluationNode(TreeNode nextNode)
        {
            this.SaveCurrentState();

            if (nextNode == null || nextNode.Level == 0)
            {
                // The graph is cleared as well as hidden, so a stale drawing does not reappear
                // when the graph is shown again.
                this.graphControl.ClearGrafik();
                this.graphControl.Hide();
                this.ActivatePanel(AnalysisActivePanel.None);
                this.SetToolStrips(ListState.EvaluatedProfiles, ProfileState.None);
            }
            else if (nextNode.Level == 1)
            {
                var evalType = (EvaluationType)nextNode.Parent.Tag;

                switch (evalType)
                {
                    case EvaluationType.Dxf:
                        this.SwitchToEvaluationDxfParameterMode(nextNode);
                        break;
                    case EvaluationType.ClearRoute:
                        this.SwitchToEvaluationClearRouteParameterMode(nextNode);
                        break;
                    case EvaluationType.WinLUE:
                        this.SwitchToEvaluationWinLueParameterMode(nextNode);
                        break;
                    case EvaluationType.OverHeadLines:
                        this.SwitchToEvaluationOverheadLinesParameterMode(nextNode);
                        break;
                    case EvaluationType.Banedanmark:
                        this.SwitchToEvaluationBanedanmarkParameterMode(nextNode);
                        break;
                }
            }
            else if (nextNode.Level == 2)
            {
                // Sections map one-to-one from the root's EvaluationType to a ProfileState; types
                // without a case keep the current view after the state save.
                var evalType = (EvaluationType)nextNode.Parent.Parent.Tag;

                switch (evalType)
                {
                    case EvaluationType.Dxf:
                        this.SwitchToGraphicMode(nextNode, ProfileState.Dxf);
                        break;
                    case EvaluationType.ClearRoute:
                        this.SwitchToGraphicMode(nextNode, ProfileState.ClearRoute);
                        break;
                    case EvaluationType.WinLUE:
                        this.SwitchToGraphicMode(nextNode, ProfileState.WinLUE);
                        break;
                    case EvaluationType.OverHeadLines:
                        this.SwitchToGraphicMode(nextNode, ProfileState.OverHeadLines);
                        break;
                    case EvaluationType.Banedanmark:
                        this.SwitchToGraphicMode(nextNode, ProfileState.Banedanmark);
                        break;
                }
            }
        }

        /// <summary>
        /// Opens the DXF editor for a parameter set or a section. It hides the graph, resets the
        /// tool strips and creates the panel if it does not exist yet. The panel receives a clone
        /// of the node's slot-0 DXF set, so changes reach the node only when the editor reports
        /// Save.
        /// </summary>
        private void SwitchToEvaluationDxfParameterMode(TreeNode node)
        {
            if (node.Level < 1 || node.Level > 2)
            {
                return;
            }

            this.graphControl.Hide();
            this.SetToolStrips(ListState.EvaluatedProfiles, ProfileState.None);

            AnalysisParameterDxf par = null;
            if (node.Level == 1)
            {
                par = ((AnalysisParameters)node.Tag).DxfList[0];
            }
            else if (node.Level == 2)
            {
                // For a section, the section's own parameters are edited, not the parameter set it
                // sits under.
                par = ((ClassSection)node.Tag).Parameters.DxfList[0];
            }

            if (this.panelModifyDxfParameters1 == null)
            {
                this.panelModifyDxfParameters1 = new PanelModifyDxfParameters();
            }

            // The panel is activated even when no set was found; it is then shown without new
            // data.
            this.ActivatePanel(AnalysisActivePanel.ModifyDxfParameter);

            if (par != null)
            {
                this.panelModifyDxfParameters1.Show(this, node, par.Clone());
            }
        }

        #endregion
    }
}

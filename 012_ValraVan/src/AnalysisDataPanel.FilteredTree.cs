/*
 * Handles drag-and-drop, selection, erasing, renaming and filter editing for two tree views. In
 * the filtered tree, root nodes carry AnalysisParameters and their children carry ClassSection
 * objects. In the evaluation tree, level-1 nodes carry AnalysisParameters under roots tagged with
 * an EvaluationType, and section leaves sit at level 2. A drag carries a text payload made of a
 * letter, a semicolon and semicolon-separated entries: "P" holds sectionList indices, "F" holds
 * group,section pairs from the filtered tree, and "E" holds three-level index triples from the
 * evaluation tree. Drops clone or move sections, re-run boundary detection with the target's
 * parameters, and then fake a left click on the first new node so the normal selection path draws
 * it. Selection funnels through SwitchToNextFilterNode, which saves state and loads the node into
 * the shared section field and graphControl, while the parameter panel edits a clone that
 * ModifyFilterParameterEvent writes back on "Save".
 */
using System;
using System.Linq;
using ValraVan.Forms.Analysis;
using ZalvaVia;
using SiReferences;

namespace ValraVan
{
public partial class AnalysisDataPanel : System.Windows.Forms.UserControl {
   /// <summary>
   /// Drops payloads onto the filtered tree. A drop on a root appends to that group, and a drop on
   /// a child inserts in front of that child within its group.
   /// </summary>
   private void treeViewFiltered_DragDrop(object sender,
                                          System.Windows.Forms.DragEventArgs e)
  {
    var treeViewHitTestPoint = (System.Windows.Forms.TreeView)sender;
    var hitTestPoint = treeViewHitTestPoint.PointToClient(new System.Drawing
                                                          .Point(e.X, e.Y));
    var hitTestTreeNode = treeViewHitTestPoint.GetNodeAt(hitTestPoint);
    System.Windows.Forms.TreeNode selectedTreeNode = null;
    if (hitTestTreeNode == null)
    {
      return;
    }
    Cursor = System.Windows.Forms.Cursors.WaitCursor;
    AnalysisParameters targetParameters = null;
    // The target group's parameters always come from the root: either the hit node itself or the
    // parent of the hit child.
    if (hitTestTreeNode.Level == 0)
    {
      targetParameters = (AnalysisParameters)hitTestTreeNode.Tag;
    }
    else if (hitTestTreeNode.Level == 1)
    {
      targetParameters = (AnalysisParameters)hitTestTreeNode.Parent.Tag;
    }
    if (e.Data.GetDataPresent(System.Windows.Forms.DataFormats.Text))
    {
      var newNodes = new System.Collections.Generic.List<
                                         System.Windows.Forms.TreeNode>();
      var text = (string)e.Data.GetData(System.Windows.Forms.DataFormats.Text);
      // dragKind is the payload's first character. The letter and the separator after it are cut
      // off so only the entries remain, e.g. "F;2,5" becomes "2,5".
      var dragKind = text.Substring(0, 1);
      if (char.IsLetter(text[0]))
      {
        text = text.Substring(2, text.Length - 2);
      }
      var entries = text.Split(new char[]
      {
        ';'
      });
      // In a "P" payload each entry is an index into sectionList, and the section is cloned so
      // that the list entry itself is not placed in the tree.
      if (dragKind == "P")
      {
        progressPercent = 0;
        progressBar.Value = progressPercent;
        progressBar.Update();
        var processedCount = 0;
        foreach (var sectionIndexText in entries)
        {
          processedCount++;
          // Progress is the share of entries done, e.g. the 3rd of 4 entries shows 75.
          progressBar.Value = processedCount*100/entries.Count();
          progressBar.Update();
          var classSection = sectionList[Convert.ToInt32(sectionIndexText)];
          classSection = classSection.Clone();
          // Walks backwards so that RemoveAt does not shift entries still to be checked; every
          // object with Id "Scannerpos" is dropped from the clone.
          for (var j = classSection.ObjectList.Count - 1; j >= 0; j--)
          {
            if (classSection.ObjectList[j].Id == "Scannerpos")
            {
              classSection.ObjectList.RemoveAt(j);
            }
          }
          // RunBorderlines recomputes the boundaries with a Clone() of the target group's
          // parameters rather than the group's own instance.
          classSection.Parameters = targetParameters.Clone();
          classSection.RunBorderlines();
          var treeNode = new System.Windows.Forms.TreeNode(classSection.Name)
                         {
                           Tag = classSection,
                           ContextMenuStrip = contextMenuFilterNode,
                           ImageIndex = 2,
                           SelectedImageIndex = 2
                         };
          // Remembers the first created node, which is clicked programmatically at the end so the
          // graph shows it.
          if (selectedTreeNode == null)
          {
            selectedTreeNode = treeNode;
          }
          newNodes.Add(treeNode);
        }
        if (hitTestTreeNode.Level == 0)
        {
          foreach (var node in newNodes)
          {
            hitTestTreeNode.Nodes.Add(node);
          }
          hitTestTreeNode.Expand();
        }
        // On a child target, the new nodes go in front of the hit node in order. Dropping three
        // sections on the child at index 2 places them at 2, 3 and 4 and pushes the hit node to 5.
        if (hitTestTreeNode.Level == 1)
        {
          var insertIndex = hitTestTreeNode.Index;
          foreach (var node in newNodes)
          {
            hitTestTreeNode.Parent.Nodes.Insert(insertIndex, node);
            insertIndex++;
          }
          hitTestTreeNode.Parent.Expand();
        }
      }
      else if (dragKind == "F" && entries.Length == 1 && entries[0].Length > 0)
      {
        // This branch runs only for a single entry. Dragging a root with more than one child
        // matches neither branch and only clears the graph.
        var sourceGroupIndex = 0;
        var sourceSectionIndex = 0;
        var targetGroupIndex = 0;
        if (hitTestTreeNode.Level == 0)
        {
          targetGroupIndex = hitTestTreeNode.Index;
        }
        else if (hitTestTreeNode.Level == 1)
        {
          targetGroupIndex = hitTestTreeNode.Parent.Index;
        }
        foreach (var entry in entries)
        {
          var indexParts = entry.Split(new char[]
          {
            ','
          });
          if (indexParts.Length == 2)
          {
            sourceGroupIndex = Convert.ToInt32(indexParts[0]);
            sourceSectionIndex = Convert.ToInt32(indexParts[1]);
            var movedSection = (ClassSection)treeViewFiltered
                                   .Nodes[sourceGroupIndex]
                                   .Nodes[sourceSectionIndex].Tag;
            // The section object is moved, not cloned. It is re-parameterised and reprocessed only
            // when it changes groups; reordering inside a group keeps its current parameters.
            if (sourceGroupIndex != targetGroupIndex)
            {
              movedSection.Parameters = targetParameters.Clone();
              movedSection.RunBorderlines();
            }
            // A new TreeNode wraps the same ClassSection, and the old node is removed further
            // down.
            var movedNode = new System.Windows.Forms.TreeNode(
                                   movedSection.Name)
                            {
                              Tag = movedSection,
                              ContextMenuStrip = contextMenuFilterNode,
                              ImageIndex = 2,
                              SelectedImageIndex = 2
                            };
            if (selectedTreeNode == null)
            {
              selectedTreeNode = movedNode;
            }
            newNodes.Add(movedNode);
          }
        }
        if (hitTestTreeNode.Level == 0)
        {
          foreach (var node in newNodes)
          {
            hitTestTreeNode.Nodes.Add(node);
          }
          hitTestTreeNode.Expand();
        }
        var insertIndex = 0;
        if (hitTestTreeNode.Level == 1)
        {
          insertIndex = hitTestTreeNode.Index;
          // Dropping a section onto itself would insert and then remove at the same place, so this
          // returns early without touching the tree.
          if (sourceGroupIndex == targetGroupIndex 
              && sourceSectionIndex == insertIndex)
          {
            Cursor = System.Windows.Forms.Cursors.Default;
            return;
          }
          foreach (var node in newNodes)
          {
            hitTestTreeNode.Parent.Nodes.Insert(insertIndex, node);
            insertIndex++;
          }
          hitTestTreeNode.Parent.Expand();
        }
        // After the insert loop, insertIndex is one past the inserted node, so the decrement
        // brings it back to the new node's index. It is only used in the same-group child case
        // below.
        insertIndex--;
        // Within the same group, a node inserted above the original pushes the original down by
        // one. Moving index 4 onto index 1 inserts at 1, the original moves to 5, and 5 is
        // removed. Moving index 1 onto index 4 inserts at 4 and the original stays at 1. Across
        // groups, or when appended to a root, the source indices are unchanged.
        if (hitTestTreeNode.Level == 1 
            && hitTestTreeNode.Parent.Index == sourceGroupIndex)
        {
          if (insertIndex < sourceSectionIndex)
          {
            treeViewFiltered.Nodes[sourceGroupIndex].Nodes
                            .RemoveAt(sourceSectionIndex + 1);
          }
          else
          {
            treeViewFiltered.Nodes[sourceGroupIndex].Nodes
                            .RemoveAt(sourceSectionIndex);
          }
        }
        else
        {
          treeViewFiltered.Nodes[sourceGroupIndex].Nodes
                          .RemoveAt(sourceSectionIndex);
        }
      }
    }
    // Clears the drawing before the simulated click redraws the selected node.
    graphControl.GeoDatabase.Clear();
    graphControl.SetPointList(null);
    graphControl.RegenerateGraphic();
    if (selectedTreeNode != null)
    {
      // A synthetic left single click routes the first new node through
      // treeViewFiltered_NodeMouseClick, which either selects it or, if it is already selected,
      // redraws it directly.
      var treeNodeMouseClickEventArgs
                  = new System.Windows.Forms.TreeNodeMouseClickEventArgs(
                                             selectedTreeNode,
                                             System.Windows.Forms
                                                   .MouseButtons.Left, 1, 0, 0);
      treeViewFiltered_NodeMouseClick(treeViewFiltered,
                                      treeNodeMouseClickEventArgs);
    }
    Cursor = System.Windows.Forms.Cursors.Default;
  }
   /// <summary>
   /// Starts a drag from the filtered tree only after a left press on it has set
   /// dragDropFilterStart. A root builds "F;g,0;g,1;…" for all its children and a child builds
   /// "F;g,i"; for example, the third child of root 1 gives "F;1,2".
   /// </summary>
   private void treeViewFiltered_MouseMove(object sender,
                                           System.Windows.Forms.MouseEventArgs e)
  {
    var nodeAt = ((System.Windows.Forms.TreeView)sender).GetNodeAt(e.Location);
    if (nodeAt == null)
    {
      return;
    }
    if (!dragDropFilterStart)
    {
      return;
    }
    if (e.Button != System.Windows.Forms.MouseButtons.Left)
    {
      return;
    }
    var text = "F;";
    if (nodeAt.Level == 0)
    {
      for (var i = 0; i < nodeAt.Nodes.Count; i++)
      {
        text = text + nodeAt.Index + "," + i;
        if (i < nodeAt.Nodes.Count - 1)
        {
          text += ";";
        }
      }
    }
    else if (nodeAt.Level == 1)
    {
      text = text + nodeAt.Parent.Index + "," + nodeAt.Index;
    }
    // Both trees accept drops, so the payload can be dropped back into the filtered tree or onto a
    // level-1 node of the evaluation tree. treeViewEvaluation acts as the drag source control.
    treeViewFiltered.AllowDrop = true;
    treeViewEvaluation.AllowDrop = true;
    treeViewEvaluation.DoDragDrop(text, System.Windows.Forms.DragDropEffects
                                                  .Copy | System.Windows.Forms.DragDropEffects.Move);
  }
   /// <summary>
   /// Sets the allowed drop effect while a payload moves over the evaluation tree.
   /// </summary>
   private void treeViewEvaluation_DragOver(object sender,
                                            System.Windows.Forms.DragEventArgs e)
  {
    var treeView = (System.Windows.Forms.TreeView)sender;
    var hitTestPoint = treeView.PointToClient(new System.Drawing.Point(e.X, e.Y));
    var hitTestTreeNode = treeView.GetNodeAt(hitTestPoint);
    if (hitTestTreeNode == null)
    {
      e.Effect = System.Windows.Forms.DragDropEffects.None;
      return;
    }
    if (!e.Data.GetDataPresent(System.Windows.Forms.DataFormats.Text))
    {
      return;
    }
    var text = (string)e.Data.GetData(System.Windows.Forms.DataFormats.Text);
    if (text.Length == 0)
    {
      e.Effect = System.Windows.Forms.DragDropEffects.None;
      return;
    }
    // "E" payloads may only reorder leaves. The target must be a level-2 node, and there must be a
    // single entry of three indices whose first two match the target's grandparent and parent
    // indices; "E;0,2,5" is accepted only over a leaf under level-1 node 2 of root 0.
    if (text.Substring(0, 1) == "E")
    {
      if (hitTestTreeNode.Level != 2)
      {
        e.Effect = System.Windows.Forms.DragDropEffects.None;
        return;
      }
      var groupIndex = hitTestTreeNode.Parent.Parent.Index;
      var typeIndex = hitTestTreeNode.Parent.Index;
      text = text.Substring(2, text.Length - 2);
      var entries = text.Split(new char[]
      {
        ';'
      });
      if (entries.Length > 1)
      {
        e.Effect = System.Windows.Forms.DragDropEffects.None;
        return;
      }
      var indexParts = entries[0].Split(new char[]
      {
        ','
      });
      if (indexParts.Length != 3 || indexParts[0] != groupIndex.ToString() 
          || indexParts[1] != typeIndex.ToString())
      {
        e.Effect = System.Windows.Forms.DragDropEffects.None;
        return;
      }
      e.Effect = System.Windows.Forms.DragDropEffects.Copy;
      return;
    }
    else if (text.Substring(0, 1) == "F")
    {
      // "F" payloads are accepted only on level-1 nodes, whose Tag supplies the parameters. This
      // includes multi-entry payloads from a dragged root.
      if (hitTestTreeNode.Level == 1)
      {
        e.Effect = System.Windows.Forms.DragDropEffects.Copy;
        return;
      }
      e.Effect = System.Windows.Forms.DragDropEffects.None;
      return;
    }
    e.Effect = System.Windows.Forms.DragDropEffects.None;
  }
   /// <summary>
   /// A level-1 target receives filtered sections as new evaluation leaves, and a level-2 target
   /// reorders the leaves of its own parent.
   /// </summary>
   private void treeViewEvaluation_DragDrop(object sender, 
                                            System.Windows.Forms.DragEventArgs
                                              e)
  {
    var treeViewHitTestPoint = (System.Windows.Forms.TreeView)sender;
    var hitTestPoint = treeViewHitTestPoint.PointToClient(new System.Drawing
                                                          .Point(e.X, e.Y));
    var hitTestTreeNode = treeViewHitTestPoint.GetNodeAt(hitTestPoint);
    if (hitTestTreeNode == null)
    {
      return;
    }
    if (!e.Data.GetDataPresent(System.Windows.Forms.DataFormats.Text))
    {
      return;
    }
    System.Windows.Forms.TreeNode treeNode = null;
    if (hitTestTreeNode.Level == 1)
    {
      Cursor = System.Windows.Forms.Cursors.WaitCursor;
      var text = (string)e.Data.GetData(System.Windows.Forms.DataFormats.Text);
      // "F;0,0" is the shortest usable filtered payload, at 5 characters.
      if (text.Length < 5)
      {
        Cursor = System.Windows.Forms.Cursors.Default;
        return;
      }
      if (text.Substring(0, 1) == "F")
      {
        text = text.Substring(2, text.Length - 2);
        var entries = text.Split(new char[]
        {
          ';'
        });
        foreach (var entry in entries)
        {
          var indexParts = entry.Split(new char[]
          {
            ','
          });
          if (indexParts.Length == 2)
          {
            var filteredNodeIndex =
                    Convert.ToInt32(indexParts[0]);
            var sectionindex =
                    Convert.ToInt32(indexParts[1]);
            var droppedSection = (ClassSection)treeViewFiltered.Nodes[filteredNodeIndex]
                                                         .Nodes[sectionindex]
                                                         .Tag;
            // The level-1 target supplies the parameters and its parent's Tag the evaluation type.
            // evaluationTypeList maps that type to the context menu and image used for the leaf.
            var targetParameters = (AnalysisParameters)hitTestTreeNode.Tag;
            var evaluationType = (EvaluationType)hitTestTreeNode.Parent.Tag;
            var analysisEvaluationType = evaluationTypeList.GetByType(evaluationType);
            // The leaf works on droppedSection.Clone() rather than on the Tag object of the
            // filtered node, and the evaluation type is set before the leaf update switches on it.
            droppedSection = droppedSection.Clone();
            droppedSection.EvaluationType = evaluationType;
            // OnDropCreateTreeViewEvaluationNodes is a lazy iterator, so any split question
            // appears when this foreach starts. It may yield several nodes, one node, or none if
            // the user cancels.
            var evalTreeNodes = OnDropCreateTreeViewEvaluationNodes(evaluationType,
                                                       targetParameters, droppedSection,
                                                       analysisEvaluationType);
            foreach(var evalTreeNode in evalTreeNodes)
            {
              hitTestTreeNode.Nodes.Add(evalTreeNode);
              if (treeNode == null)
              {
                treeNode = evalTreeNode;
              }
            }
          }
        }
        hitTestTreeNode.Expand();
      }
      graphControl.GeoDatabase.Clear();
      graphControl.SetPointList(null);
      graphControl.RegenerateGraphic();
      Cursor = System.Windows.Forms.Cursors.Default;
    }
    else if (hitTestTreeNode.Level == 2)
    {
      var text = (string)e.Data.GetData(System.Windows.Forms.DataFormats.Text);
      // "E;0,0,0" is the shortest usable leaf payload, at 7 characters.
      if (text.Length < 7)
      {
        return;
      }
      if (text.Substring(0, 1) == "E")
      {
        text = text.Substring(2, text.Length - 2);
        var indexParts = text.Split(new char[]
        {
          ','
        });
        var nodeText = indexParts[0];
        var groupIndex = hitTestTreeNode.Parent.Parent.Index;
        // Only reorders within the same root; a payload from another root is ignored.
        if (nodeText != groupIndex.ToString())
        {
          return;
        }
        var sourceTypeIndex = Convert.ToInt32(indexParts[1]);
        var targetTypeIndex = hitTestTreeNode.Parent.Index;
        var sourceNodeIndex = Convert.ToInt32(indexParts[2]);
        var targetNodeIndex = hitTestTreeNode.Index;
        // Reordering happens only inside the same level-1 parent and only when the position
        // actually changes.
        if (sourceTypeIndex == targetTypeIndex 
            && sourceNodeIndex != targetNodeIndex)
        {
          var sourceNode = hitTestTreeNode.Parent.Nodes[sourceNodeIndex];
          // The moved node copies the source's text, Tag and images, so the same section object
          // stays behind it.
          var movedNode = new System.Windows.Forms.TreeNode(sourceNode.Text)
                          {
                            Tag = sourceNode.Tag,
                            ContextMenuStrip = sourceNode.ContextMenuStrip,
                            ImageIndex = sourceNode.ImageIndex,
                            SelectedImageIndex = sourceNode
                                                .SelectedImageIndex
                          };
          treeNode = movedNode;
          hitTestTreeNode.Parent.Nodes.Insert(targetNodeIndex, movedNode);
          // With source 1 and target 3, the copy goes to 3 and the original stays at 1 to be
          // removed. With source 3 and target 1, the copy goes to 1, the original shifts to 4, and
          // 4 is removed.
          if (sourceNodeIndex < targetNodeIndex)
          {
            hitTestTreeNode.Parent.Nodes.RemoveAt(sourceNodeIndex);
          }
          else if (sourceNodeIndex > targetNodeIndex)
          {
            hitTestTreeNode.Parent.Nodes.RemoveAt(sourceNodeIndex + 1);
          }
        }
      }
    }
    // As in the filtered tree, a synthetic click displays the first added node or the moved node.
    if (treeNode != null)
    {
      var treeNodeMouseClickEventArgs
                  = new System.Windows.Forms.TreeNodeMouseClickEventArgs(
                                             treeNode,
                                             System.Windows.Forms
                                                   .MouseButtons.Left, 1, 0, 0);
      treeViewEvaluation_NodeMouseClick(treeViewEvaluation,
                                        treeNodeMouseClickEventArgs);
    }
  }
   /// <summary>
   /// For WinLUE and Banedanmark, a section with several polylines on the straight-polyline layer
   /// can be split. On Yes, each polyline gets its own section clone holding all other objects plus
   /// only that polyline on the layer, so three straight polylines give three leaves. No yields the
   /// whole section as one leaf, and Cancel yields nothing. Every other evaluation type yields
   /// exactly one leaf.
   /// </summary>
   private System.Collections.Generic.IEnumerable<System.Windows.Forms.TreeNode>
      OnDropCreateTreeViewEvaluationNodes(EvaluationType evaluationType, 
                                 AnalysisParameters analysisParameters,
                                 ClassSection sect, 
                                 AnalysisEvaluationType type) {
    switch (evaluationType) {
      case EvaluationType.WinLUE:
      case EvaluationType.Banedanmark: {
        var layerPolyLineStraight
            = analysisParameters.Common.LayerPolylineStraight.Name;
        var straightPolylines
            = sect.ObjectList.OfType<SiGeoPolyline>()
                  .Where(w => w.Layer == layerPolyLineStraight)
                  .ToArray();
        var shouldSplitPolyline = OnDropIsPolylineSplitRequired(
            evaluationType, 
            straightPolylines, 
            sect.Name);
        switch (shouldSplitPolyline) {
          case System.Windows.Forms.DialogResult.Yes: {
            foreach (var polyline in straightPolylines) {
              var newSect = sect.Clone();
              // RemoveAll strips every object on the straight layer from the clone, and then the
              // single polyline for this leaf is added back.
              newSect.ObjectList.RemoveAll(
                  r => r.Layer == layerPolyLineStraight);
              newSect.ObjectList.Add(polyline);
              yield return OnDropCreateTreeViewEvaluationLeafNode(
                  newSect, type,
                  analysisParameters);
            }
            yield break;
          }
          case System.Windows.Forms.DialogResult.No: {
            yield return OnDropCreateTreeViewEvaluationLeafNode(
                    sect, type,
                    analysisParameters);
            yield break;
          }
        }
      }
      // Reached only when the dialog returned something other than Yes or No, so nothing is
      // yielded.
      break;
      default: {
        yield return OnDropCreateTreeViewEvaluationLeafNode(sect, type,
                                                          analysisParameters);
      }
      break;
    }
  }
   /// <summary>
   /// Asks only when there are at least two polylines; with zero or one it returns No without a
   /// dialog, so the caller builds a single leaf. The caption reads "&lt;evaluation type&gt; -
   /// &lt;section name&gt;", and WinLUE gets the German wording of the same question.
   /// </summary>
   private System.Windows.Forms.DialogResult
    OnDropIsPolylineSplitRequired(EvaluationType evaluationType, 
                      SiGeoPolyline[] polylines, string sectionName) {
    if (polylines.Length <= 1) {
      return System.Windows.Forms.DialogResult.No;
    }

    var headerText = string.Format("{0} - {1}", evaluationType, sectionName);
    string question;
    if (evaluationType == EvaluationType.WinLUE) {
      //Es sind mehrere Polylinien vorhanden. Möchten sie für jede Polylinie einen eigenen Knoten erstellen?
      question = "Es sind mehrere Polylinien vorhanden. Möchten sie" +
                                  " für jede Polylinie einen eigenen" +
                                  " Knoten erstellen?";
    }
    else {
      question = "Multiple polylines found." +
                                  " Create separate nodes for each polyline?";
    }

    // The message box is owned by the parent form and offers Yes, No and Cancel.
    return System.Windows.Forms.MessageBox.Show(this.ParentForm, question,
                                  headerText,
                                  System.Windows.Forms.MessageBoxButtons
                                                .YesNoCancel,
                                  System.Windows.Forms.MessageBoxIcon.Question);
  }
   /// <summary>
   /// Applies the evaluation-specific parameters to the section according to its EvaluationType,
   /// which the caller sets beforehand, and wraps it in a leaf with the evaluation type's context
   /// menu and image. Only the first entry of each parameter list is used, and unhandled types
   /// throw InvalidOperationException.
   /// </summary>
   private System.Windows.Forms.TreeNode OnDropCreateTreeViewEvaluationLeafNode(
             ClassSection sect, AnalysisEvaluationType type,
             AnalysisParameters analysisParameters) {
    switch (sect.EvaluationType) {
      case EvaluationType.Dxf: {
        var parametersDxf = analysisParameters.DxfList[0];
        sect.UpdateParametersDxf(parametersDxf,
                                 graphControl.CurrentDimensionArrow);
      } break;
      case EvaluationType.ClearRoute: {
        sect.Parameters.ClearRouteList[0]
            = analysisParameters.ClearRouteList[0];
      } break;
      case EvaluationType.OverHeadLines: {
        sect.Parameters.OverheadLinesList[0]
            = analysisParameters.OverheadLinesList[0];
      } break;
      case EvaluationType.WinLUE: {
        // A section still in Original coordinates is rotated by the negative of CantAngle(0)
        // before the WinLUE update. Marking it Transformed afterwards makes a later pass skip the
        // rotation.
        if (sect.Parameters.Common.CoordSystem == CoordSystemEnum.Original) {
          sect.RotateAboutAxis(-sect.CantAngle(0));
        }
        sect.UpdateParametersWinLue(analysisParameters.WinlueList[0]);
        sect.Parameters.Common.CoordSystem = CoordSystemEnum.Transformed;
      } break;
      case EvaluationType.Banedanmark: {
        // Applies the same cant rotation as WinLUE when the coordinates are still Original.
        if (sect.Parameters.Common.CoordSystem == CoordSystemEnum.Original) {
          sect.RotateAboutAxis(-sect.CantAngle(0));
        }
        var banParameter = analysisParameters.BanedanmarkList[0];
        sect.UpdateParametersBanedanmark(banParameter);
      } break;
      default: {
        throw new System.InvalidOperationException("unknown enum value: "
                                            + sect.EvaluationType.ToString());
      }
    }

      var treeNode = new System.Windows.Forms.TreeNode(sect.Name)
      {
          Tag = sect,
          ContextMenuStrip = type.ContexMenuNode2,
          ImageIndex = type.ImageIndex,
          SelectedImageIndex = type.ImageIndex
      };

      return treeNode;
  }
   /// <summary>
   /// Rebuilds the right-click menu with one item per filter in parameters.FilterList. The menu is
   /// cleared first because this runs on every right mouse-down and would otherwise pile up items
   /// and click handlers.
   /// </summary>
   private void CreateContextMenuFilterAddParameter()
  {
    System.Windows.Forms.ContextMenuStrip contextMenuStrip = contextMenuFilterAddParameter;
    contextMenuStrip.Items.Clear();
    foreach (var parameterFilter in parameters.FilterList)
    {
      contextMenuStrip.Items.Add(parameterFilter.Name)
        .Click += contexMenuFilterParameters_Add_Click;
    }
  }
   /// <summary>
   /// Adds a new root named after the clicked menu item. Its AnalysisParameters takes Common from
   /// the panel's parameters and, in slot 0, a clone of the filter found by that name.
   /// </summary>
   private void contexMenuFilterParameters_Add_Click(object sender, 
                                                     System.EventArgs e){
    var treeNode = treeViewFiltered.Nodes.Add(((System.Windows.Forms.ToolStripItem)
                                              sender).Text);
    AnalysisParameters newParameters = new AnalysisParameters(1);
    newParameters.Common = parameters.Common;
    newParameters.FilterList[0] = parameters.FilterList.GetByName(treeNode.Text)
                                                 .Clone();
    treeNode.Tag = newParameters;
    treeNode.ContextMenuStrip = contextMenuFilterNode;
    treeNode.ImageIndex = 1;
    treeNode.SelectedImageIndex = treeNode.ImageIndex;
  }
   private void treeViewFiltered_MouseDown(object sender,
                                           System.Windows.Forms.MouseEventArgs e)
  {
    // The right button refreshes the filter menu before it opens, and the left button arms
    // dragging for treeViewFiltered_MouseMove. MouseUp and MouseLeave disarm it again.
    if (e.Button == System.Windows.Forms.MouseButtons.Right)
    {
      CreateContextMenuFilterAddParameter();
      return;
    }
    if (e.Button == System.Windows.Forms.MouseButtons.Left)
    {
      dragDropFilterStart = true;
    }
  }
   private void treeViewFiltered_MouseUp(object sender,
                                         System.Windows.Forms.MouseEventArgs e)
  {
    dragDropFilterStart = false;
  }
   private void treeViewFiltered_MouseLeave(object sender, System.EventArgs e){
    dragDropFilterStart = false;
  }
   /// <summary>
   /// When no label is being edited, hovering returns focus to the tree if the selected node is the
   /// one shown in the parameter panel or the graph, so F2 and Delete reach
   /// treeViewFiltered_KeyDown.
   /// </summary>
   private void treeViewFiltered_MouseHover(object sender, System.EventArgs e){
    if (editingFilterNode || editingEvaluationNode)
    {
      return;
    }
    var treeView = (System.Windows.Forms.TreeView)sender;
    if (treeView.SelectedNode == null)
    {
      return;
    }
    if (panelModifyFilterParameters1.Visible 
                             && panelModifyFilterParameters1.Node
                             == treeView.SelectedNode
      || graphControl.Visible && graphControl.Node == treeView.SelectedNode)
    {
      treeView.Focus();
    }
  }
   /// <summary>
   /// Deletes the selected filter node. It is also called from KeyDown with null arguments, which
   /// it never reads.
   /// </summary>
   private void toolStripItemFilterErase_Click(object sender, System.EventArgs e)
  {
    var selectedNode = treeViewFiltered.SelectedNode;
    if (selectedNode == null)
    {
      return;
    }
    var treeView = selectedNode.TreeView;
    // A child is removed after the shown section and graph are cleared. The display then moves to
    // the tree's new selection, or to the parent root if the group became empty.
    if (selectedNode.Level == 1)
    {
      section.ObjectList.Clear();
      graphControl.ClearGrafik();
      var parentNode = selectedNode.Parent;
      selectedNode.Parent.Nodes.RemoveAt(selectedNode.Index);
      SwitchToNextFilterNode((parentNode.Nodes.Count > 0) ? 
                             treeView.SelectedNode : parentNode);
      return;
    }
    if (selectedNode.Level == 0)
    {
      // An empty root is removed without asking; a root with sections needs confirmation before
      // its children and the graph are cleared.
      if (selectedNode.Nodes == null 
          || selectedNode.Nodes.Count == 0)
      {
        treeView.Nodes.RemoveAt(selectedNode.Index);
        SwitchToNextFilterNode(treeView.SelectedNode);
        return;
      }
      if (parent.MessageBoxYesNo(txtAreYouSureToEraseAllSubsections)
        == System.Windows.Forms.DialogResult.Yes)
      {
        section.ObjectList.Clear();
        graphControl.ClearGrafik();
        selectedNode.Nodes.Clear();
        treeView.Nodes.RemoveAt(selectedNode.Index);
        SwitchToNextFilterNode(treeView.SelectedNode);
      }
    }
  }
   /// <summary>
   /// Clicking the already-selected node raises no AfterSelect, so that node is redisplayed
   /// directly. Any other node is selected, and AfterSelect performs the switch.
   /// </summary>
   private void treeViewFiltered_NodeMouseClick(object sender, 
            System.Windows.Forms.TreeNodeMouseClickEventArgs e)
  {
    progressPercent = 0;
    SetProgressControl(progressBar, progressPercent);
    Parent.AvoidClosing.state = false;
    if (treeViewFiltered.SelectedNode != null && e.Node != null && e.Node
        .Equals(treeViewFiltered.SelectedNode))
    {
      SwitchToNextFilterNode(e.Node);
    }
    else
    {
      ((System.Windows.Forms.TreeView)sender).SelectedNode = e.Node;
    }
    Cursor = System.Windows.Forms.Cursors.Default;
  }
   private void treeViewFiltered_AfterSelect(object sender, 
                      System.Windows.Forms.TreeViewEventArgs e) {
    // Skips the switch while the parameter panel is open for this node, so the graph does not
    // replace the panel being edited.
    if (panelModifyFilterParameters1.Visible && e.Node == 
        panelModifyFilterParameters1.Node)
    {
      return;
    }
    SwitchToNextFilterNode(e.Node);
  }
   /// <summary>
   /// Only levels 0 and 1 are displayed; null or deeper nodes are ignored. SaveCurrentState runs
   /// before the section field is replaced.
   /// </summary>
   private void SwitchToNextFilterNode(System.Windows.Forms.TreeNode node)
  {
    if (node == null)
    {
      return;
    }
    if (node.Level > 1)
    {
      return;
    }
    SaveCurrentState();
    if (node.Level == 0)
    {
      SwitchToFilterGraphicMode(node);
      return;
    }
    SwitchToFilterGraphicMode(node);
  }
   /// <summary>
   /// A root is shown as one combined ClassSection built from its group parameters, with the
   /// original and cut point lists and the objects of all children appended, while
   /// sectionListFilter receives the children themselves. A child is shown through its own
   /// ClassSection, so the section field then refers to the node's object.
   /// </summary>
   private void SwitchToFilterGraphicMode(System.Windows.Forms.TreeNode node)
  {
    if (node == null)
    {
      return;
    }
    ActivatePanel(AnalysisActivePanel.None);
    sectionListFilter.Clear();
    if (node.Level == 0)
    {
      section = new ClassSection(UnitManager, 
                                 (AnalysisParameters)node.Tag);
      foreach (System.Windows.Forms.TreeNode treeNode in node.Nodes)
      {
        var classSection = (ClassSection)treeNode.Tag;
        sectionListFilter.Add(classSection);
        section.OrgFullPliste.AddRange(classSection.OrgFullPliste);
        section.CutMinPliste.AddRange(classSection.CutMinPliste);
        section.ObjectList.AddRange(classSection.ObjectList);
      }
    }
    else
    {
      section = (ClassSection)node.Tag;
    }
    SetToolStrips(ListState.FilteredProfiles, ProfileState.Filtered);
    // graphControl.Init and ZoomExtend run only for the first graph shown, so later switches keep
    // the current view.
    if (!firstGraphShown)
    {
      graphControl.Init(null);
    }
    graphControl.SetSectionToGraf(node);
    if (!firstGraphShown)
    {
      graphControl.ZoomExtend();
      firstGraphShown = true;
    }
    graphControl.Show();
  }
   private void toolStripItemModifyFilterParameters_Click(object sender,
                                                          System.EventArgs e)
  {
    var selectedNode = treeViewFiltered.SelectedNode;
    if (selectedNode != null)
    {
      // Hiding the panel first makes SwitchToFilterParameter show it afresh for the selected node.
      panelModifyFilterParameters1.Visible = false;
      SwitchToFilterParameter(selectedNode);
    }
  }
   /// <summary>
   /// Hides the graph and opens the parameter panel on a Clone() of the node's first filter, taken
   /// from the group parameters for a root or the section parameters for a child.
   /// ModifyFilterParameterEvent later writes the edited filter back.
   /// </summary>
   private void SwitchToFilterParameter(System.Windows.Forms.TreeNode node)
  {
    if (node.Level > 1)
    {
      return;
    }
    graphControl.Hide();
    AnalysisParameterFilter analysisParameterFilter = null;
    if (node.Level == 0)
    {
      analysisParameterFilter = ((AnalysisParameters)node.Tag).FilterList[0];
    }
    else if (node.Level == 1)
    {
      analysisParameterFilter = ((ClassSection)node.Tag).Parameters
                                                 .FilterList[0];
    }
    SetToolStrips(ListState.FilteredProfiles, ProfileState.None);
    if (panelModifyFilterParameters1 == null)
    {
      panelModifyFilterParameters1 = new PanelModifyFilterParameters();
    }
    ActivatePanel(AnalysisActivePanel.ModifyFilterParameter);
    if (analysisParameterFilter != null)
    {
      panelModifyFilterParameters1.Show(this, node, analysisParameterFilter
                                                             .Clone());
    }
  }
   /// <summary>
   /// Receives the parameter panel's result for destNode. "Save" writes parf back and reprocesses,
   /// "Close" offers to save when parf differs from the node's filter, and "Cancel" only redisplays
   /// the node.
   /// </summary>
   private void ModifyFilterParameterEvent(string msg, 
      System.Windows.Forms.TreeNode destNode, AnalysisParameterFilter parf) {
    if (destNode == null)
    {
      return;
    }
    if (msg == "Save")
    {
      Cursor = System.Windows.Forms.Cursors.WaitCursor;
      modified = true;
      // For a root, the filter and the node text are replaced. If the group has sections and the
      // user agrees, each section gets its own parf.Clone() and runs RunBorderlines again, while
      // sections with an empty OrgFullPliste report txtSectionCannotBeChanged and are skipped.
      if (destNode.Level == 0)
      {
        ((AnalysisParameters)destNode.Tag).FilterList[0] = parf;
        destNode.Text = parf.Name;
        if (destNode.Nodes.Count > 0 && Parent.MessageBoxYesNo(
        txtProcessModifiedParameters) == System.Windows.Forms.DialogResult.Yes)
        {
          foreach (System.Windows.Forms.TreeNode treeNode in destNode.Nodes)
          {
            var classSection = (ClassSection)treeNode.Tag;
            if (classSection.OrgFullPliste.Count == 0)
            {
              Parent.MessageBoxError(txtSectionCannotBeChanged);
            }
            else
            {
              classSection.UpdateParametersFiltered(parf.Clone());
              if (!classSection.RunBorderlines())
              {
                Parent.MessageBoxError(txtErrorOnCreatingPolyline);
              }
            }
          }
        }
      }
      else if (destNode.Level == 1)
      {
        // For a child, the node's section becomes the current section and is updated with parf
        // itself.
        section = (ClassSection)destNode.Tag;
        if (section.OrgFullPliste.Count == 0)
        {
          Parent.MessageBoxError(txtSectionCannotBeChanged);
        }
        else
        {
          section.UpdateParametersFiltered(parf);
          if (!section.RunBorderlines())
          {
            Parent.MessageBoxError(txtErrorOnCreatingPolyline);
          }
        }
      }
      // Redisplays the node so the graph shows the new boundaries.
      SwitchToNextFilterNode(destNode);
      Cursor = System.Windows.Forms.Cursors.Default;
      return;
    }
    if (msg == "Close")
    {
      AnalysisParameterFilter analysisParameterFilter = null;
      if (destNode.Level == 0)
      {
        analysisParameterFilter = ((AnalysisParameters)destNode.Tag)
                                                              .FilterList[0];
      }
      if (destNode.Level == 1)
      {
        analysisParameterFilter = ((ClassSection)destNode.Tag).Parameters
                                                     .FilterList[0];
      }
      // Saves through the "Save" path only when both filters exist, IsEqual reports a difference,
      // and the user confirms.
      if (parf != null && analysisParameterFilter != null 
        && !parf.IsEqual(analysisParameterFilter) 
        && Parent.MessageBoxYesNo(txtSaveModifiedParametersToNode) 
                                                  == System.Windows.Forms.DialogResult.Yes)
      {
        ModifyFilterParameterEvent("Save", destNode, parf);
        return;
      }
      return;
    }
    else if (msg == "Cancel")
    {
      SwitchToNextFilterNode(destNode);
    }
  }
   private void treeViewFiltered_KeyDown(object sender,
                                         System.Windows.Forms.KeyEventArgs e)
  {
    var selectedNode = treeViewFiltered.SelectedNode;
    if (selectedNode == null)
    {
      return;
    }
    if (e.KeyCode == System.Windows.Forms.Keys.F2)
    {
      // editingFilterNode is set before label editing starts so that hovering does not pull focus
      // away.
      editingFilterNode = true;
      selectedNode.BeginEdit();
      return;
    }
    if (e.KeyCode == System.Windows.Forms.Keys.Delete)
    {
      toolStripItemFilterErase_Click(null, null);
    }
  }
   private void renameToolStripMenuItem_Click(object sender, System.EventArgs e){
    var selectedNode = treeViewFiltered.SelectedNode;
    if (selectedNode == null)
    {
      return;
    }
    editingFilterNode = true;
    selectedNode.BeginEdit();
  }
   /// <summary>
   /// Displays the node being renamed and marks the tree as editing.
   /// </summary>
   private void treeViewFiltered_BeforeLabelEdit(object sender, 
                           System.Windows.Forms.NodeLabelEditEventArgs e){
    SwitchToNextFilterNode(treeViewFiltered.SelectedNode);
    editingFilterNode = true;
  }
   private void treeViewFiltered_AfterLabelEdit(object sender, 
                       System.Windows.Forms.NodeLabelEditEventArgs e)
  {
    // The label is empty, or null when the edit is cancelled, so editing ends without any change.
    if (string.IsNullOrEmpty(e.Label))
    {
      editingFilterNode = false;
      e.Node.EndEdit(true);
      return;
    }
    // Renaming a root goes through the "Save" path with a renamed filter clone, keeping the
    // filter's Name equal to the node text; the user may then be asked to reprocess the group's
    // sections.
    if (e.Node.Level == 0)
    {
      e.Node.Text = e.Label;
      editingFilterNode = false;
      e.Node.EndEdit(false);
      var analysisParameterFilter = ((AnalysisParameters)e.Node.Tag)
                                                      .FilterList[0].Clone();
      analysisParameterFilter.Name = e.Node.Text;
      ModifyFilterParameterEvent("Save", e.Node, analysisParameterFilter);
      return;
    }
    // Renaming a child also renames its ClassSection.
    if (e.Node.Level == 1)
    {
      e.Node.Text = e.Label;
      ((ClassSection)e.Node.Tag).Name = e.Node.Text;
      editingFilterNode = false;
      e.Node.EndEdit(false);
    }
  }
   /// <summary>
   /// Starts a leaf drag in the evaluation tree once dragDropEvaluationStart is set, and only from
   /// level-2 nodes with the left button. The payload is "E;root,parent,index", e.g. "E;0,2,5" for
   /// leaf 5 under level-1 node 2 of root 0.
   /// </summary>
   private void treeViewEvaluation_MouseMove(object sender,
                                             System.Windows.Forms.MouseEventArgs e){
    var nodeAt = ((System.Windows.Forms.TreeView)sender).GetNodeAt(e.Location);
    if (nodeAt == null)
    {
      return;
    }
    if (!dragDropEvaluationStart)
    {
      return;
    }
    if (nodeAt.Level < 2)
    {
      return;
    }
    if (e.Button == System.Windows.Forms.MouseButtons.Left)
    {
      var text = "E;";
      if (nodeAt.Level == 2)
      {
        text = text + nodeAt.Parent.Parent.Index + "," + nodeAt.Parent.Index
               + "," + nodeAt.Index;
      }
      treeViewEvaluation.AllowDrop = true;
      treeViewEvaluation.DoDragDrop(text, 
                                    System.Windows.Forms.DragDropEffects.Copy 
                                    | System.Windows.Forms.DragDropEffects.Move);
    }
  }
   public void HideTooltip(){
    graphControl.HideTooltip();
  }
   /// <summary>
   /// Shifts the current profile state into lastProfileState before storing the new one and
   /// forwarding it to graphControl.
   /// </summary>
   private void SetToolStrips(ListState lstate, ProfileState pstate){
    currentListState = lstate;
    lastProfileState = currentProfileState;
    currentProfileState = pstate;
    graphControl.SetToolStrips(pstate);
  }
   /// <summary>
   /// Locks the clearance layer and appends two presets cloned from the first filter: txtTunnel
   /// with DiluteMaxDist 10.0 and 0.2 degrees of angle range converted to radians, and txtPlatform
   /// with 0.4 degrees. The presets are read back at indices 1 and 2, which requires FilterList to
   /// hold exactly one entry on entry.
   /// </summary>
   private void CreateDefaultParmeters(AnalysisParameters pars){
    pars.Common.LayerClearance.IsLocked = true;
    pars.FilterList.Add(pars.FilterList[0].Clone());
    var analysisParameterFilter = pars.FilterList[1];
    analysisParameterFilter.Name = txtTunnel;
    analysisParameterFilter.DiluteMaxDist = 10.0;
    analysisParameterFilter.AngleRange = SiAngle.RadFromDeg(0.2);
    analysisParameterFilter.Dummy = 0.0;
    pars.FilterList.Add(pars.FilterList[0].Clone());
    var platformFilter = pars.FilterList[2];
    platformFilter.Name = txtPlatform;
    platformFilter.DiluteMaxDist = 10.0;
    platformFilter.AngleRange = SiAngle.RadFromDeg(0.4);
    platformFilter.Dummy = 0.0;
  }
}
}

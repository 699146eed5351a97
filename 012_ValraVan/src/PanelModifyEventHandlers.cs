/*
 * Handlers of the filter, DXF and ClearRoute parameter editors: the message ("Save", "Close" or
 * "Cancel"), the tree node edited and the edited parameter set.
 */
using System.Windows.Forms;

namespace ValraVan
{
	public delegate void PanelModifyFilterEventHandler(string msg, TreeNode node, AnalysisParameterFilter parameters);

	public delegate void PanelModifyDxfEventHandler(string msg, TreeNode node, AnalysisParameterDxf parameters);

	public delegate void PanelModifyClearRouteEventHandler(string msg, TreeNode node, AnalysisParameterClearRoute parameters);
}

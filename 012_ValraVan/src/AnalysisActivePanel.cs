/*
 * The editor panels and the graph control of AnalysisDataPanel, of which ActivatePanel shows
 * exactly one (None hides them all).
 */
namespace ValraVan
{
	public enum AnalysisActivePanel
	{
		None,
		ModifyCommonParameter,
		ModifyFilterParameter,
		ModifyDxfParameter,
		ModifyClearRouteParameter,
		ModifyWinLueParameter,
		ModifyOverheadLinesParameter,
		ModifyBanedanmarkParameter,
		GraphControl,
	}
}

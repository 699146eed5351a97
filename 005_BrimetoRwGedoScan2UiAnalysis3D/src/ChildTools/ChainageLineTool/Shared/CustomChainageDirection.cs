/*
 * Direction of a list of user-given stations along the track: fewer than two give no direction,
 * a list that does not move strictly one way is invalid.
 */
namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ChainageLineTool.Shared;

public enum CustomChainageDirection
{
    UnknownLessThanTwoPoints,
    Ascending,
    Descending,
    Invalid,
}

/*
 * Carries the kind of warning raised during a move, as a settable MoveWarningType value.
 */
using Brimeto.Callarel.ServiceManager.Sdk.Enumerations;

namespace Brimeto.Callarel.ServiceManager.Sdk.Models;

public class MoveWarning
{
  public MoveWarningType Type { get; set; }
}

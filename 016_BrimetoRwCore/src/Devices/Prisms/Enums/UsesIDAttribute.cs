/*
 * Marks a PrismType field as using a target ID; the parameterless form means true.
 */
using System;

namespace Brimeto.Rw.Core.Devices.Prisms.Enums
{
  public class UsesIDAttribute : Attribute
  {
    public UsesIDAttribute() : this(true)
    { }

    public UsesIDAttribute(bool usesId)
    { this.UsesId = usesId; }
    
    public bool UsesId { get; }
  }
}

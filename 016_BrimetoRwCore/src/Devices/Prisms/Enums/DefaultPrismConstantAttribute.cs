/*
 * Marks a PrismType field with its default prism constant, read back by reflection.
 */
using System;

namespace Brimeto.Rw.Core.Devices.Prisms.Enums
{
  public class DefaultPrismConstantAttribute : Attribute
  {
    public DefaultPrismConstantAttribute(double pc)
    { this. PrismConstant = pc; }

    public double PrismConstant { get; }
  }
}

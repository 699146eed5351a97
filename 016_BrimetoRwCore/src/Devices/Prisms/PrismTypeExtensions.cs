/*
 * Reads the UsesID and DefaultPrismConstant attributes from the PrismType field whose name matches
 * the value's ToString(). When no attribute is there, it falls back to false and NaN.
 */
using System;
using System.Reflection;
using Brimeto.Rw.Core.Devices.Prisms.Enums;

namespace Brimeto.Rw.Core.Devices.Prisms
{
  public static class PrismTypeExtensions
  {
    public static bool UsesID(this PrismType prismType)
    {
      var attribute = _getTargetAttribute<UsesIDAttribute>(prismType);

      if (attribute == null)
        return false;

      return attribute.UsesId;
    }


    public static double GetDefaultPrismConstant(this PrismType prismType)
    {
      var attribute = _getTargetAttribute<DefaultPrismConstantAttribute>(prismType);

      if (attribute == null)
        return double.NaN;

      return attribute.PrismConstant;
    }


    private static T _getTargetAttribute<T>(this PrismType prismType) where T : Attribute
    {
      string name = prismType.ToString();
      if (name == null)
        return default(T);

      // A value that is not a named member, e.g. (PrismType)999, formats as "999", finds no field
      // and yields the default.
      var mi = typeof(PrismType).GetField(name);
      if (mi == null)
        return default(T);

      return (T) Attribute.GetCustomAttribute(mi, typeof(T));
    }
  }
}

/*
 * Compares bogies by object identity, so that one bogie instance shared by several wagons counts
 * as a single dictionary key when a composition is written.
 */
using System.Collections.Generic;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic.Composition.Model;

namespace Brimeto.Rw.IO.ClearanceProfiles.Dynamic.Composition
{
  internal sealed class BogieReferenceComparer : IEqualityComparer<Bogie>
  {
    public bool Equals(Bogie x, Bogie y)
    {
      return ReferenceEquals(x, y);
    }

    public int GetHashCode(Bogie obj)
    {
      return obj.GetHashCode();
    }
  }
}

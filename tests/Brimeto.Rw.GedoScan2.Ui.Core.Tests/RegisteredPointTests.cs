/*
 * Two points with the same number and position but different codes are equal, give the same hash
 * and are found in a HashSet, so the code plays no part in equality.
 */
using System;
using System.Collections.Generic;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;
using Xunit;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Tests
{
    public class RegisteredPointTests
    {
        [Fact]
        public void Points_equal_by_number_and_position_are_found_in_a_hash_set_whatever_their_code()
        {
            var signal = new RegisteredPoint("7", new Point3D(10, 20, 3), "SIG", DateTime.Now);
            var mast = new RegisteredPoint("7", new Point3D(10, 20, 3), "MAST", DateTime.Now);

            Assert.Equal(signal, mast);
            Assert.Equal(signal.GetHashCode(), mast.GetHashCode());
            Assert.Contains(mast, new HashSet<RegisteredPoint> { signal });
        }
    }
}

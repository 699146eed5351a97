using System;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.UserControls.RegisteredPointList.EditPointsDialog;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;
using Xunit;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.Tests
{
    /// <summary>
    /// Editing a registered point's number in the edit dialog: the number is stored trimmed, so
    /// it is checked for use trimmed.
    /// </summary>
    public class PointEditTests
    {
        [Fact]
        public void NumberInUseIsRejectedWithTrailingBlank()
        {
            var one = new RegisteredPoint("1", new Point3D(0, 0, 0), DateTime.Now);
            var two = new RegisteredPoint("2", new Point3D(1, 0, 0), DateTime.Now);
            var vm = new PointEditViewModel(one, new[] { one, two }, _ => { });

            vm.PointNumber = "2 ";
            Assert.True(vm.HasErrors);

            // The point's own number with a blank is not in use by another point.
            vm.PointNumber = "1 ";
            Assert.False(vm.HasErrors);
        }

        [Fact]
        public void SameNewNumberInTwoRowsIsRejected()
        {
            var one = new RegisteredPoint("1", new Point3D(0, 0, 0), DateTime.Now);
            var two = new RegisteredPoint("2", new Point3D(1, 0, 0), DateTime.Now);
            var all = new[] { one, two };
            var first = new PointEditViewModel(one, all, _ => { });
            var second = new PointEditViewModel(two, all, _ => { });
            first.Rows = second.Rows = new[] { first, second };

            first.PointNumber = "3";
            second.PointNumber = "3";
            Assert.True(second.HasErrors);
        }
    }
}

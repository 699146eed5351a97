/*
 * Builds two manual station equations on the shared straight test track and gives them custom
 * chainages. It recalculates both against the whole list and checks that the chainage line they
 * make redefines the track so that its global station jumps after the second equation's point.
 */
using System.Collections.Generic;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ChainageLineTool.ManualStationEquations;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ChainageLineTool.Shared;
using Xunit;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.Tests
{
    /// <summary>
    /// Manual station equations on a straight 100 m track redefine its chainage.
    /// </summary>
    public class ChainageLineToolTests
    {
        [Fact]
        public void StationEquationJumpsTheChainageAfterItsPoint()
        {
            SdeFixture.LoadSettings();
            var track = ProfileTextOutputTests.StraightTrack();
            var list = new List<StationEquationViewModel>();
            var begin = new StationEquationViewModel(track, track.EvaluateAtInternalStation(track.InternalBeginStation));
            // With fewer than two points no chainage direction is known yet, so the first equation
            // is initialised with the unknown direction before its custom station is set to 5000.
            begin.InitializeCustomStation(list, CustomChainageDirection.UnknownLessThanTwoPoints);
            list.Add(begin);
            begin.CustomStation = 5000;

            var middle = new StationEquationViewModel(track, track.EvaluateAtLocalStation(track.LocalBeginStation + 50));
            middle.InitializeCustomStation(list, CustomChainageDirection.UnknownLessThanTwoPoints);
            // The proposed station for a point 50 m past the begin follows the running chainage of
            // the first equation: 5000 + 50 = 5050.
            Assert.Equal(5050, middle.CustomStation, 3);
            list.Add(middle);
            middle.CustomStation = 6000;
            foreach (var eq in list)
            {
                // Once both equations are in the list, each one is recalculated against all of
                // them with an ascending direction, which sets the equation flag and the offset
                // checked below.
                eq.UpdateCalculatedGlobalStationAndOffset(list, CustomChainageDirection.Ascending);
            }

            Assert.True(middle.IsEquation);
            // The offset is the jump at the middle point: its custom value 6000 minus the 5050 the
            // chainage would otherwise give there.
            Assert.Equal(950, middle.ResultingStationOffset, 3);

            var line = StationEquationViewModel.CreateChainageLine(list, true);
            var redefined = new BSplineTrack(track.LocalTrack, line, track.Metadata);

            // Before the equation the chainage runs on from 5000 (40 m gives 5040); after it, it
            // restarts from 6000 (60 m gives 6000 + 10 = 6010).
            Assert.Equal(5040, redefined.EvaluateAtLocalStation(track.LocalBeginStation + 40).GlobalStation.Value, 3);
            Assert.Equal(6010, redefined.EvaluateAtLocalStation(track.LocalBeginStation + 60).GlobalStation.Value, 3);
        }
    }
}

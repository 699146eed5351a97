using System;
using System.Collections.Generic;
using System.IO;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ChainageLineTool.ManualStationEquations;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ChainageLineTool.Shared;
using Brimeto.Rw.Wpf.Core;
using Xunit;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.Tests
{
    /// <summary>
    /// Manual station equations on a straight 100 m track redefine its chainage.
    /// </summary>
    public class ChainageLineToolTests
    {
        private static readonly object SettingsGate = new object();

        /// <summary>Unit styles are read from the core settings, loaded once from a fresh file.</summary>
        internal static void LoadSettings()
        {
            lock (SettingsGate)
            {
                try
                {
                    _ = WpfCoreSettings.Default;
                }
                catch (InvalidOperationException)
                {
                    WpfCoreSettings.Load(Path.Combine(Path.GetTempPath(), "a3d-tests-" + Guid.NewGuid().ToString("N") + ".ini"));
                }
            }
        }

        [Fact]
        public void StationEquationJumpsTheChainageAfterItsPoint()
        {
            LoadSettings();
            var track = ProfileTextOutputTests.StraightTrack();
            var list = new List<StationEquationViewModel>();
            var begin = new StationEquationViewModel(track, track.EvaluateAtInternalStation(track.InternalBeginStation));
            begin.InitializeCustomStation(list, CustomChainageDirection.UnknownLessThanTwoPoints);
            list.Add(begin);
            begin.CustomStation = 5000;

            var middle = new StationEquationViewModel(track, track.EvaluateAtLocalStation(track.LocalBeginStation + 50));
            middle.InitializeCustomStation(list, CustomChainageDirection.UnknownLessThanTwoPoints);
            Assert.Equal(5050, middle.CustomStation, 3);
            list.Add(middle);
            middle.CustomStation = 6000;
            foreach (var eq in list)
            {
                eq.UpdateCalculatedGlobalStationAndOffset(list, CustomChainageDirection.Ascending);
            }

            Assert.True(middle.IsEquation);
            Assert.Equal(950, middle.ResultingStationOffset, 3);

            var line = StationEquationViewModel.CreateChainageLine(list, true);
            var redefined = new BSplineTrack(track.LocalTrack, line, track.Metadata);

            Assert.Equal(5040, redefined.EvaluateAtLocalStation(track.LocalBeginStation + 40).GlobalStation.Value, 3);
            Assert.Equal(6010, redefined.EvaluateAtLocalStation(track.LocalBeginStation + 60).GlobalStation.Value, 3);
        }
    }
}

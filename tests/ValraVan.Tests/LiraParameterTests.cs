/*
 * Round-trips a winlue parameter set through LiraParameterPanel. SetWinLueParameters fills the
 * editor, GetWinLueParameters builds a new set from it, and IsEqual compares the two. The panel is
 * created and disposed on the UI thread.
 */
using System;
using System.Threading;
using ValraVan.Forms.Analysis.Lira;
using ValraVan.LiraExport.Enums;
using Xunit;

namespace ValraVan.Tests
{
    public class LiraParameterTests
    {
        [Fact]
        public void The_winlue_parameters_come_back_unchanged_from_the_editor_panels()
        {
            var p = new AnalysisParameterWinlue("Set A")
            {
                FileHorAlign = "/data/track.tdt",
                FileVerAlign = "/data/track.hdt",
                FileCant = "/data/track.udt",
                // Without a chainage file no alignment refers to a chainage line.
                VerticalAlignmentRefersToChainage = false,
                FileClearance = "/data/gc.dxf",
                DbNr = DbNr.Hamburg,
                Richtkz = RichtKennzeichen.Gegenrichtungsgleis,
                Guete = Guete.Links,
                StrGegenst = "Brücke",
                Strecke = "6100",
                GleisNr = "2",
                KnEntfern = 12.345,
                Spurweite = 1437,
                KmKilometer = 12,
                KmMeter = 345.678,
                DatumErst = new DateTime(2021, 3, 4),
                MessDatum = new DateTime(2021, 3, 2),
            };
            AnalysisParameterWinlue back = null;
            UiThread.Run(() =>
            {
                using (var panel = new LiraParameterPanel())
                {
                    panel.SetWinLueParameters(p);
                    back = panel.GetWinLueParameters(null);
                }
            });

            // The name is copied over before comparing, so IsEqual checks every other field and
            // the name the panel returns plays no part.
            back.Name = p.Name;
            Assert.True(p.IsEqual(back));
        }
    }
}

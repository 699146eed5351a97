/*
 * Tests run each public call of the static ScanOfficeDatabase against a fresh SQLite-style
 * database file that the constructor creates and migrates and Dispose closes and deletes. Profile
 * entries hang off the standard profile group, export entries link a profile entry to an export
 * group, and each group or entry may point to a Setting row through SettingsID. Most tests build
 * that chain first (setting, then group, then entry), because each save fills in the generated ID
 * that the next object needs. The settings tests cover how an entry falls back to its group's
 * setting, how removal and group deletion cascade, and how ClearRoute tracks travel with their
 * setting.
 */
using System;
using System.IO;
using System.Linq;
using Brimeto.Rw.GedoScan2.DB;
using Brimeto.Rw.GedoScan2.DB.ComplexTypes;
using Brimeto.Rw.GedoScan2.DB.Models;
using Xunit;

namespace Brimeto.Rw.GedoScan2.DB.Tests
{
    /// <summary>
    /// ScanOfficeDatabase keeps one static database path, so all tests that share it must sit in
    /// one xUnit collection, which runs them one after another rather than in parallel.
    /// </summary>
    [Collection("ScanOfficeDatabase")]
    public class ScanOfficeDatabaseTests : IDisposable
    {
        private readonly string _directory;

        public ScanOfficeDatabaseTests()
        {
            // The GUID folder keeps parallel or leftover runs apart; the database sits one level
            // down in 4_Database, so Dispose removes the GUID folder and everything under it.
            _directory = Path.Combine(Path.GetTempPath(), "gs2db-" + Guid.NewGuid().ToString("N"), "4_Database");
            Directory.CreateDirectory(_directory);
            // The path has to be set before any other call; EveryCallFailsBeforeAPathIsSet shows
            // that calls throw once it is cleared again.
            ScanOfficeDatabase.SetDatabasePath(Path.Combine(_directory, "GedoScanOffice2.db"));
            // Migration builds the whole schema on the still missing file, so each test starts
            // from empty tables.
            ScanOfficeDatabase.MigrateDatabase();
        }

        public void Dispose()
        {
            // The database is closed before the folder is deleted, so no handle on the file is
            // still open when it is removed.
            ScanOfficeDatabase.CloseDatabase();
            Directory.Delete(Path.GetDirectoryName(_directory), true);
        }

        [Fact]
        public void MigrateCreatesTheSchemaOnANewFile()
        {
            Assert.True(File.Exists(Path.Combine(_directory, "GedoScanOffice2.db")));
            // Each expected table is checked by name, and the name is passed as the assertion
            // message so a failure says which table is missing.
            foreach (var table in new[] { "ProfileGroup", "ProfileEntry", "SectionMetaData", "ExportGroup", "ExportEntry",
                         "DxfSetting", "WinLueSetting", "ElroNorSetting", "ClearRouteSetting", "ClearRouteTrack",
                         "DeactivatedRegion", "DeactivatedRegionsPoint", "PolyLineAnnotation", "PolyLineAnnotationPoint", "DimensioningAnnotation" })
            {
                Assert.True(ScanOfficeDatabase.CheckIfTableExist(table), table);
            }
            // Migration leaves no table named Setting; the setting types are stored in their own
            // tables, such as DxfSetting or ElroNorSetting.
            Assert.False(ScanOfficeDatabase.CheckIfTableExist("Setting"));
        }

        /// <summary>
        /// Adds a profile entry to the standard group; SaveProfileEntry fills in ProfileEntryID on
        /// the object it is given, and the callers read that ID back.
        /// </summary>
        private static ProfileEntry AddProfile(string sectionFile)
        {
            // The standard group is there right after migration, as
            // ProfileEntryWithStationIsStoredAndReadBack shows by reading back its name
            // "Standard".
            var group = ScanOfficeDatabase.GetStandardGroup();
            var entry = new ProfileEntry { SectionFile = sectionFile, ProfileGroupID = group.ProfileGroupID };
            ScanOfficeDatabase.SaveProfileEntry(entry);
            return entry;
        }

        [Fact]
        public void ProfileEntryWithStationIsStoredAndReadBack()
        {
            var entry = AddProfile("s1.sec");
            // The metadata points to the entry by ProfileEntryID and is still read back through
            // the entry, as read.SectionMetaData.
            ScanOfficeDatabase.SaveSectionMetaData(new SectionMetaData
            {
                ProfileEntryID = entry.ProfileEntryID,
                DbStation = new DBStation(1234.5, true),
                Track = "T1",
                MeasurementDate = new DateTime(2024, 5, 6)
            });

            Assert.True(ScanOfficeDatabase.ExistsProfileEntry("s1.sec"));
            var read = ScanOfficeDatabase.GetProfileEntryByID(entry.ProfileEntryID);
            Assert.Equal("s1.sec", read.SectionFile);
            // DBStation keeps both the station value and the over-length flag, so 1234.5 and true
            // must both come back.
            Assert.Equal(1234.5, read.SectionMetaData.DbStation.Station);
            Assert.True(read.SectionMetaData.DbStation.IsOverLength);
            Assert.Equal("Standard", ScanOfficeDatabase.GetProfileGroupByID(read.ProfileGroupID).Name);
            // Only one profile entry exists in the standard group, because every test starts on a
            // fresh database.
            Assert.Single(ScanOfficeDatabase.GetProfileEntriesForGroup(read.ProfileGroupID));
        }

        [Fact]
        public void ExportEntryFallsBackToTheGroupSettingUntilItHasItsOwn()
        {
            var groupSetting = new DxfSetting { Name = "group", Customer = "C" };
            ScanOfficeDatabase.SaveSetting(groupSetting);
            // A group is tied to its setting only by SettingsID, so the setting must be saved
            // first to get its generated SettingID.
            var group = new ExportGroup { Name = "E", Type = 1, SettingsID = groupSetting.SettingID };
            ScanOfficeDatabase.SaveExportGroup(group);
            // The entry gets no SettingsID of its own, so the fallback lookup below has to take
            // the group's setting.
            var entry = new ExportEntry { ExportGroupID = group.ExportGroupID, ProfileEntryID = AddProfile("s2.sec").ProfileEntryID };
            ScanOfficeDatabase.SaveExportEntry(entry);

            // The lookup takes the entry's ID, finds its group and returns the group's setting,
            // here the one with Customer "C".
            var fallback = ScanOfficeDatabase.GetFallBackSettingFromGroup<DxfSetting>(entry.ExportEntryID);
            Assert.Equal("C", fallback.Customer);
            // Left at 0 on insert, the batch layout takes the database defaults.
            Assert.Equal(15, fallback.BatchExportHorizontalOffset);
            Assert.Equal(5, fallback.BatchExportMaxColumns);

            // BatchExportMaxColumns set to 3 is not the default of 5 that the group setting got,
            // so this value proves the entry's own row is read.
            var own = new DxfSetting { Name = "own", Customer = "D", BatchExportMaxColumns = 3 };
            ScanOfficeDatabase.SaveSetting(own);
            // Saving the entry again with its new SettingsID updates the same row, because
            // ExportEntryID was filled in by the first save.
            entry.SettingsID = own.SettingID;
            ScanOfficeDatabase.SaveExportEntry(entry);
            Assert.Equal("D", ScanOfficeDatabase.GetSettingByID<DxfSetting>(ScanOfficeDatabase.GetExportEntryByID(entry.ExportEntryID).SettingsID).Customer);
            Assert.Equal(3, ScanOfficeDatabase.GetSettingByID<DxfSetting>(own.SettingID).BatchExportMaxColumns);

            // Removing the entry's own setting both resets the entry's SettingsID to 0 and deletes
            // the DxfSetting row, as the next three checks show.
            ScanOfficeDatabase.RemoveSettingFromExportEntry<DxfSetting>(entry);
            Assert.Equal(0, ScanOfficeDatabase.GetExportEntryByID(entry.ExportEntryID).SettingsID);
            Assert.Null(ScanOfficeDatabase.GetSettingByID<DxfSetting>(own.SettingID));
            // The group keeps its own setting, so it still returns Customer "C".
            Assert.Equal("C", ScanOfficeDatabase.GetSettingFromGroup<DxfSetting>(group.ExportGroupID).Customer);
        }

        [Fact]
        public void DeletingAGroupsSettingsAlsoDeletesItsEntriesOwnSettings()
        {
            // Three separate settings: one for the group, one owned by an entry, and one linked to
            // nothing, which must survive the deletion.
            var groupSetting = new ElroNorSetting { Name = "g", Date = DateTime.Today };
            var own = new ElroNorSetting { Name = "o", Date = DateTime.Today };
            var other = new ElroNorSetting { Name = "x", Date = DateTime.Today };
            ScanOfficeDatabase.SaveSetting(groupSetting);
            ScanOfficeDatabase.SaveSetting(own);
            ScanOfficeDatabase.SaveSetting(other);
            var group = new ExportGroup { Name = "B", Type = 3, SettingsID = groupSetting.SettingID };
            ScanOfficeDatabase.SaveExportGroup(group);
            var profileEntryID = AddProfile("s5.sec").ProfileEntryID;
            // Both entries use the same profile entry; only the first has a setting of its own.
            ScanOfficeDatabase.SaveExportEntry(new ExportEntry { ExportGroupID = group.ExportGroupID, ProfileEntryID = profileEntryID, SettingsID = own.SettingID });
            // The second entry has SettingsID left at 0, so the cascade also has to get through
            // entries without a setting.
            ScanOfficeDatabase.SaveExportEntry(new ExportEntry { ExportGroupID = group.ExportGroupID, ProfileEntryID = profileEntryID });

            // Given the group and its setting ID, the call deletes that setting and every own
            // setting of the group's entries, leaving settings outside the group alone.
            ScanOfficeDatabase.DeleteSettingsForExportGroup<ElroNorSetting>(group.ExportGroupID, groupSetting.SettingID);

            Assert.Null(ScanOfficeDatabase.GetSettingByID<ElroNorSetting>(groupSetting.SettingID));
            Assert.Null(ScanOfficeDatabase.GetSettingByID<ElroNorSetting>(own.SettingID));
            Assert.Equal("x", ScanOfficeDatabase.GetSettingByID<ElroNorSetting>(other.SettingID).Name);
        }

        [Fact]
        public void ClearRouteSettingKeepsItsTracksAndTakesOverTheGroupFields()
        {
            var groupSetting = new ClearRouteSetting { Name = "g", CustomerID = "N1" };
            // Tracks belong to the setting's Tracks collection and are saved with it in the same
            // SaveSetting call.
            groupSetting.Tracks.Add(new ClearRouteTrack { OrderNumber = 1, LeftRail = new DBCoordinate2D(-0.75, 0.1), RightRail = new DBCoordinate2D(0.75, 0.2) });
            ScanOfficeDatabase.SaveSetting(groupSetting);
            var own = new ClearRouteSetting { Name = "o", CustomerID = "X" };
            own.Tracks.Add(new ClearRouteTrack { OrderNumber = 2, LeftRail = new DBCoordinate2D(1, 2), RightRail = new DBCoordinate2D(3, 4) });
            ScanOfficeDatabase.SaveSetting(own);
            var group = new ExportGroup { Name = "CR", Type = 4, SettingsID = groupSetting.SettingID };
            ScanOfficeDatabase.SaveExportGroup(group);
            var entry = new ExportEntry { ExportGroupID = group.ExportGroupID, ProfileEntryID = AddProfile("s3.sec").ProfileEntryID, SettingsID = own.SettingID };
            ScanOfficeDatabase.SaveExportEntry(entry);

            // The group setting is read with its one track; the checks cover one coordinate from
            // each rail.
            var read = ScanOfficeDatabase.GetClearRouteSettingWithTracks(groupSetting.SettingID);
            var track = Assert.Single(read.Tracks);
            Assert.Equal(-0.75, track.LeftRail.X);
            Assert.Equal(0.2, track.RightRail.Y);

            // Taking over copies the group's fields into the entry's own setting but keeps that
            // setting's tracks: CustomerID becomes "N1" while the track with RightRail.Y 4 is
            // still there.
            ScanOfficeDatabase.TakeOverClearRouteSetting(entry);
            var taken = ScanOfficeDatabase.GetClearRouteSettingWithTracks(own.SettingID);
            Assert.Equal("N1", taken.CustomerID);
            Assert.Equal(4, Assert.Single(taken.Tracks).RightRail.Y);
        }

        [Fact]
        public void ClearancePolylineIsKeptApartFromTheOtherLayers()
        {
            var group = new ExportGroup { Name = "P" };
            ScanOfficeDatabase.SaveExportGroup(group);
            var entry = new ExportEntry { ExportGroupID = group.ExportGroupID, ProfileEntryID = AddProfile("s4.sec").ProfileEntryID };
            ScanOfficeDatabase.SaveExportEntry(entry);
            // A local helper builds a one-point polyline on the given layer for this entry, with x
            // as a marker to tell the lines apart later.
            PolyLineAnnotation Line(string layer, double x) => new PolyLineAnnotation
            {
                ExportEntryID = entry.ExportEntryID,
                Layer = layer,
                PolyLineAnnotationPointPoints = new[] { new PolyLineAnnotationPoint { Coordinate = new DBCoordinate2D(x, 1) } }
            };

            Assert.True(ScanOfficeDatabase.SaveClearanceProfile(Line("Clearance", 1)));
            // A second clearance profile for the same entry replaces the first, so together with
            // "Other" only two annotations are counted.
            Assert.True(ScanOfficeDatabase.SaveClearanceProfile(Line("Clearance", 2)));
            Assert.True(ScanOfficeDatabase.SavePolyLine(Line("Other", 3)));
            Assert.Equal(2, ScanOfficeDatabase.GetPolyLineAnnotations(entry.ExportEntryID).Length);

            // This removes every polyline except the clearance profile and returns true because
            // something was removed.
            Assert.True(ScanOfficeDatabase.RemoveAdditionalPolyLines(entry.ExportEntryID));
            var left = Assert.Single(ScanOfficeDatabase.GetPolyLineAnnotations(entry.ExportEntryID));
            // The clearance line that is left is the second one saved, with x = 2.
            Assert.Equal(2, Assert.Single(left.PolyLineAnnotationPointPoints).Coordinate.X);
            // Nothing else is left to remove, so a second call returns false.
            Assert.False(ScanOfficeDatabase.RemoveAdditionalPolyLines(entry.ExportEntryID));
        }

        [Fact]
        public void EveryCallFailsBeforeAPathIsSet()
        {
            // Closing clears the path that the constructor set; Dispose calls CloseDatabase again
            // afterwards.
            ScanOfficeDatabase.CloseDatabase();
            Assert.Throws<InvalidOperationException>(() => ScanOfficeDatabase.GetProfileGroups());
        }
    }
}

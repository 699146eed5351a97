/*
 * Wraps every database operation of the program in static methods, each of which opens a fresh
 * context from DatabaseContextFactory, does one unit of work and disposes the context before
 * returning. SetDatabasePath must run before any other call, and MigrateDatabase brings the schema
 * up to date. Entities come back detached, so navigation properties are filled only where a method
 * eagerly loads them with Include. Export entries hold an optional own setting (SettingsID above
 * zero) and otherwise fall back to their export group's setting. Polyline annotations on the
 * "Clearance" layer are handled apart from all other layers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Brimeto.Rw.GedoScan2.DB.Models;


namespace Brimeto.Rw.GedoScan2.DB
{
    /// <summary>
    /// Holds no state of its own; the only shared state is the path kept in DatabaseContextFactory.
    /// </summary>
    public static class ScanOfficeDatabase
    {

        /// <summary>
        /// Stores the path in the factory, so every context opened afterwards uses this database
        /// file; CloseDatabase passes null here.
        /// </summary>
        public static void SetDatabasePath(string databasePath)
        {
            DatabaseContextFactory.Path = databasePath;
        }

        /// <summary>
        /// Applies all pending migrations to the database at the current path, creating the file if
        /// it does not exist yet.
        /// </summary>
        public static void MigrateDatabase()
        {
            using (var dbContext = DatabaseContextFactory.GetContext())
            {
                dbContext.Database.Migrate();  //update the database to last migration
            }
        }

        /// <summary>
        /// Delegates to DatabaseContext.CheckTableExists with a short-lived context.
        /// </summary>
        public static bool CheckIfTableExist(string tableName)
        {
            using (var dbContext = DatabaseContextFactory.GetContext()) 
            {
                return dbContext.CheckTableExists(tableName);
            }
        }

        /// <summary>
        /// Clearing the SQLite connection pools closes the pooled connections that are still
        /// holding the file open, and the path is reset afterwards. This order lets the file be
        /// moved or deleted once the call returns.
        /// </summary>
        public static void CloseDatabase()
        {
            SqliteConnection.ClearAllPools();
            SetDatabasePath(null);
        }

        /// <summary>
        /// Update attaches the whole setting graph; it works for any derived setting type because
        /// they all live in the Settings set.
        /// </summary>
        public static void SaveSetting(Setting setting)
        {
            using (DatabaseContext datanaseContext = DatabaseContextFactory.GetContext())
            {
                datanaseContext.Settings.Update(setting);
                datanaseContext.SaveChanges();
            }
        }

        /// <summary>
        /// OfType narrows the Settings set to the derived type T before matching the ID. The call
        /// returns default(T) when no setting of that type has the ID.
        /// </summary>
        public static T GetSettingByID<T>(long settingID)
        {
            using (DatabaseContext databaseContext = DatabaseContextFactory.GetContext())
            {
                return databaseContext.Settings.OfType<T>().FirstOrDefault(d => (d as Setting).SettingID.Equals(settingID));
            }
        }

        /// <summary>
        /// Resolves the setting an export entry falls back to when it has no own setting. It does
        /// this in two queries, first the entry's group SettingsID and then the setting of type T
        /// with that ID. First throws when the entry is missing or the group's setting is not of
        /// type T.
        /// </summary>
        public static T GetFallBackSettingFromGroup<T>(long exportEntryID)
        {
            using (DatabaseContext databaseContext = DatabaseContextFactory.GetContext())
            {
                var settingID = databaseContext.ExportEntries.Include(e => e.ExportGroup)
                    .Where(e => e.ExportEntryID.Equals(exportEntryID))
                    .Select(g => g.ExportGroup.SettingsID).First();

                return databaseContext.Settings.OfType<T>().First(d => (d as Setting).SettingID.Equals(settingID));
            }
        }

        /// <summary>
        /// The group must exist, because Find returns null for an unknown ID and SettingsID is then
        /// read from it.
        /// </summary>
        public static T GetSettingFromGroup<T>(long exportGroupID)
        {
            using (DatabaseContext databaseContext = DatabaseContextFactory.GetContext())
            {
                var settingID = databaseContext.ExportGroups.Find(exportGroupID).SettingsID;
                return databaseContext.Settings.OfType<T>().First(d => (d as Setting).SettingID.Equals(settingID));
            }
        }

        /// <summary>
        /// Deletes an export entry's own setting so the entry falls back to its group's setting
        /// again. A null entry or a SettingsID of zero leaves everything unchanged.
        /// </summary>
        public static void RemoveSettingFromExportEntry<T>(ExportEntry exportEntry)
        {
            if (exportEntry == null)
            {
                return;
            }

            using (DatabaseContext databaseContext = DatabaseContextFactory.GetContext())
            {
                if (exportEntry.SettingsID > 0)
                {
                    var settings = databaseContext.Settings.OfType<T>().First(d => (d as Setting).SettingID.Equals(exportEntry.SettingsID));
                    if (settings != null)
                    {
                        databaseContext.Remove(settings);
                    }
                    // This also changes the caller's object, so it shows SettingsID 0 after the
                    // call. The delete and the entry update are committed together in the single
                    // SaveChanges below.
                    exportEntry.SettingsID = 0;
                    databaseContext.Update(exportEntry);
                    databaseContext.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Removes a group's setting together with every own setting of the group's export entries,
        /// all in one SaveChanges. For example, with group setting 7 and entries holding SettingsID
        /// 0, 12 and 15, the settings 7, 12 and 15 are deleted.
        /// </summary>
        public static void DeleteSettingsForExportGroup<T>(long exportGroupID, long settingsID)
        {
            using (DatabaseContext databaseContext = DatabaseContextFactory.GetContext())
            {
                // The IDs are collected first. Entries with SettingsID 0 have no own setting and
                // are skipped.
                var exportEntrySettingIDs = databaseContext.ExportEntries.Where(e => e.ExportGroupID.Equals(exportGroupID) && e.SettingsID > 0).Select(s => s.SettingsID).ToArray();

                var settings = databaseContext.Settings.OfType<T>().First(d => (d as Setting).SettingID.Equals(settingsID));
                databaseContext.Remove(settings);

                foreach (var settingID in exportEntrySettingIDs)
                {
                    // Each lookup uses First, so every collected ID must point to a setting of
                    // type T.
                    settings = databaseContext.Settings.OfType<T>().First(d => (d as Setting).SettingID.Equals(settingID));
                    databaseContext.Remove(settings);
                }
                databaseContext.SaveChanges();
            }
        }

        /// <summary>
        /// Tracks are included here because the context is disposed before the caller reads them.
        /// It returns null when no ClearRouteSetting has the ID.
        /// </summary>
        public static ClearRouteSetting GetClearRouteSettingWithTracks(long settingsID)
        {
            using (DatabaseContext databaseContext = DatabaseContextFactory.GetContext())
            {
                return databaseContext.Settings.OfType<ClearRouteSetting>().Include(c => c.Tracks).FirstOrDefault(c => c.SettingID.Equals(settingsID));
            }
        }

        /// <summary>
        /// Copies the group's clear route fields onto the entry's own setting while leaving its
        /// Tracks as they are. The entry must have an own setting (SettingsID above zero),
        /// otherwise no setting is found to copy into.
        /// </summary>
        public static void TakeOverClearRouteSetting(ExportEntry exportEntry)
        {
            using (DatabaseContext databaseContext = DatabaseContextFactory.GetContext())
            {
                // Both helpers open their own contexts. The outer context here is used only to
                // write the modified setting back.
                var settingFromGroup = GetFallBackSettingFromGroup<ClearRouteSetting>(exportEntry.ExportEntryID);
                var settingToTakeOver = GetClearRouteSettingWithTracks(exportEntry.SettingsID);

                // Only these scalar fields are taken over, and the group's Tracks are not copied.
                settingToTakeOver.SystemKeyID = settingFromGroup.SystemKeyID;
                settingToTakeOver.CustomerID = settingFromGroup.CustomerID;
                settingToTakeOver.UniqueSystemID = settingFromGroup.UniqueSystemID;
                settingToTakeOver.CaptureMethod = settingFromGroup.CaptureMethod;
                settingToTakeOver.EngineersLineReference = settingFromGroup.EngineersLineReference;
                settingToTakeOver.Keywords = settingFromGroup.Keywords;
                settingToTakeOver.MeasurementDate = settingFromGroup.MeasurementDate;
                settingToTakeOver.FileExtension = settingFromGroup.FileExtension;
                settingToTakeOver.TrackStructureID = settingFromGroup.TrackStructureID;
                settingToTakeOver.StructureCategory = settingFromGroup.StructureCategory;
                settingToTakeOver.StructureSubCategory = settingFromGroup.StructureSubCategory;


                // Update marks the setting Modified together with the Tracks loaded with it.
                databaseContext.Settings.Update(settingToTakeOver);
                databaseContext.SaveChanges();
            }
        }

        public static string[] GetWinLueObjects()
        {
            using (DatabaseContext databaseContext = DatabaseContextFactory.GetContext())
            {
                // Distinct runs in the query, so each Object value comes back once across all
                // WinLue settings.
                return databaseContext.Settings.OfType<WinLueSetting>().Select(s => s.Object).Distinct().ToArray();
            }
        }

        public static void SaveSectionMetaData(SectionMetaData sectionMetaData)
        {
            using (DatabaseContext databaseContext = DatabaseContextFactory.GetContext())
            {
                databaseContext.Update(sectionMetaData);
                databaseContext.SaveChanges();
            }
        }

        public static SectionMetaData GetSectionMetaData(long profileEntryID)
        {
            using (DatabaseContext databaseContext = DatabaseContextFactory.GetContext())
            {
                // Gives null when the profile entry does not exist or has no section metadata.
                return databaseContext.ProfileEntries.Where(p => p.ProfileEntryID.Equals(profileEntryID)).Include(p => p.SectionMetaData).Select(m => m.SectionMetaData).FirstOrDefault();
            }
        }


        /// <summary>
        /// Gives the standard profile group. When the table is completely empty, it first inserts a
        /// group named "Standard".
        /// </summary>
        public static ProfileGroup GetStandardGroup()
        {
            using (DatabaseContext databaseContext = DatabaseContextFactory.GetContext())
            {
                ProfileGroup profileGroup = new ProfileGroup()
                {
                    Name = "Standard",
                    IsStandard = true
                };
                
                // The insert happens only when no group at all exists. If groups exist but none
                // has IsStandard set, First throws.
                if (!databaseContext.ProfileGroups.Any())
                {
                    databaseContext.Add(profileGroup);
                    databaseContext.SaveChanges();
                } else
                {
                    profileGroup = databaseContext.ProfileGroups.First(g => g.IsStandard);
                }

                return profileGroup;
            }
        }

        /// <summary>
        /// Find gives null for an unknown ID.
        /// </summary>
        public static ProfileGroup GetProfileGroupByID(long profileGroupID)
        {
            using (DatabaseContext databaseContext = DatabaseContextFactory.GetContext())
            {
                ProfileGroup profileGroup = databaseContext.ProfileGroups.Find(profileGroupID);
                return profileGroup;
            }
        }

        /// <summary>
        /// Compares the name in the database query and gives null when no group matches.
        /// </summary>
        public static ProfileGroup GetProfileGroupByName(string profileGroupName)
        {
            using (DatabaseContext databaseContext = DatabaseContextFactory.GetContext())
            {
                ProfileGroup profileGroup = databaseContext.ProfileGroups.FirstOrDefault(p => p.Name.Equals(profileGroupName));
                return profileGroup;
            }
        }

        /// <summary>
        /// Update writes the whole group graph that is reachable from the passed object.
        /// </summary>
        public static void SaveProfileGroup(ProfileGroup profileGroup)
        {
            using (DatabaseContext databaseContext = DatabaseContextFactory.GetContext())
            {
                databaseContext.Update(profileGroup);
                databaseContext.SaveChanges();
            }
        }

        public static bool ExistsProfileGroup(string profileGroupName)
        {
            using (DatabaseContext databaseContext = DatabaseContextFactory.GetContext())
            {
                ProfileGroup profileGroup = databaseContext.ProfileGroups.FirstOrDefault(p => p.Name.Equals(profileGroupName));
                return profileGroup != null;
            }
        }

        /// <summary>
        /// Gives false when the ID is unknown and true after the row has been deleted.
        /// </summary>
        public static bool DeleteProfileGroup(long profileGroupID)
        {
            using (DatabaseContext databaseContext = DatabaseContextFactory.GetContext())
            {
                ProfileGroup profileGroup = databaseContext.ProfileGroups.Find(profileGroupID);
                if (profileGroup == null)
                {
                    return false;
                }
                databaseContext.Remove(profileGroup);
                databaseContext.SaveChanges();
                return true;
            }
        }

        /// <summary>
        /// Sorted by name.
        /// </summary>
        public static List<ProfileGroup> GetProfileGroups()
        {
            using (DatabaseContext databaseContext = DatabaseContextFactory.GetContext())
            {
                var sections = databaseContext.ProfileGroups.OrderBy(g => g.Name);
                return sections.ToList();
            }
        }


        

        
        /// <summary>
        /// Gives null when the export entry is unknown. Include and Select together load only the
        /// referenced profile entry.
        /// </summary>
        public static ProfileEntry GetProfileEntryByExportEntryID(long exportEntryID)
        {
            using (DatabaseContext databaseContext = DatabaseContextFactory.GetContext())
            {
                var section = databaseContext.ExportEntries.Where(e => e.ExportEntryID.Equals(exportEntryID)).Include(e => e.ProfileEntry).Select(e => e.ProfileEntry).FirstOrDefault();
                return section;
            }
        }

        /// <summary>
        /// Loads the section metadata with the entry. First throws when the ID is unknown, which
        /// differs from the FirstOrDefault lookups elsewhere.
        /// </summary>
        public static ProfileEntry GetProfileEntryByID(long profileEntryID)
        {
            using (DatabaseContext databaseContext = DatabaseContextFactory.GetContext())
            {
                var sectionFile = databaseContext.ProfileEntries.Include(p => p.SectionMetaData).First(p => p.ProfileEntryID.Equals(profileEntryID));
                return sectionFile;
            }
        }


        /// <summary>
        /// Matches on the stored section file name exactly as given.
        /// </summary>
        public static bool ExistsProfileEntry(string fileName)
        {
            using (DatabaseContext databaseContext = DatabaseContextFactory.GetContext())
            {
                return databaseContext.ProfileEntries.Any(p => p.SectionFile == fileName);
            }
        }

        /// <summary>
        /// Gives null when no entry has this section file.
        /// </summary>
        public static ProfileEntry GetProfileEntryFromSectionFile(string fileName)
        {
            using (DatabaseContext databaseContext = DatabaseContextFactory.GetContext())
            {
                return databaseContext.ProfileEntries.FirstOrDefault(p => p.SectionFile.Equals(fileName));
            }
        }


        /// <summary>
        /// Gives an empty list when the group has no entries.
        /// </summary>
        public static List <ProfileEntry> GetProfileEntriesForGroup (long profileGroupID)
        {
            using (DatabaseContext databaseContext = DatabaseContextFactory.GetContext())
            {
                var sections = databaseContext.ProfileEntries.Where(e => e.ProfileGroupID.Equals(profileGroupID));
                return sections.ToList();
            }
        }


        public static void SaveProfileEntry(ProfileEntry profileEntry)
        {
            using (DatabaseContext databaseContext = DatabaseContextFactory.GetContext())
            {
                databaseContext.Update(profileEntry);
                databaseContext.SaveChanges();
            }
        }

        /// <summary>
        /// Lists the export entries that reference a profile entry, with ProfileEntry loaded. An
        /// empty array means nothing refers to it.
        /// </summary>
        public static ExportEntry[] DependentExportEntries (long profileEntryID)
        {
            using (DatabaseContext databaseContext = DatabaseContextFactory.GetContext())
            { 
                var entries = databaseContext.ExportEntries.Include(e => e.ProfileEntry).Where(e => e.ProfileEntryID.Equals(profileEntryID)).ToArray();
                return entries; 
            }
        }

        /// <summary>
        /// Gives false for an unknown ID, true after deleting.
        /// </summary>
        public static bool DeleteProfileEntry(long profileEntryID)
        {
            using (DatabaseContext databaseContext = DatabaseContextFactory.GetContext())
            {
                ProfileEntry profileEntry = databaseContext.ProfileEntries.Find(profileEntryID);
                if (profileEntry == null) {
                    return false; 
                }
                databaseContext.Remove(profileEntry);
                databaseContext.SaveChanges();
                return true;
            }
        }


        /// <summary>
        /// Sorted by Type first and by Name within each type.
        /// </summary>
        public static List<ExportGroup> GetExportGroups()
        {
            using (DatabaseContext database = DatabaseContextFactory.GetContext())
            {
                var exportGroups = database.ExportGroups.OrderBy(g => g.Type).ThenBy(g => g.Name);
                return exportGroups.ToList();
            }
        }

        /// <summary>
        /// Loads the group's export entries with it and gives null for an unknown ID.
        /// </summary>
        public static ExportGroup GetExportGroupByID(long exportGroupID)
        {
            using (DatabaseContext database = DatabaseContextFactory.GetContext())
            {
                return database.ExportGroups.Include(e => e.ExportEntries)
                    .Where(e => e.ExportGroupID.Equals(exportGroupID))
                    .FirstOrDefault();
            }
        }

        /// <summary>
        /// Gives null when no export group has this name.
        /// </summary>
        public static ExportGroup GetExportGroupByName(string exportGroupName)
        {
            using (DatabaseContext databaseContext = DatabaseContextFactory.GetContext())
            {
                ExportGroup exportGroup = databaseContext.ExportGroups.FirstOrDefault(p => p.Name.Equals(exportGroupName));
                return exportGroup;
            }
        }

        public static void SaveExportGroup(ExportGroup exportGroup)
        {
            using (DatabaseContext databaseContext = DatabaseContextFactory.GetContext())
            {
                databaseContext.Update(exportGroup);
                databaseContext.SaveChanges();
            }
        }

        /// <summary>
        /// Makes the same name lookup as GetExportGroupByName and only reports whether it found a
        /// group.
        /// </summary>
        public static bool ExistsExportGroup(string exportGroupName)
        {
            using (DatabaseContext databaseContext = DatabaseContextFactory.GetContext())
            {
                ExportGroup exportGroup = databaseContext.ExportGroups.FirstOrDefault(p => p.Name.Equals(exportGroupName));
                return exportGroup != null;
            }
        }

        /// <summary>
        /// Remove attaches the detached group and marks it deleted. The method gives true whenever
        /// SaveChanges does not throw.
        /// </summary>
        public static bool DeleteExportGroup(ExportGroup exportGroup)
        {
            using (DatabaseContext databaseContext = DatabaseContextFactory.GetContext())
            {

                databaseContext.Remove(exportGroup);
                databaseContext.SaveChanges();
                return true;
            }
        }


        /// <summary>
        /// Loads ExportGroup so callers can reach the group's SettingsID without another query.
        /// </summary>
        public static ExportEntry GetExportEntryByID(long exportEntryID)
        {
            using (DatabaseContext databaseContext = DatabaseContextFactory.GetContext())
            {
                var exportEntry = databaseContext.ExportEntries.Include(e => e.ExportGroup).Where(e => e.ExportEntryID.Equals(exportEntryID)).FirstOrDefault();
                return exportEntry;
            }
        }


        /// <summary>
        /// Loads both the profile entry and the group for each entry, ordered by ExportEntryID.
        /// </summary>
        public static List<ExportEntry> GetExportEntriesForGroup(long exportGroupID)
        {
            using (DatabaseContext database = DatabaseContextFactory.GetContext())
            {
              return database.ExportEntries.Include(p => p.ProfileEntry).Include(p => p.ExportGroup).
                    Where(e => e.ExportGroupID.Equals(exportGroupID)).OrderBy(p => p.ExportEntryID).ToList();
            }
        }

        /// <summary>
        /// Counts how often a profile entry already appears in an export group. It gives 0 when it
        /// appears in none.
        /// </summary>
        public static int GetAmountOfExistingExportEntries(long exportGroupID, long profileEntryID)
        {
            using (DatabaseContext database = DatabaseContextFactory.GetContext())
            {
                return database.ExportEntries.Where(e => e.ExportGroupID.Equals(exportGroupID) && e.ProfileEntryID.Equals(profileEntryID)).Count();
            }
        }


        public static void SaveExportEntry(ExportEntry exportEntry)
        {
            using (DatabaseContext database = DatabaseContextFactory.GetContext())
            {
                // Update writes the passed entry and everything reachable from it.
                database.Update(exportEntry);
                database.SaveChanges();
                database.ExportEntries.Include(e => e.ExportGroup).SingleOrDefault(e => e.ExportEntryID.Equals(exportEntry.ExportEntryID));
            }
        }

        /// <summary>
        /// Gives false for an unknown ID, true after deleting.
        /// </summary>
        public static bool DeleteExportEntry(long exportEntryID)
        {
            using (DatabaseContext databaseContext = DatabaseContextFactory.GetContext())
            {
                ExportEntry exportEntry = databaseContext.ExportEntries.Find(exportEntryID);
                if (exportEntry == null)
                {
                    return false;
                }
                databaseContext.Remove(exportEntry);
                databaseContext.SaveChanges();
                return true;
            }
        }


        /// <summary>
        /// A region belongs to an owner given by the pair of entryType and entryID. Regions come
        /// back with their points and sorted by Type, highest first.
        /// </summary>
        public static List<DeactivatedRegion> GetDeactivatedRegions(int entryType, long entryID)
        {
            using (var databaseContext = DatabaseContextFactory.GetContext())
            {
                return databaseContext.DeactivatedRegions.Include(d => d.DeactivatedRegionsPoints).Where(d => d.EntryType.Equals(entryType) && d.EntryID.Equals(entryID)).OrderByDescending(d => d.Type).ToList();
            }
        }

        /// <summary>
        /// Add always inserts, so the region must not exist in the database yet.
        /// </summary>
        public static void SavedDeactivatedRegion (DeactivatedRegion deactivatedRegion)
        {
            using (var databaseContext = DatabaseContextFactory.GetContext())
            {
                databaseContext.Add(deactivatedRegion);
                databaseContext.SaveChanges();
            }
        }

        /// <summary>
        /// Removes every region for the owner in one SaveChanges. Remove only marks each region, so
        /// the query can still be enumerated while it runs.
        /// </summary>
        public static void DeleteDeactivatedPoints(int entryType, long entryID)
        {
            using (var databaseContext = DatabaseContextFactory.GetContext())
            {
                foreach (var region in databaseContext.DeactivatedRegions.Where(d => d.EntryType.Equals(entryType) && d.EntryID.Equals(entryID)))
                {
                    databaseContext.Remove (region);
                }
                databaseContext.SaveChanges();
            }
        }


        /// <summary>
        /// Add inserts the annotation together with its attached points. The result is true when at
        /// least one row was written.
        /// </summary>
        public static bool SavePolyLine(PolyLineAnnotation polyLineAnnotation)
        {
            using (var databaseContext = DatabaseContextFactory.GetContext())
            {
                databaseContext.Add(polyLineAnnotation);
                return databaseContext.SaveChanges() > 0;
            }
        }

        /// <summary>
        /// An unknown ID is ignored without error.
        /// </summary>
        public static void RemovePolyLineAnnotation(long polyLineAnnotationID)
        {
            using (var databaseContext = DatabaseContextFactory.GetContext())
            {
                PolyLineAnnotation polyLineAnnotation = databaseContext.PolyLineAnnotations.Find(polyLineAnnotationID);
                if (polyLineAnnotation == null)
                {
                    return;
                }
                databaseContext.Remove(polyLineAnnotation);
                databaseContext.SaveChanges();
            }
        }

        /// <summary>
        /// An unknown point ID is ignored without error.
        /// </summary>
        public static void RemovePolyLineAnnotationPoint(long polyLinePointAnnotationID)
        {
            using (var databaseContext = DatabaseContextFactory.GetContext())
            {
                PolyLineAnnotationPoint polyLineAnnotationPoint = databaseContext.PolyLineAnnotationPoints.Find(polyLinePointAnnotationID);
                if (polyLineAnnotationPoint == null)
                {
                    return;
                }
                databaseContext.Remove(polyLineAnnotationPoint);
                databaseContext.SaveChanges();
            }
        }

        /// <summary>
        /// Removes every polyline of the export entry except those on the "Clearance" layer. It
        /// gives false when there was nothing to remove.
        /// </summary>
        public static bool RemoveAdditionalPolyLines(long exportEntryID)
        {
            using (var databaseContext = DatabaseContextFactory.GetContext())
            {
                // ToArray loads the matches before any of them is marked for removal.
                foreach (var poly in databaseContext.PolyLineAnnotations.Where(p => p.ExportEntryID.Equals(exportEntryID) && !p.Layer.Equals("Clearance")).ToArray())
                {
                    databaseContext.Remove(poly);
                }
                return databaseContext.SaveChanges() > 0;
            }
        }

        /// <summary>
        /// Removes only the polylines on the "Clearance" layer of the export entry. It gives false
        /// when there were none.
        /// </summary>
        public static bool RemoveClearanceProfile(long exportEntryID)
        {
            using (var databaseContext = DatabaseContextFactory.GetContext())
            {
                foreach (var poly in databaseContext.PolyLineAnnotations.Where(p => p.ExportEntryID.Equals(exportEntryID) && p.Layer.Equals("Clearance")).ToArray())
                {
                    databaseContext.Remove(poly);
                }
                return databaseContext.SaveChanges() > 0;
            }
        }

        /// <summary>
        /// Keeps at most one clearance polyline per export entry by deleting an existing one before
        /// inserting the new one. The delete is committed here, and the insert then runs in
        /// SavePolyLine's own context, so the two are separate saves.
        /// </summary>
        public static bool SaveClearanceProfile(PolyLineAnnotation polyLineAnnotation)
        {
            using (var databaseContext = DatabaseContextFactory.GetContext())
            {
                var polyClearance = databaseContext.PolyLineAnnotations.FirstOrDefault(p => p.ExportEntryID.Equals(polyLineAnnotation.ExportEntryID) && p.Layer.Equals("Clearance"));
                if (polyClearance != null)
                {
                    databaseContext.Remove(polyClearance);
                    databaseContext.SaveChanges();
                }
                return SavePolyLine(polyLineAnnotation);
            }
        }

        /// <summary>
        /// Loads each annotation's points with it, and an entry without annotations gives an empty
        /// array.
        /// </summary>
        public static PolyLineAnnotation[] GetPolyLineAnnotations(long exportEntryID)
        {
            using (var databaseContext = DatabaseContextFactory.GetContext())
            {
                return databaseContext.PolyLineAnnotations.Include(p => p.PolyLineAnnotationPointPoints).Where(p => p.ExportEntryID.Equals(exportEntryID)).ToArray();
            }
        }


        /// <summary>
        /// Inserts the annotation and gives true when a row was written.
        /// </summary>
        public static bool SaveDimensioningAnnotation(DimensioningAnnotation dimensioningAnnotation)
        {
            using (var databaseContext = DatabaseContextFactory.GetContext())
            {
                databaseContext.Add(dimensioningAnnotation);
                return databaseContext.SaveChanges() > 0;
            }
        }

        /// <summary>
        /// Gives every dimensioning annotation of the export entry, with no ordering.
        /// </summary>
        public static List<DimensioningAnnotation> GetDimensioningAnnotations(long exportEntryID)
        {
            using (var databaseContext = DatabaseContextFactory.GetContext())
            {
                return databaseContext.DimensioningAnnotations.Where(p => p.ExportEntryID.Equals(exportEntryID)).ToList();
            }
        }

        /// <summary>
        /// When the ID is unknown nothing is marked, so SaveChanges writes zero rows and the method
        /// gives false.
        /// </summary>
        public static bool RemoveDimensioningAnnotation(long dimensioningAnnotationID)
        {
            using (var databaseContext = DatabaseContextFactory.GetContext())
            {
                DimensioningAnnotation dimension = databaseContext.DimensioningAnnotations.Find(dimensioningAnnotationID);
                if (dimension != null)
                {
                    databaseContext.Remove(dimension);
                }
                return databaseContext.SaveChanges() > 0;
            }
        }

        /// <summary>
        /// The parameter holds an export entry ID. RemoveRange runs the query and marks every
        /// match, and the result is false when there were none.
        /// </summary>
        public static bool RemoveAllDimensioningAnnotations(long exportEntry)
        {
            using (var databaseContext = DatabaseContextFactory.GetContext())
            {
                var dimensions = databaseContext.DimensioningAnnotations.Where(d => d.ExportEntryID.Equals(exportEntry));
                databaseContext.RemoveRange(dimensions);
                return databaseContext.SaveChanges() > 0;
            }
        }
    }
}

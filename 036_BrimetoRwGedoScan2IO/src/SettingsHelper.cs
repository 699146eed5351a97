/*
 * Maps an export type to its concrete setting class and forwards each settings operation to the
 * project database's generic method for that class. Every method switches over the same four
 * export types. For any other type, the reading methods return null and the removal and deletion
 * methods do nothing. The helpers keep no state of their own, so results and side effects come
 * entirely from the database calls.
 */
using System.Xml.Schema;
using Brimeto.Rw.GedoScan2.Core;
using Brimeto.Rw.GedoScan2.DB;
using Brimeto.Rw.GedoScan2.DB.Models;

namespace Brimeto.Rw.GedoScan2.IO
{
    /// <summary>
    /// Settings can be read in three ways: by a setting's own ID, from an export group, or through
    /// an export entry as a fallback when the group holds no applicable setting. Each returns the
    /// base Setting type and yields null for an unlisted export type. An ID paired with a
    /// non-matching export type is still passed unchanged to that type's generic method. Adding an
    /// export type means extending all five switches, because a type left out reads as null or
    /// skips the write without any error.
    /// </summary>
    public static class SettingsHelper
    {
        /// <summary>
        /// Liest eine Einstellung anhand der SettingsID aus
        /// </summary>
        /// <param name="exportType">Exporttyp</param>
        /// <param name="settingID">SettingsID</param>
        /// <returns>Eine Einstellung bzw null</returns>
        public static Setting GetSettingByID(ExportType exportType, long settingID) =>
            exportType switch
            {
                ExportType.Dxf => ScanOfficeDatabase.GetSettingByID<DxfSetting>(settingID),
                ExportType.WinLue => ScanOfficeDatabase.GetSettingByID<WinLueSetting>(settingID),
                ExportType.BaneDanmark => ScanOfficeDatabase.GetSettingByID<ElroNorSetting>(settingID),
                ExportType.ClearRoute => ScanOfficeDatabase.GetSettingByID<ClearRouteSetting>(settingID),
                _ => null
            };

        /// <summary>
        /// Liest die Einstellung aus einem Exportauftrag aus (als Ausweich wenn es keine Einstellungen innerhalb einer Gruppe gibt die angewendet werden können).
        /// </summary>
        /// <param name="exportType">Exporttyp</param>
        /// <param name="exportEntryID">Export-ID</param>
        /// <returns>Einstellung bzw. null wenn nichts gefunden wurde</returns>
        public static Setting GetFallBackSettingFromGroup(ExportType exportType, long exportEntryID) =>
            exportType switch
            {
                ExportType.Dxf => ScanOfficeDatabase.GetFallBackSettingFromGroup<DxfSetting>(exportEntryID),
                ExportType.WinLue => ScanOfficeDatabase.GetFallBackSettingFromGroup<WinLueSetting>(exportEntryID),
                ExportType.BaneDanmark => ScanOfficeDatabase.GetFallBackSettingFromGroup<ElroNorSetting>(exportEntryID),
                ExportType.ClearRoute => ScanOfficeDatabase.GetFallBackSettingFromGroup<ClearRouteSetting>(exportEntryID),
                _ => null
            };

        /// <summary>
        /// Liest eine Einstellung aus einer Exportgruppe die nicht aus dem Exportauftrag aufgelößt wurde aus.
        /// </summary>
        /// <param name="exportType">Exporttyp</param>
        /// <param name="exportGroupID">ExportGruppe-ID</param>
        /// <returns>Eine Einstellung bzw null wenn keine gefunden wurde</returns>
        public static Setting GetSettingFromGroup(ExportType exportType, long exportGroupID) =>
            exportType switch
            {
                ExportType.Dxf => ScanOfficeDatabase.GetSettingFromGroup<DxfSetting>(exportGroupID),
                ExportType.WinLue => ScanOfficeDatabase.GetSettingFromGroup<WinLueSetting>(exportGroupID),
                ExportType.BaneDanmark => ScanOfficeDatabase.GetSettingFromGroup<ElroNorSetting>(exportGroupID),
                ExportType.ClearRoute => ScanOfficeDatabase.GetSettingFromGroup<ClearRouteSetting>(exportGroupID),
                _ => null
            };

        /// <summary>
        /// Entfernt die Zuweisung zwischen Exportauftrag und Einstellung.
        /// </summary>
        /// <param name="exportType">Exporttyp</param>
        /// <param name="exportEntry">Exportauftrag</param>
        public static void RemoveSettingFromExportEntry(ExportType exportType, ExportEntry exportEntry)
        {
            // An export type without a case falls through the switch, so no database call is made
            // and nothing signals that the assignment was left in place.
            switch (exportType)
            {
                // Each case passes the whole export entry, not an ID, to the generic removal
                // method for the setting class of that export type.
                case ExportType.Dxf:
                    ScanOfficeDatabase.RemoveSettingFromExportEntry<DxfSetting>(exportEntry);
                    break;
                case ExportType.WinLue:
                    ScanOfficeDatabase.RemoveSettingFromExportEntry<WinLueSetting>(exportEntry);
                    break;
                case ExportType.BaneDanmark:
                    ScanOfficeDatabase.RemoveSettingFromExportEntry<ElroNorSetting>(exportEntry);
                    break;
                case ExportType.ClearRoute:
                    ScanOfficeDatabase.RemoveSettingFromExportEntry<ClearRouteSetting>(exportEntry);
                    break;
            }
        }

        /// <summary>
        /// Löscht eine bestimmte Einstellung innerhalb einer Exportgruppe.
        /// </summary>
        /// <param name="exportType">Exporttyp</param>
        /// <param name="exportGroupID">Exportgruppe-ID</param>
        /// <param name="settingsID">Einstellung-ID</param>
        public static void DeleteSettingsForExportGroup(ExportType exportType, long exportGroupID, long settingsID)
        {
            // Unlisted export types delete nothing and raise no error. The group ID and setting ID
            // are forwarded unchanged, with no check here that the setting belongs to this export
            // type.
            switch (exportType)
            {
                // The group ID comes first and the setting ID second, as the database method
                // expects. Because both are long values, swapping them would still compile.
                case ExportType.Dxf:
                    ScanOfficeDatabase.DeleteSettingsForExportGroup<DxfSetting>(exportGroupID, settingsID);
                    break;
                case ExportType.WinLue:
                    ScanOfficeDatabase.DeleteSettingsForExportGroup<WinLueSetting>(exportGroupID, settingsID);
                    break;
                case ExportType.BaneDanmark:
                    ScanOfficeDatabase.DeleteSettingsForExportGroup<ElroNorSetting>(exportGroupID, settingsID);
                    break;
                case ExportType.ClearRoute:
                    ScanOfficeDatabase.DeleteSettingsForExportGroup<ClearRouteSetting>(exportGroupID, settingsID);
                    break;
            }
        }
    }
}

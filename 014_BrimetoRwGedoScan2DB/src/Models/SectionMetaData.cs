/*
 * Holds the station, track and measurement date for one ProfileEntry. DbStation is a complex
 * value, and the row refers back to its profile through ProfileEntryID.
 */
using Brimeto.Rw.GedoScan2.DB.ComplexTypes;
using System.ComponentModel.DataAnnotations.Schema;

namespace Brimeto.Rw.GedoScan2.DB.Models;

/// <summary>
/// Entity representing additional meta data for a section.
/// We only need what wasn't found in the tex file.
/// </summary>
public class SectionMetaData
{
    public long SectionMetaDataID { get; set; }
    public DBStation DbStation { get; set; }
    public string Track { get; set; }
    public DateTime MeasurementDate { get; set; }

    [ForeignKey("ProfileEntryID")]
    public long ProfileEntryID { get; set; }
    public ProfileEntry ProfileEntry { get; set; }
}

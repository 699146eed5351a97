/*
 * Base type for every export setting. It gives each setting a database-generated long SettingID, a
 * Name and an optional Description. Each subtype's configuration maps it to its own table.
 */
using Brimeto.Rw.GedoScan2.DB;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace Brimeto.Rw.GedoScan2.DB.Models;

/// <summary>
/// Generic entity setting, accompany other type of settings, keeping name and description.
/// </summary>

public abstract class Setting
{
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public long SettingID { get; set; }
    public string Name { get; set; }
    public string? Description { get; set; }
}

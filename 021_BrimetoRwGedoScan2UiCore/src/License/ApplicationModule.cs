/*
 * Licence ids of the orthophoto functions, checked through AppArmor.Check; creating an orthophoto
 * report belongs to the images module (213).
 */
namespace Brimeto.Rw.GedoScan2.Ui.Core.License;

public enum ApplicationModule : uint
{
    OrthophotoReportingModule = 213
}

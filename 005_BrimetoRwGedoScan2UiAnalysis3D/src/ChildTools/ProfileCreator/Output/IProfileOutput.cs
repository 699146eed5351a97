/*
 * Defines an output that writes one profile section and its station interval to a named file, with
 * its own extension and an asynchronous long result.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ProfileCreator.Output;

interface IProfileOutput
{
    string Extension { get; }
    Task<long> CreateOutputAsync(SdeProfileSection section, StationInterval interval, string filename, CancellationToken ct);
}

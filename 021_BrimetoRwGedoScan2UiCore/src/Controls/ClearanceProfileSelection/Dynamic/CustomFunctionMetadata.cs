/*
 * Describes one scripted gauge-function file found on disk and loads its function on demand. The
 * function is cached on the instance, so later calls reuse it.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.IO.Scripting;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Controls.ClearanceProfileSelection.Dynamic
{
  public class CustomFunctionMetadata
  {
    private Func<BSplineTrack, ITrackInfo, Point2D[]> _func;

    public CustomFunctionMetadata(string fileName, bool isDesignTrackRequired)
    {
      FileName = fileName;
      FileExtension = Path.GetExtension(fileName);
      Name = Path.GetFileNameWithoutExtension(fileName);
      IsDesignTrackRequired = isDesignTrackRequired;
    }

    public string FileName { get; }
    public string FileExtension { get; }
    public string Name { get; }

    public bool IsDesignTrackRequired { get; }

    /// <summary>
    /// Neither the extension check nor the name check heeds case: "Pantograph_A.nouvlr" and
    /// "A_pantograph.NOUVLR" both give true.
    /// </summary>
    public bool IsNouvlrPantographHeightRequired => string.Equals(FileExtension, ".nouvlr", StringComparison.OrdinalIgnoreCase) && Name.ToLowerInvariant().Contains("pantograph");

    /// <summary>
    /// Only a non-null result is kept; if CustomFunctionReader throws or returns null, _func stays
    /// null and the next call loads again.
    /// </summary>
    public async Task<Func<BSplineTrack, ITrackInfo, Point2D[]>> LoadFuncAsync(CancellationToken ct)
    {
      if (_func == null)
      {
        _func = await CustomFunctionReader.LoadAsync(FileName, ct).ConfigureAwait(false);
      }
      return _func;
    }

    public override string ToString() => Name;
  }
}

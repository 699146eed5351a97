/*
 * Fits a ground coil around a user-picked point against every loaded point set, then checks
 * whether the fit continues the line of coils already in the results list. DetectGroundCoilAsync
 * builds a GroundCoilFinder from the current shape and orientation settings and the track. It runs
 * the fit off the calling thread and marks the result Uncompatible when the line check fails. The
 * check reads only the shared results list and GroundCoilSettings and never changes the list.
 */
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Brimeto.Bellerio.GedoScanOfficeTool.GedoScan2Core;
using Brimeto.Bellerio.GedoScanOfficeTool.GroundCoilDetector.ResultsList;
using Brimeto.Bellerio.GedoScanOfficeTool.GroundCoilDetector.Settings;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Wpf.SdeViewer;
using Brimeto.Sde;

namespace Brimeto.Bellerio.GedoScanOfficeTool.GroundCoilDetector;

public class GroundCoilDetectionProcessor
{
    private readonly GroundCoilToolSettings _settings;
    private readonly GroundCoilResultsListViewModel _results;

    public GroundCoilDetectionProcessor(GroundCoilToolSettings settings, GroundCoilResultsListViewModel results)
    {
        _settings = settings;
        _results = results;
    }
    
    public async Task<GroundCoilDetectionResult> DetectGroundCoilAsync(
        Point3D userSelectedPoint, PointCloud3DViewModel pointCloud, BSplineTrack track)
    {
        if (track is null)
            throw new DataException("No track to align GroundCoil");
     
        GroundCoilDetectionResult? result = null;
        var allPointSets = pointCloud.PointCloudModels.Select(s => s.SdePointSet).ToArray();
        
        // The finder is disposed when this method returns, which is after the awaited fit has
        // completed, so it stays alive for the whole background run.
        using var finder = new GroundCoilFinder(allPointSets, _settings.SelectedGroundCoil, 
            _settings.SelectedOrientation, track);

        result = await PerformFitAsync(finder, userSelectedPoint);
        if(CheckLineCompatibility(result) is false)
            result.Status = GroundCoilDetectorIssue.Uncompatible;
        
        return result;
    }

    private async Task<GroundCoilDetectionResult> PerformFitAsync(GroundCoilFinder finder, Point3D userSelectedPoint)
    {
        // LongRunning asks the scheduler for a dedicated thread, so the fit neither blocks the
        // caller nor occupies a pool thread while it runs.
        return await Task.Factory.StartNew(() => 
            {
                return finder.DetectGroundCoil(userSelectedPoint);
            }, TaskCreationOptions.LongRunning);
    }
      
    private bool CheckLineCompatibility(GroundCoilDetectionResult? result)
    {
        if (result == null)
            return false;
        
        // With fewer than two earlier finds there is no direction to compare, so any non-null fit
        // is accepted.
        if (_results.Results.Count < 2)
            return true;
        
        var orderedResults = _results.Results.OrderBy(r => r.Measurement.InternalStation).ToList();
        var lastResult = orderedResults[^1];
        var lastStation = lastResult.Measurement.LocalStation;
            
        // A new find is accepted only past the last station or before the first one; a chainage
        // between them, or equal to the last without being below the first, reaches the final
        // return false.
        if (result.Chainage > lastStation)
        {
            // A stored MaxGap of exactly 100 is replaced by 50 and saved before the gap test reads
            // it.
            if (System.Math.Abs(GroundCoilSettings.Default.MaxGap - 100) < 0.00001d)
            {
                GroundCoilSettings.Default.MaxGap = 50; 
                GroundCoilSettings.Default.Save();
            }
            
            // Example: last station 120 and MaxGap 50; a chainage of 160 passes (gap 40), while
            // 180 fails (gap 60).
            if (System.Math.Abs(result.Chainage - lastStation) > GroundCoilSettings.Default.MaxGap)
                return false;
            
            // The new point must keep close to the direction set by the last two finds; a turn
            // wider than the angle limit is rejected.
            var vector1 = new Vector3D(orderedResults[^2].Result, orderedResults[^1].Result);
            var vector2 = new Vector3D(orderedResults[^1].Result, result.Coordinates);
            if (vector1.Angle(vector2) > System.Math.PI / 4)
                return false;
            
            return true;
        }
        
        var firstResult = orderedResults[0];
        var firstStation = firstResult.Measurement.LocalStation;
    
        if (result.Chainage < firstStation)
        {
            // Extending backwards uses a fixed gap of 5 instead of MaxGap: with the first station
            // at 100, chainage 97 passes and 94 fails.
            if (System.Math.Abs(result.Chainage - firstStation) > 5d)
                return false;
                
            var vector1 = new Vector3D(orderedResults[1].Result, orderedResults[0].Result);
            var vector2 = new Vector3D(orderedResults[0].Result, result.Coordinates);
                
            if (vector1.Angle(vector2) > System.Math.PI / 4)
                return false;
                
            return true;
        }
    
        return false;
    }
}

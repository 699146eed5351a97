/*
 * Wraps one 2D export file as a tree node. The constructor reads only the section header, so the
 * point count and station are cheap to get, while GetFullSectionAsync reads the whole section on a
 * worker thread, makes sure a station metadata row exists in ScanOfficeDatabase and caches the
 * section. AllPoints, DeactivatedPoints and GetSection all need that cached section, so
 * GetFullSectionAsync must have completed first or they throw InvalidOperationException.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using OxyPlot;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Projections;

using Brimeto.Rw.GedoScan2.Ui.Core.Utilities;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Brimeto.Rw.Wpf.Core.ViewModels.ObservableFiles;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer
{
	public class OxyPlotExport2DBaseViewModel : TreeViewNodeViewModel
    {
	    private readonly ScanSectionHeader _metadata;
	    
	    private ScanSectionPoint[] _deactivatedPoints = null;
        private ScanSection _section;


        protected OxyPlotExport2DBaseViewModel(string header, string filePath)
            : base(header)
        {
            Header = header;
            FullPath = filePath;
            FileContentStatus = FileContentStatus.Missing;

            // When the file is absent, the status stays Missing and _metadata stays null, so
            // PointCount reports 0.
            if (File.Exists(filePath))
            {
                FileContentStatus = FileContentStatus.Available;

                using var stream =  File.OpenRead(filePath);
                _metadata = Brimeto.Rw.IO.BinaryStreams.Sections.ScanSectionReader.ReadHeaderOnly(stream);
            }
        }

        public string FullPath { get; }
        public FileContentStatus FileContentStatus { get; }

        public ScanSectionHeader Metadata => _metadata;

        public double LocalStation => _metadata?.LocalStation ?? 0;


        public long ProfileEntryID { get; set; }

        public long PointCount => _metadata?.PointCount ?? 0;

        public PlotModel PlotModel { get; set; }

        public long SettingsID { get; set; }

        public ScanSectionPoint[] AllPoints => GetSection().Points;
        
        public ScanSectionPoint[] DeactivatedPoints
        {
	        // Until a separate array is assigned, every point of the loaded section counts as
	        // deactivated.
	        get => _deactivatedPoints ?? GetSection().Points;
	        set => _deactivatedPoints = value;
        }

        public SectionMetaDataObject SectionMetaData { get; set; }

        public async ValueTask<ScanSection> GetFullSectionAsync(IProgress<int> progressCallback = null, CancellationToken ct = default)
        {
	        var section = _section;
	        // A cached section is reused only when it has at least one point; a missing or empty
	        // one is read again from disk.
	        if (section?.Points is { Length: > 0 }) return section;

	        // The read runs on the thread pool and gets the token twice: Task.Run skips it if
	        // already cancelled, and the reader can stop partway through.
	        section =  await Task.Run(() =>
			{
				using var stream =  File.OpenRead(FullPath);
	            return Brimeto.Rw.IO.BinaryStreams.Sections.ScanSectionReader.Read(stream, progressCallback, ct);
			}, ct);

	        var sectionMetaData = DB.ScanOfficeDatabase.GetSectionMetaData(ProfileEntryID);
	        // A metadata row is built from the section's global station only when ProfileEntryID
	        // is positive and no row is stored yet, so later loads find the saved row.
	        if (ProfileEntryID > 0 && sectionMetaData == null)
	        {
		        sectionMetaData = new DB.Models.SectionMetaData()
		        {
			        ProfileEntryID = ProfileEntryID,
			        DbStation = new DB.ComplexTypes.DBStation(section.TrackInfo.GlobalStation.Value,
				        section.TrackInfo.GlobalStation.IsOverlength)
		        };
		        DB.ScanOfficeDatabase.SaveSectionMetaData(sectionMetaData);
	        }

	        // An already assigned SectionMetaData is kept, but it is relinked on every full load
	        // to the track's chainage line, which is null when the section has no track.
	        SectionMetaData ??= SectionMetaDataWrapper.ConvertStationObjectToSectionMetaDataObject(sectionMetaData);
	        SectionMetaData.LinkChainageLine(section.Track?.ChainageLine);

	        _section = section;

	        return section;
        }

        public bool TryGetLoadedSection(out ScanSection section)
        {
	        section = _section;
	        return section != null;
        }

        public ScanSection GetSection() =>
	        _section ?? throw new InvalidOperationException("scan section not loaded, yet");

        public override string ToString() => Header;
    }
}

/*
 * Entry point that wires every resource API to a single ProjectsClient. The constructor reads the
 * options value once and builds that one ProjectsClient with the token provider and SDK version
 * info. It then hands it to each API wrapper, so all of them share its configuration and its token
 * provider.
 */
using Microsoft.Extensions.Options;
using Brimeto.ID;

namespace FenraLor.ScandataServices.Sdk
{
    /// <summary>
    /// Client for communicating with the Scan Data Service
    /// </summary>
    public class Client : IClient
    {
        /// <summary>
        /// Shared by all eight API properties; it is held only to pass into them.
        /// </summary>
        private readonly ProjectsClient _projectsClient;

        /// <summary>
        /// Client for communicating with the Scan Data Service
        /// </summary>
        /// <param name="options">Client Options</param>
        /// <param name="tokenProvider">Provider of JWT tokens for dAuth</param>
        public Client(IOptions<ClientOptions> options, ITokenProvider tokenProvider)
        {
            // options.Value is read here, once, when the client is created.
            _projectsClient = new ProjectsClient(tokenProvider, options.Value, new SdkVersionInfo());
            // Properties are assigned only in this constructor, so each stays the same wrapper
            // instance for the client's lifetime.
            Projects = new ProjectsAPI(_projectsClient);
            Regions = new RegionsAPI(_projectsClient);
            Pointclouds = new PointcloudsAPI(_projectsClient);
            Tilesets = new TilesetsAPI(_projectsClient);
            Ingestions = new IngestionsAPI(_projectsClient);
            Stations = new StationsAPI(_projectsClient);
            Exports = new ExportsAPI(_projectsClient);
            ImageDatasets = new ImageDatasetsAPI(_projectsClient);
        }

        /// <summary>
        /// Scan data projects API
        /// </summary>
        public IProjectsAPI Projects { get; private set; }

        /// <summary>
        /// Regions API
        /// </summary>
        public IRegionsAPI Regions { get; private set; }

        /// <summary>
        /// Point clouds API
        /// </summary>
        public IPointcloudsAPI Pointclouds { get; private set; }

        /// <summary>
        /// Tilesets API
        /// </summary>
        public ITilesetsAPI Tilesets { get; private set; }

        /// <summary>
        /// Ingestion API
        /// </summary>
        public IIngestionsAPI Ingestions { get; private set; }

        /// <summary>
        /// Stations API
        /// </summary>
        public IStationsAPI Stations { get; private set; }
        
        /// <summary>
        /// Exports API
        /// </summary>
        public IExportsAPI Exports { get; private set; }
        /// <summary>
        /// Image datasets API
        /// </summary>
        public IImageDatasetsAPI ImageDatasets { get; private set; }
    }
}

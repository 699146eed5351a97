/*
 * Declares the client entry point. It exposes one API per service area, from projects and regions
 * to exports and image datasets, each as a read-only property.
 */
using System.Net.Http;
using System.Text.Json;
using Azure.Core.Serialization;
using Microsoft.Extensions.Logging;
using FenraLor.ScandataServices.Sdk.Inner;
using FenraLor.ScandataServices.Sdk.Model;

namespace FenraLor.ScandataServices.Sdk
{
    public interface IClient
    {
        IProjectsAPI Projects { get; }
        IRegionsAPI Regions { get; }
        IPointcloudsAPI Pointclouds { get; }
        ITilesetsAPI Tilesets { get; }
        IIngestionsAPI Ingestions { get; }
        IStationsAPI Stations { get; }
        IExportsAPI Exports { get; }
        IImageDatasetsAPI ImageDatasets { get; }
    }
}

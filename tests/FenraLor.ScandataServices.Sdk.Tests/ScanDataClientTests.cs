using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Brimeto.ID;
using FenraLor.ScandataServices.Sdk;
using FenraLor.ScandataServices.Sdk.Model;
using Microsoft.Extensions.Options;
using ScanDataService;
using Xunit;

namespace FenraLor.ScandataServices.Sdk.Tests
{
    /// <summary>
    /// The SDK against the scan data service stand-in on 127.0.0.1, with projects in two regions.
    /// </summary>
    public class ScanDataClientTests : IAsyncLifetime
    {
        private ScanDataServer server;
        private IClient client;

        public async Task InitializeAsync()
        {
            server = await ScanDataServer.StartAsync();
            server.Store.Projects.Clear();
            server.Store.AddProject(new ProjectEntry { Id = "p-us", Name = "Track north", ConnectRegion = "us", HasTenancy = true, Quota = 5000, QuotaUsedByAccount = 1000 });
            server.Store.AddProject(new ProjectEntry { Id = "p-eu", Name = "Track south", ConnectRegion = "eu", HasTenancy = false });
            server.Store.AddProject(new ProjectEntry { Id = "p-denied", Name = "Denied", ConnectRegion = "us", HasTenancy = true, AccountNotAllowed = true });
            client = new Client(Options.Create(new ClientOptions { ClientName = "tests", ClientVersion = "1.0", BaseUri = server.BaseUri }), new FixedTokenProvider("token"));
        }

        public async Task DisposeAsync() => await server.DisposeAsync();

        [Fact]
        public async Task ListsTheRegionsOfTheService()
        {
            var regions = (await client.Regions.ListAsync()).ToList();

            Assert.Equal(new[] { "eu", "us" }, regions.Select(r => r.Location).OrderBy(l => l));
            Assert.All(regions, r => Assert.StartsWith(server.BaseUri.ToString(), r.BaseUrl.ToString()));
        }

        [Fact]
        public async Task ListsTheProjectsOfAllRegionsAndFiltersByName()
        {
            var all = await client.Projects.ListAsync();
            var south = await client.Projects.ListAsync("south");

            Assert.Equal(new[] { "p-denied", "p-eu", "p-us" }, all.Select(p => p.Id).OrderBy(i => i));
            Assert.Equal("eu", Assert.Single(south).ConnectRegion);
        }

        [Fact]
        public async Task AFilterWithAnAmpersandFindsOnlyTheProjectsNamedSo()
        {
            server.Store.AddProject(new ProjectEntry { Id = "p-rd", Name = "R&D yard", ConnectRegion = "us", HasTenancy = true });

            var found = await client.Projects.ListAsync("R&D");

            Assert.Equal("p-rd", Assert.Single(found).Id);
        }

        [Fact]
        public async Task ReadsTheQuotaOfAProject()
        {
            var quota = await client.Projects.GetQuotaAsync("p-us");

            Assert.Equal(5000, quota.Quota);
            Assert.Equal(1000, quota.QuotaUsedByAccount);
        }

        [Fact]
        public async Task AQuotaErrorCarriesTheServiceMessage()
        {
            var e = await Assert.ThrowsAsync<StatusCodeException>(() => client.Projects.GetQuotaAsync("p-denied"));

            Assert.Equal(HttpStatusCode.Forbidden, e.StatusCode);
            Assert.Contains("account not allowed", e.Message, StringComparison.OrdinalIgnoreCase);
        }

        [Fact]
        public async Task AProjectWithoutTenancyIsFoundThroughTheListing()
        {
            var project = await client.Projects.GetAsync("p-eu");

            Assert.Equal("Track south", project.Name);
            Assert.False(project.HasTenancy);
        }

        [Fact]
        public async Task UploadsAFileToANewPointcloud()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".laz");
            var content = Enumerable.Range(0, 300_000).Select(i => (byte)i).ToArray();
            File.WriteAllBytes(file, content);
            try
            {
                var pointcloud = await client.Pointclouds.AddAsync("p-us", new PointcloudCreationRequest { Name = "Scan 1" });
                UploadStatus last = null;
                await client.Pointclouds.UploadFileAsync("p-us", pointcloud.Id, file, new SyncProgress(s => last = s), CancellationToken.None);

                var files = await client.Pointclouds.ListFilesAsync("p-us", pointcloud.Id);
                var uploaded = Assert.Single(files.Items);
                Assert.Equal(Path.GetFileName(file), uploaded.Name);
                using var http = new HttpClient();
                Assert.Equal(content, await http.GetByteArrayAsync(uploaded.DownloadLink));
                Assert.Equal(1, last.NumberOfFilesTransferred);
                Assert.Equal(content.Length, last.BytesTransferred);
                Assert.Equal(content.Length, (await client.Projects.GetQuotaAsync("p-us")).QuotaUsedByProject);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public async Task AFailedUploadReportsItsReasonAndThrows()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".laz");
            File.WriteAllBytes(file, new byte[10]);
            try
            {
                UploadStatus last = null;
                var missingLink = new Uri(server.BaseUri, "blobs/unknown").ToString();

                await Assert.ThrowsAsync<FileUploadFailedException>(() =>
                    client.Pointclouds.UploadFilesAsync(new[] { (file, missingLink, 10L) }, new SyncProgress(s => last = s), CancellationToken.None));
                Assert.False(string.IsNullOrEmpty(last.FailureReason));
                Assert.Equal(0, last.NumberOfFilesTransferred);
            }
            finally
            {
                File.Delete(file);
            }
        }

        private sealed class SyncProgress : IProgress<UploadStatus>
        {
            private readonly Action<UploadStatus> report;

            public SyncProgress(Action<UploadStatus> report) => this.report = report;

            public void Report(UploadStatus value) => report(value);
        }
    }
}

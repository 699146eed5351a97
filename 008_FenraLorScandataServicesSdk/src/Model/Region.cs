/*
 * Describes a hosting region, mapping the JSON names sdsRegionCode and sdsBaseUrl onto Location
 * and BaseUrl.
 */
using System;
using Newtonsoft.Json;

namespace FenraLor.ScandataServices.Sdk.Model
{
    public class Region
    {

        [JsonProperty("sdsRegionCode")]
        public string? Location { get; set; }

        [JsonProperty("sdsBaseUrl")]
        public Uri? BaseUrl { get; set; }
    }
}

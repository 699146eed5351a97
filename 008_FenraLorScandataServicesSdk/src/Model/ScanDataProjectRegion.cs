/*
 * Records where a project is hosted: its region code, the service's base address in that region,
 * and the identity region assigned at project creation. Unlike Region, these properties carry no
 * JSON name attributes, so they bind under their own names.
 */
using System;

namespace FenraLor.ScandataServices.Sdk.Model
{
    public class ScanDataProjectRegion
    {
        /// <summary>
        /// ScanData Service region abbreviation where a project is hosted.
        /// </summary>
        public string? SdsRegionCode { get; set; }

        /// <summary>
        /// ScanData Service base URL.
        /// It represents a project's region. 
        /// </summary>
        public Uri? SdsBaseUrl { get; set; }

        /// <summary>
        /// LightID region name assigned to the identity pertinent to the ScanData project.
        /// This is assigned @ project creation.
        /// </summary>
        public string? ConnectRegion { get; set; }
    }
}

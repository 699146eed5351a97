/*
 * Tags an IScanControl export with its scanner type; MEF copies the Type property into the
 * IScanControlMetadata view that PluginBroker filters on.
 */
using System;
using System.ComponentModel.Composition;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.Plugins.ScannerPlugins;

namespace Brimeto.Rw.Plugins.MetadataAttributes
{
    /// <summary>
    /// An attribute that defines the scanner device that is represented by the
    /// annotated IScanControl.
    /// </summary>
    [MetadataAttribute]
    public class ScanControlMetadataAttribute : Attribute, IScanControlMetadata
    {
        /// <summary>
        /// Defines constructor with all metadata members provided.
        /// </summary>
        /// <param name="type">Scanner type the scan control refers to.</param>
        public ScanControlMetadataAttribute(ScannerType type)
        {
            // Type is the only key a control lookup compares, so it must equal the value
            // GetScanControlFor normalizes to.
            Type = type;
        }

        /// <summary>
        /// Gets the scanner device type.
        /// </summary>
        public ScannerType Type { get; protected set; }
    }
}

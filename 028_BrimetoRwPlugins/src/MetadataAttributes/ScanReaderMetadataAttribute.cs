/*
 * Tags an IScanReader export with its scanner type, file extension and directory depth. MEF reads
 * these properties into the IScanReaderMetadata view, and PluginBroker selects readers by Type
 * alone. Unlike the control attribute, this one may only be placed on classes.
 */
using System;
using System.ComponentModel.Composition;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.Plugins.ScannerPlugins;

namespace Brimeto.Rw.Plugins.MetadataAttributes
{
    /// <summary>
    /// An attribute that defines the scanner device that is represented by the
    /// annotated IScanReader.
    /// </summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class)]
    public class ScanReaderMetadataAttribute : Attribute, IScanReaderMetadata
    {
        /// <summary>
        /// Defines constructor with all metadata members provided.
        /// </summary>
        /// <param name="type">Scanner type the scan reader refers to.</param>
        /// <param name="fileExtension">The associated file extension.</param>
        /// <param name="directoryDepth">Directory depth to use for pattern matching.</param>
        public ScanReaderMetadataAttribute(ScannerType type, string fileExtension, int directoryDepth)
        {
            Type = type;
            FileExtension = fileExtension;
            // DirectoryDepth is get-only, so only this constructor can set it, whereas derived
            // attributes can still change Type and FileExtension through their protected setters.
            DirectoryDepth = directoryDepth;
        }

        /// <summary>
        /// Gets the scanner device type.
        /// </summary>
        public ScannerType Type { get; protected set; }

        /// <summary>
        /// Gets the file extension.
        /// </summary>
        public string FileExtension { get; protected set; }

        /// <summary>
        /// Gets the depth of the sub-directories to traverse.
        /// </summary>
        /// <remarks>
        /// Zero means that the root directory the file pattern applies to.
        /// </remarks>
        public int DirectoryDepth { get; }
    }
}

/*
 * Describes the clearance profile used by an analysis so that data-contract serialization can
 * store it under a fixed namespace. The base type holds a name, and KnownType lets the serializer
 * handle both derived kinds wherever the base type is declared. One derived kind keeps 3D wagon
 * bogie dimensions, and the other keeps a whole wagon composition as Base64 text.
 */
using System.Runtime.Serialization;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic.Composition.Model;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic.Wagon3D;
using Brimeto.Rw.IO.ClearanceProfiles.Dynamic.Composition;

namespace Brimeto.Rw.GedoScan2.IO.Project.ClearanceProfiles
{
    [DataContract(Namespace = "urn:Brimeto.Rw.GedoScan2", Name = "ClearanceProfileMetadata")]
    [KnownType(typeof(Waggon3DClearanceProfileMetadata))]
    [KnownType(typeof(WagonCompositionProfileMetadata))]
    public class ClearanceProfileMetadata
    {
        public ClearanceProfileMetadata(string name)
        {
            Name = name;
        }

        /// <summary>
        /// IsRequired makes reading fail when Name is missing. The private setter lets the
        /// serializer fill it, since data-contract deserialization does not run constructors.
        /// </summary>
        [DataMember(IsRequired = true, Name = "Name")]
        public string Name { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }

    [DataContract(Namespace = "urn:Brimeto.Rw.GedoScan2", Name = "Waggon3DClearanceProfileMetadata")]
    public class Waggon3DClearanceProfileMetadata : ClearanceProfileMetadata
    {
        /// <summary>
        /// Takes four values from the parameters at construction. Calling it raises an obsolete
        /// warning.
        /// </summary>
        [System.Obsolete("Replaced by WagonCompositionProfileMetadata")]
        public Waggon3DClearanceProfileMetadata(string name, Wagon3DParameters parameters) : base(name)
        {
            WagonParametersName = parameters.Name;
            BogieDistance = parameters.BogieDistance;
            BogieLength = parameters.BogieLength;
            Throw = parameters.Throw;
        }

        [DataMember(IsRequired = true, Name = "WagonParametersName")]
        public string WagonParametersName { get; private set; }

        [DataMember(IsRequired = true, Name = "BogieDistance")]
        public double BogieDistance { get; private set; }

        [DataMember(IsRequired = true, Name = "BogieLength")]
        public double BogieLength { get; private set; }

        [DataMember(IsRequired = true, Name = "Throw")]
        public double Throw { get; private set; }

        public override string ToString()
        {
            // Uses invariant culture with three decimals, so a bogie distance of 17.2 prints as
            // 17.200m on every machine.
            return string.Format(System.Globalization.NumberFormatInfo.InvariantInfo, "{0} (3D Wagon BogieDist={1:F3}m, BogieLen={2:F3}m, Throw={3:F3}m)",
                Name, BogieDistance, BogieLength, Throw);
        }
    }

    [DataContract(Namespace = "urn:Brimeto.Rw.GedoScan2", Name = "WagonCompositionProfileMetadata")]
    public class WagonCompositionProfileMetadata : ClearanceProfileMetadata
    {
        public WagonCompositionProfileMetadata(string name, WagonComposition composition) : base(name)
        {
            var serializer = new WagonCompositionSerializer();

            CompositionName = composition.Name;
            // The composition is stored only in encoded form, with its name kept beside it.
            WagonCompositionBase64 = serializer.EncodeBase64(composition);
        }

        [DataMember(IsRequired = true, Name = "CompositionName")]
        public string CompositionName { get; private set; }

        [DataMember(IsRequired = true, Name = "WagonCompositionBase64")]
        public string WagonCompositionBase64 { get; private set; }

        /// <summary>
        /// Calls DecodeBase64 on every read, so edits to a returned composition do not change
        /// WagonCompositionBase64.
        /// </summary>
        [IgnoreDataMember]
        public WagonComposition WagonComposition => new WagonCompositionSerializer().DecodeBase64(WagonCompositionBase64);

        public override string ToString()
        {
            return Name;
        }
    }
}

/*
 * Stand-in for the SDE engine binding's Model: a database object or cloud as it is drawn, with
 * its colour, colour mode, blending and point size. The engine's renderer is not rebuilt; the
 * settings are kept.
 */
using System;
using Brimeto.Sde.Ext;

namespace Brimeto.Sde
{
    public class Model : SdeObject
    {
        public Model(SdeObject sdeObject)
            : base(new SdeEntry(sdeObject?.Type ?? throw new ArgumentNullException(nameof(sdeObject)), sdeObject.Entry.WorldPoints()))
        {
            InternalObject = sdeObject;
        }

        /// <summary>The engine object that is drawn.</summary>
        public SdeObject InternalObject { get; }

        /// <summary>The object the model was made from.</summary>
        public object SourceObject => InternalObject;

        internal Color Color { get; private set; }

        internal SdeColorMode ColorMode { get; private set; }

        internal SdePointSize PointSize { get; private set; } = SdePointSize.Size1;

        internal (double Brightness, double Contrast, double BlendingFactor) Blending { get; private set; }

        public void SetColor(Color color) => Color = color;

        public void SetColorMode(SdeColorMode colorMode) => ColorMode = colorMode;

        public void SetPointSize(SdePointSize size) => PointSize = size;

        public void SetBlending(double brightness, double contrast, double blendingFactor) =>
            Blending = (brightness, contrast, blendingFactor);

        protected override void Dispose(bool disposing)
        {
            Entry.Unregister();
        }
    }

    public enum SdePointSize
    {
        Size1 = 1,
        Size2 = 2,
        Size3 = 3,
        Size4 = 4,
        Size5 = 5,
    }

    /// <summary>How a model's points are coloured (the callers' names of the engine's modes).</summary>
    public enum SdeColorMode
    {
        None = 0,
        SdeColorModeNone = None,
        Off = None,
        Standard = 1,
        Attributes = 2,
        Attribute = Attributes,
        RebalancedColor = 3,
        Reflectance = 4,
        Reflectivity = Reflectance,
        GreyScale = 5,
        IntensityColor = 6,
        ColorModeLidar = 7,
        Range = 8,
        Height = 9,
    }

    /// <summary>How the renderer shades points (the callers' names of the engine's modes).</summary>
    public enum SdeShadingMode
    {
        None = 0,
        Uniform = 1,
        Mono = 2,
        Hard = 3,
        Ambient = 4,
        AmbientOcclusion = 5,
        DynamicAmbient = 6,
    }
}

/*
 * Stand-in for the SDE engine binding's Model: a database object or cloud as it is drawn, with
 * its colour and point size. The engine's renderer is not rebuilt; the settings are kept.
 */
using System;
using Brimeto.Sde.Ext;

namespace Brimeto.Sde
{
    public class Model : IDisposable
    {
        public Model(SdeObject sdeObject)
        {
            InternalObject = sdeObject ?? throw new ArgumentNullException(nameof(sdeObject));
        }

        /// <summary>The engine object that is drawn.</summary>
        public SdeObject InternalObject { get; }

        /// <summary>The object the model was made from.</summary>
        public object SourceObject => InternalObject;

        public Color Color { get; private set; }

        public SdePointSize PointSize { get; private set; } = SdePointSize.Size1;

        public void SetColor(Color color) => Color = color;

        public void SetPointSize(SdePointSize size) => PointSize = size;

        public void Dispose()
        {
            GC.SuppressFinalize(this);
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
}

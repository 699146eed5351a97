/*
 * Holds a fixed set of scan quality values, given once at construction, and exposes them through
 * IScanQuality. Subclasses supply the values through the protected constructor and may override
 * every property except RotationFrequency.
 */
namespace Brimeto.Rw.Plugins.ScannerPlugins
{
    public abstract class SimpleScanQuality : IScanQuality
    {
        private readonly string _technicalname;
        private readonly string _xpath;
        private readonly double _pointdistance;
        private readonly double _rotationFrequency;

        private readonly double _movementspeed;

        protected SimpleScanQuality(
            string technicalName, string xPath,
            double pointDistance, double rotationFrequency, double movementSpeed)
        {
            _technicalname = technicalName;
            _xpath = xPath;
            _pointdistance = pointDistance;
            _rotationFrequency = rotationFrequency;
            _movementspeed = movementSpeed;
        }

        public virtual string LocalizationXPath => _xpath;

        public virtual double PointDistance => _pointdistance;

        /// <summary>
        /// Not virtual, so this value always comes from the constructor argument, even in
        /// subclasses.
        /// </summary>
        public double RotationFrequency => _rotationFrequency;

        public virtual double MovementSpeed => _movementspeed;

        public virtual string TechnicalName => _technicalname;

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        /// <filterpriority>2</filterpriority>
        public override string ToString()
        {
            // Reads the property rather than the field, so an overridden TechnicalName is what
            // appears.
            return TechnicalName;
        }
    }
}

/*
 * Holds a coded, named point at one station of an alignment and can produce an independent copy of
 * itself through clone.
 */
namespace Alignment
{
    /// <summary>
    /// An intersection point element.
    /// </summary>
    public class INTElem
    {
        public INTElem(char kennung, string name, double stat)
        {
            Kennung = kennung;
            Name = name;
            Stat = stat;
        }

        /// <summary>
        /// Defaults are character '0' and a NaN station; every comparison with NaN is false, so
        /// range tests on Stat never match an element built this way.
        /// </summary>
        public INTElem() : this('0', "", double.NaN) { }
        /// <summary>
        /// The identifier of the element.
        /// </summary>
        public char Kennung { get; set; }

        /// <summary>
        /// The name of the element.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The station.
        /// </summary>
        public double Stat { get; set; }

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>A new object that is a copy of this instance.</returns>
        public INTElem clone()
        {
            return new INTElem(Kennung, Name, Stat);
        }
    }
}

namespace FenraLor.ScandataServices.Sdk.Model
{
    /// <summary>
    /// Descriprion of an address of a scan data project station image.
    /// </summary>
    public record Address
    {
        /// <summary>
        /// Street address
        /// </summary>
        public string StreetAddress { get; set; }

        /// <summary>
        /// City
        /// </summary>
        public string City { get; set; }

        /// <summary>
        /// State name (abbreviated)
        /// </summary>
        public string State { get; set; }

        /// <summary>
        /// Zip code
        /// </summary>
        public string Zip { get; set; }

        /// <summary>
        /// Country
        /// </summary>
        public string Country { get; set; }

        /// <summary>
        /// Full name of the state (full name)
        /// </summary>
        public string StateName { get; set; }
    }
}

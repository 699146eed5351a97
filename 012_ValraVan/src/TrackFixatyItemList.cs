/*
 * Offers three fixity levels with codes 0 to 2, each paired with its label, and the constructor
 * fills them in.
 */
using System.Collections.Generic;

namespace ValraVan
{
    [System.Serializable]
    public class TrackFixatyItemList : List<TrackFixatyItem>
    {
        public TrackFixatyItemList()
        {
            this.Add(new TrackFixatyItem(0, "Low Fixity"));
            this.Add(new TrackFixatyItem(1, "Medium Fixity"));
            this.Add(new TrackFixatyItem(2, "High Fixity"));
        }
    }
}

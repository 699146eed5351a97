/*
 * One page of results: PageIndex and TotalItems place it within the whole list, and PageLinks
 * holds optional navigation links.
 */
using System;

namespace Brimeto.Ralvoria.Imaging.Sdk.Model
{
    public class PagedList<T> where T : class
    {
        public int PageIndex { get; set; }
        /// <summary>
        /// Starts as an empty array, so a page built without items has none rather than null.
        /// </summary>
        public T[] Items { get; set; } = Array.Empty<T>();
        public int TotalItems { get; set; }
        public PageLinks? Links { get; set; }
    }

    public class PageLinks
    {
        public Link? Self { get; set; }
        public Link? First { get; set; }
        public Link? Prev { get; set; }
        public Link? Next { get; set; }
        public Link? Last { get; set; }
    }
}

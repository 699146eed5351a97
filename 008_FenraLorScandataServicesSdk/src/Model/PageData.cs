using System.Collections.Generic;

namespace FenraLor.ScandataServices.Sdk.Model
{
    /// <summary>
    /// Represents a page of SDS data
    /// </summary>
    /// <typeparam name="T">The type of the items in the page</typeparam>
    public class PageData<T>
    {
        /// <summary>
        /// Index of the page
        /// </summary>
        public int PageIndex { get; set; }

        /// <summary>
        /// Size of the page
        /// </summary>
        public int PageSize { get; set; }

        /// <summary>
        /// Total of items available in the given page
        /// </summary>
        public int TotalItems { get; set; }

        /// <summary>
        /// Enumerable of the items in the current page
        /// </summary>
        public IEnumerable<T> Items { get; set; }
    }
}

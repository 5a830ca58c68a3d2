/*
 * A serializable map symbol record. GetContent copies its type, numbers and texts into a new
 * SymbolContent, storing each text under the EN translation.
 */
using System;

namespace AssemblyCSharp
{
    [System.Serializable()]
    public class MapSymbol
    {
        public MapSymbol()
        {
        }

        public SymbolType SymbolType { get; set; }

        public string Name { get; set; }

        public string Key { get; set; }

        public string Description { get; set; }

        public string ShortDescription { get; set; }

        public int Rating { get; set; }

        public int Price { get; set; }

        public int Capacity { get; set; }

        public WorldPoint WorldLocation { get; set; }

        /// <summary>
        /// Whether this map symbol is visible on the map
        /// </summary>
        public bool Visible { get; set; }

        /// <summary>
        /// Whether this map symbol is highlighted
        /// </summary>
        public bool Highlight { get; set; }

        /// <summary>
        /// Location, key, visibility and highlight are not copied. The content's Name,
        /// ShortDescription and Description must already exist after construction, since
        /// SetTranslation is called on them directly.
        /// </summary>
        public SymbolContent GetContent()
        {
            SymbolContent content = new SymbolContent();
            content.Capacity = this.Capacity;
            content.Name.SetTranslation("EN", this.Name);
            content.Price = this.Price;
            content.Rating = this.Rating;
            content.ShortDescription.SetTranslation("EN", this.ShortDescription);
            content.SymbolType = this.SymbolType;
            content.Description.SetTranslation("EN", this.Description);
            return content;
        }
    }
}

using System.Collections.Generic;

namespace TorveDor.Social.Models
{
    /// <summary>
    /// Social content block
    /// </summary>
    public class SocialContentBlock
    {
        /// <summary>
        /// Key of the content block
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// Text of the  content block
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Type of the  content block
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// URL of the content
        /// </summary>
        public string URL { get; set; }

        /// <summary>
        /// Styles of the content block
        /// </summary>
        public List<ContentStyle> Styles { get; set; } = new List<ContentStyle>();

        /// <summary>
        /// Entities of the content block
        /// </summary>
        public List<EntityStyle> Entities { get; set; } = new List<EntityStyle>();
    }

    /// <summary>
    /// Content style
    /// </summary>
    public class ContentStyle
    {
        /// <summary>
        /// get or set Skip parsig the style
        /// </summary>
        public bool Skip { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public ContentStyle()
        {
            // Each style gets its own new Guid on construction, so two styles with equal offset,
            // length and formatting still differ by Id.
            this.Id = System.Guid.NewGuid();
        }

        /// <summary>
        /// get or set Id
        /// </summary>
        public System.Guid Id { get; set; }

        /// <summary>
        /// get or set Offset
        /// </summary>
        public int OffSet { get; set; }

        /// <summary>
        /// get or set Length
        /// </summary>
        public int Length { get; set; }

        /// <summary>
        /// get or set Font Style
        /// </summary>
        public Xamarin.Forms.FontAttributes FontAttributes { get; set; }

        /// <summary>
        /// get or set whether it has a undeline
        /// </summary>
        public bool HasUnderLine { get; set; }

        /// <summary>
        /// get or set the font color
        /// </summary>
        public Xamarin.Forms.Color Color { get; set; }

        /// <summary>
        /// get or set whether it is an unrdered list item
        /// </summary>
        public bool IsUnorderedListItem { get; set; }

        /// <summary>
        /// get or set whether it is an orderedn list item
        /// </summary>
        public bool IsOrderedListItem { get; set; }

        /// <summary>
        /// get or set the odered list item number
        /// </summary>
        public int OrderedListItemNumber { get; set; }

        /// <summary>
        /// get or set the level
        /// </summary>
        public int Level { get; set; }
    }
	
    /// <summary>
    /// Entity style
    /// </summary>
    public class EntityStyle
    {
        /// <summary>
        /// get or set OffSet
        /// </summary>
        public int OffSet { get; set; }

        /// <summary>
        /// get or set Length
        /// </summary>
        public int Length { get; set; }

        /// <summary>
        /// get or set URL
        /// </summary>
        public string URL { get; set; }

        /// <summary>
        /// get or set Title
        /// </summary>
        public string Title { get; set; }
    }
}

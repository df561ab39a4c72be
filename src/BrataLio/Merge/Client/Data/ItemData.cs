using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using BrataLio.Merge.Client.Data.Layout;

namespace BrataLio.Merge.Client.Data
{
    /// <summary>
    /// Content item from the service; flag attributes such as HasMoreInfo and IsImageExplicit are
    /// strings, not bools.
    /// </summary>
    public class ItemData
    {
        /// <summary>
        /// Every Data child element is collected, in document order.
        /// </summary>
        [XmlElement("Data")]
        public List<ContentData> DataItems { get; set; }

        [XmlAttribute]
        public string HasMoreInfo { get; set; }

        [XmlAttribute]
        public string Id { get; set; }

        /// <summary>
        ///     Gets or sets the image2 URI.
        /// </summary>
        /// <value> The image2 URI. </value>
        [XmlAttribute("Image2Uri")]
        public string Image2Uri { get; set; }

        /// <summary>
        ///     Gets or sets the String that represents the id for mapped Uri
        /// </summary>
        [XmlAttribute("IconId")]
        public string IconId { get; set; }

        [XmlAttribute("ImageUri")]
        public string ImageUri { get; set; }

        /// <summary>
        /// Nested layout shown for this item, if present.
        /// </summary>
        [XmlElement("Layout")]
        public LayoutItem SubLayouts { get; set; }

        [XmlAttribute]
        public string SubTitle { get; set; }

        [XmlAttribute]
        public string Title { get; set; }

        [XmlAttribute("PageLayoutId")]
        public string PageLayoutId { get; set; }

        [XmlAttribute]
        public string VuiText { get; set; }

        [XmlAttribute]
        public string IsImageExplicit { get; set; }
    }
}

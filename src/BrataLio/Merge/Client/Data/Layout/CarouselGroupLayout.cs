/*
 * Carousel group of tiles. MaxItems is 5 unless the XML carries a MaxItems attribute, because the
 * serializer runs the constructor before it applies attributes.
 */
using System.Xml.Serialization;

namespace BrataLio.Merge.Client.Data.Layout
{
    public class CarouselGroupLayout : TileGroup
    {
        public CarouselGroupLayout()
        {
            //Assuming that the maximum number of tiles is 5
            MaxItems = 5;
        }

        [XmlAttribute("HideMarkers")]
        public string HideMarkers { get; set; }

        [XmlAttribute("MaxItems")]
        public int MaxItems { get; set; }
    }
}

/*
 * Content item type that adds filter and sort option sets to ContentData; it is registered with
 * the Merge serializers.
 */
using System.Xml.Serialization;

namespace BrataLio.Merge.Client.Data
{
    public class Group : ContentData
    {
        public GroupOptions FilterOptions { get; set; }
        public GroupOptions SortOptions { get; set; }


    }
}

/*
 * View model for a custom layout. FromLayoutData copies the layout's Context and Item into
 * properties that only subclasses can set, and leaves the inherited title fields unset.
 */
using BrataLio.Merge.Client.Data;
using BrataLio.Merge.Client.Data.Layout;
using System.Reflection.Emit;
using System.Xml.Serialization;

namespace BrataLio.Merge.Client.ViewModel
{
    public class CustomLayoutContent : TitledLayoutContentBase
    {
        public static LayoutContentBase FromLayoutData(CustomLayout customLayout)
        {
            return new CustomLayoutContent
            {
                Context = customLayout.Context,
                DataItem = customLayout.Item
            };
        }

        public string Context { get; protected set; }
        public ItemData DataItem { get; protected set; }

       
    }
}

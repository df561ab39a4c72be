/*
 * A named list type for the layout view models that LayoutFactory builds.
 */
using System.Collections.Generic;

namespace BrataLio.Merge.Client.ViewModel
{
    public class LayoutCollection : List<LayoutContentBase>
    {
    }
}

/*
 * Reports whether the code runs in a design tool, reading DesignerProperties.IsInDesignTool on
 * first use and caching it in a nullable field, so later reads skip the lookup.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace BrataLio.Xbox.ServiceAccess.Helpers
{
    public static class DesignerHelper
    {
        private static bool? _isInDesignMode;

        public static bool IsInDesignMode
        {
            get
            {

                if (!_isInDesignMode.HasValue)
                {
                    _isInDesignMode = DesignerProperties.IsInDesignTool;
                }

                return _isInDesignMode.GetValueOrDefault();
            }
        }
    }
}

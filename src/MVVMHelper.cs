/*
 * Reports whether code runs inside a design tool, reading DesignerProperties once and caching the
 * answer.
 */
using System.ComponentModel;

namespace Composite
{
    public static class MVVMHelper
    {
        private static bool? designMode = null;
        public static bool DesignMode
        {
            get
            {
                if (!designMode.HasValue)
                    designMode = DesignerProperties.IsInDesignTool;

                return designMode.Value;
            }
        }
    }
}

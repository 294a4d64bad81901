/*
 * Hands out one shared AppResources instance through an instance property, so every
 * LocalizedStrings object returns the same resources.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Composite.Resources
{
    public class LocalizedStrings
    {
        private static AppResources resources = new AppResources();

        public LocalizedStrings()
        {
        }

        public AppResources Resources
        {
            get { return resources; }
        }
    }
}

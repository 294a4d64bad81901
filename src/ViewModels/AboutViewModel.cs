/*
 * Supplies the about-screen logo as a relative resource URI. With isDark set to true inside the
 * getter, it returns the dark logo path.
 */
using System;

using Microsoft.Phone.Controls.Primitives;

namespace Composite.ViewModels
{
    public class AboutViewModel : ViewModelBase
    {
        public AboutViewModel()
        {
        }

        public Uri AboutImage
        {
            get
            {

                var isDark = true;

                if (isDark)
                {
                    return new Uri("/Resources/Images/about-logo-dark.jpg", UriKind.Relative);
                }
                else
                {
                    return new Uri("/Resources/Images/about-logo-light.jpg", UriKind.Relative);
                }

            }
        }
    }
}

using System.IO.IsolatedStorage;
using Composite.Resources;
using Microsoft.Phone.Marketplace;

namespace Composite.Models
{
    /// <summary>
    /// Licence state and trial limits. IsTrialMode is only filled in after IsTrial() is called.
    /// </summary>
    public class TrialMode
    {
        // whether the application runs with a trial license
        public bool IsTrialMode { get; private set; }

        // Date on which the application has been run for the first time.
        public System.Nullable<System.DateTime> FirstRunDate { get; set; }

        public bool IsImageSaved { get; set; }

        public string Limiter { get; set; }

        /// <summary>
        /// This changes IsTrialMode rather than returning a value. Calling it again checks the
        /// licence again.
        /// </summary>
        public void IsTrial()
        {
            var license = new LicenseInformation();
            this.IsTrialMode = license.IsTrial();
        }
    }
}

namespace Composite.Models
{
    public class Guide
    {
        // variable to set whether the guide needs to be seen or not
        public bool IsGuideNecessary { get; set; }
    }
}

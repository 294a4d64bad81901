// Stand-in for the Windows Phone store's licence (Microsoft.Phone.Marketplace). No store can be
// reached here, so the app is never bought: IsTrial always answers true.
namespace Microsoft.Phone.Marketplace
{
    public sealed class LicenseInformation
    {
        public bool IsTrial()
        {
            return true;
        }
    }
}

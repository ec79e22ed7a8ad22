using System.Windows.Media;
using Caldevan.Logic;

namespace Caldevan.Services
{
    /// <summary>
    /// Acquires a movie's licence at the environment's licence service, for the session's account.
    /// </summary>
    public class DRMLicenseAcquirer : LicenseAcquirer
    {
        public DRMLicenseAcquirer(CaldevanServiceEnvironment environment, ICaldevanSession session, MediaInfo media)
        {
            this.LicenseServerUriOverride = ServiceClient.GetAddress(environment, "drm/license");
            this.ChallengeCustomData = ServiceClient.Query("token", session.Token.ToString(), "media", media.Identifier);
        }
    }
}

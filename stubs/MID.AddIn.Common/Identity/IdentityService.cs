// Stand-in for MID.AddIn.Common.Identity (MID.AddIn.Common library), whose service asks Autodesk's identity service for
// the analytics id of a user. Plain stand-in: it records the server it is set to and the users asked about, and gives
// each user a stable anonymous id derived from the user id (no request is made).
using System.Security.Cryptography;
using System.Text;

namespace MID.AddIn.Common.Identity
{
    public class IdentityService
    {
        private static readonly IdentityService instance = new IdentityService();

        public static IdentityService GetInstance() => instance;

        public bool IsStaging { get; private set; }

        /// <summary>The user ids asked about, oldest first.</summary>
        public List<string> RequestedUserIds { get; } = new List<string>();

        public void Init(bool isStaging)
        {
            IsStaging = isStaging;
        }

        public Task<string> GetAnalyticsIdAsync(string userId, string accessToken)
        {
            lock (RequestedUserIds)
            {
                RequestedUserIds.Add(userId);
            }

            var hash = SHA256.HashData(Encoding.UTF8.GetBytes(userId ?? string.Empty));
            return Task.FromResult(Convert.ToHexString(hash, 0, 16).ToLowerInvariant());
        }
    }
}

/*
 * Holds an OAuth token and stamps the UTC time whenever expires_in is set, so IsExpired can
 * compare elapsed seconds against the lifetime less a 100-second margin.
 */
using System;

namespace SynoTix.Core.Services
{
    public class OAuthTokenResponse
    {
        private const int ExpiresOffset = 100;

        private int? _expires_in;

        private DateTime? _expires_inSetUtc = null;

        public string token_type { get; set; }
        
        public string access_token { get; set; }

        public int? expires_in
        {
            get
            {
                return _expires_in;
            }
            set
            {
                _expires_inSetUtc = DateTime.UtcNow;
                _expires_in = value;
            }
        }

        public bool IsExpired
        {
            get
            {
                // Example: expires_in 3600 set now counts as expired after more than 3500 seconds;
                // if expires_in was never set, the token never reports expired.
                return _expires_in.HasValue && _expires_inSetUtc.HasValue &&
                    (DateTime.UtcNow - _expires_inSetUtc.Value).TotalSeconds > (_expires_in - ExpiresOffset);
            }
        }
    }
}

/*
 * Calls a remote HTTP API to post feedback, to look up the feedback service for a location and to
 * fetch the current app version. Both feedback calls first get an OAuth client-credentials token
 * from a private helper, which keeps it in an instance field and reuses it until it reports itself
 * expired. The version check sends no token. Each call builds its own HttpClient from the
 * configured base URI. A missing token or a non-success status gives a null result, except that
 * posting feedback always returns a response object.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Cirrious.CrossCore.Platform;

namespace SynoTix.Core.Services
{
    public class SynoTixService : ISynoTixService
    {
        readonly IMvxJsonConverter _jsonConverter;
        readonly IPlatformSettingsService _settings;

        // an instance oauth token that is re-used between network calls
        OAuthTokenResponse _instanceOAuthToken;

        public SynoTixService(IMvxJsonConverter jsonConverter, IPlatformSettingsService settings)
        {
            _jsonConverter = jsonConverter;
            _settings = settings;
        }

        public async Task<PostFeedbackResponse> PostFeedbackAsync(ApiFeedback feedback)
        {
            // This is created before any request, so a missing token still returns a non-null
            // object whose CreatedResponse and ErrorResponse are both unset.
            var feedbackResponse = new PostFeedbackResponse();

            using (var client = new HttpClient())
            {
                client.BaseAddress = new Uri(_settings.SynoTixUri);

                var oauthToken = await GetOauthToken();
                if (oauthToken != null)
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(oauthToken.token_type, oauthToken.access_token);

                    var response = await client.PostAsync("api/v1/feedback", new StringContent(_jsonConverter.SerializeObject(feedback), Encoding.UTF8, "application/json"));

                    if (response.IsSuccessStatusCode)
                    {
                        feedbackResponse.CreatedResponse = _jsonConverter.DeserializeObject<FeedbackCreatedResponse>(await response.Content.ReadAsStringAsync());
                    }
                    else
                    {
                        // Any non-success status has its body read as an error payload instead of
                        // a created response.
                        feedbackResponse.ErrorResponse = _jsonConverter.DeserializeObject<ErrorResponse>(await response.Content.ReadAsStringAsync());
                    }
                }
            }

            return feedbackResponse;
        }


        public async Task<GetFeedbackServiceResponse> GetFeedbackServiceAsync(double lat, double lon, double? accuracy)
        {
            using (var client = new HttpClient())
            {
                client.BaseAddress = new Uri(_settings.SynoTixUri);

                var oauthToken = await GetOauthToken();
                if (oauthToken != null)
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(oauthToken.token_type, oauthToken.access_token);

                    // Invariant culture keeps a decimal point in the coordinates, so 52.5 stays
                    // "52.5" and does not become "52,5" under a comma-decimal culture. The
                    // language sent is the current UI culture name, such as "de-DE".
                    var requestUri = string.Format(CultureInfo.InvariantCulture, "api/v1/service?lat={0}&lon={1}&language={2}", lat, lon, CultureInfo.CurrentUICulture.Name);

                    if (accuracy.HasValue)
                    {
                        // The accuracy parameter is appended only when a value is given.
                        // Formatting the nullable writes its underlying number.
                        requestUri += string.Format(CultureInfo.InvariantCulture, "&accuracy={0}", accuracy);
                    }

                    var response = await client.GetAsync(requestUri);

                    if (response.IsSuccessStatusCode)
                    {
                        return _jsonConverter.DeserializeObject<GetFeedbackServiceResponse>(await response.Content.ReadAsStringAsync());
                    }
                }
            }

            // Null covers both a missing token and a non-success status.
            return null;
        }

        public async Task<VersionResponse> GetCurrentAppVersionAsync(string platform, string deviceModel)
        {
            using (var client = new HttpClient())
            {
                // The leading slash makes the path absolute, so it replaces any path on the
                // configured base URI and keeps only its scheme, host and port.
                var baseUri = new UriBuilder(new Uri(new Uri(_settings.SynoTixUri), "/api/v1/app/version"));
                var query = new[]
                {
                    Tuple.Create("platform", platform),
                    Tuple.Create("devicemodel", deviceModel)
                };

                // Each key and value is escaped, so a model "Pixel 3" is sent as "Pixel%203". A
                // null platform or model makes Uri.EscapeDataString throw.
                baseUri.Query = string.Join("&", query.Select(i => string.Format("{0}={1}", Uri.EscapeDataString(i.Item1), Uri.EscapeDataString(i.Item2))));

                var response = await client.GetAsync(baseUri.Uri);

                if (response.IsSuccessStatusCode)
                {
                    return _jsonConverter.DeserializeObject<VersionResponse>(await response.Content.ReadAsStringAsync());
                }
            }

            return null;
        }

        /// <summary>
        /// A new token is requested only when none is cached or the cached one reports itself
        /// expired. A failed or blank token response leaves the field unchanged, so the previous
        /// token, or null, is returned.
        /// </summary>
        async Task<OAuthTokenResponse> GetOauthToken()
        {
            // check for existing token in local instance
            if (_instanceOAuthToken == null || _instanceOAuthToken.IsExpired)
            {
                using (var client = new HttpClient())
                {
                    // grab a token
                    var oauthResponse = await client.PostAsync(_settings.OAuthEndpoint,
                        new StringContent("grant_type=client_credentials" +
                            "&client_id=" + _settings.OAuthClientId +
                            "&client_secret=" + _settings.OAuthClientSecret +
                            "&scope=*",
                            Encoding.UTF8,
                            "application/x-www-form-urlencoded"));

                    // Only a successful, non-blank body replaces the cached token.
                    if (oauthResponse.IsSuccessStatusCode)
                    {
                        var content = await oauthResponse.Content.ReadAsStringAsync();
                        if (!String.IsNullOrWhiteSpace(content))
                        {
                            _instanceOAuthToken = _jsonConverter.DeserializeObject<OAuthTokenResponse>(content);
                        }
                    }
                }
            }

            // return the token
            return _instanceOAuthToken;
        }
    }
}

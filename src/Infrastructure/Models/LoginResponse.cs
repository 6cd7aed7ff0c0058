/*
 * Token response from login, with OAuth-style snake_case fields: an access token, its lifetime as
 * an integer, the token type, the granted scope and a refresh token.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models
{
    [DataContract]
    public class LoginResponse
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }
        [JsonProperty("expires_in")]
        public int ExpiresIn { get; set; }
        [JsonProperty("token_type")]
        public string TokenType { get; set; }
        [JsonProperty("scope")]
        public string Scope { get; set; }
        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }
    }
}

/*
 * OAuth 1.0 credentials read by RequestPreparer. The consumer key, token and callback become
 * oauth_ parameters when set, and the two secrets form only the signing key.
 */
using System;

namespace MisaZo.Oauth
{
    [Serializable]
    public class Authentication
    {
        public Authentication()
        {
        }

        /// <summary>
        /// Copies each of the five properties from source, which must not be null.
        /// </summary>
        public Authentication(Authentication source)
        {
            Callback = source.Callback;
            ConsumerKey = source.ConsumerKey;
            ConsumerSecret = source.ConsumerSecret;
            Token = source.Token;
            TokenSecret = source.TokenSecret;
        }

        public string Callback { get; set; }

        public string ConsumerKey { get; set; }

        public string ConsumerSecret { get; set; }

        public string Token { get; set; }

        public string TokenSecret { get; set; }
    }
}

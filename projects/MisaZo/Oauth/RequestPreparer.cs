/*
 * Builds OAuth 1.0 request parameters signed with HMAC-SHA1 and formats them as an Authorization
 * header value. GetParameters fills a per-call GPContext: first the oauth values, stored without
 * their 'oauth_' prefix, then a signature over the method, the base URL and all oauth, query and
 * form parameters, added under 'signature'. GetHttpHeader takes that dictionary and puts the
 * prefix back on every key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace MisaZo.Oauth
{
    public class RequestPreparer
    {
		public IDictionary<string, string> GetParameters(Authentication authentication, string httpMethod, Uri requestUri, IEnumerable<KeyValuePair<string, string>> formData)
        {
			var context = new GPContext()
			{
				authentication = authentication,
				httpMethod = httpMethod,
				requestUri = requestUri,
				formData = formData,

			};
            // The order matters. The base string must include the oauth values, and the signature
            // is added only afterwards so it is not part of what it signs.
            GetParameters_OauthParameters(context);
            GetParameters_Signature(context);
            return context.res;
        }

        public string GetHttpHeader(IDictionary<string, string> oauthParameters)
        {
            var sb = new StringBuilder("OAuth ");
            // Keys get the 'oauth_' prefix here because the dictionary stores bare names. Values
            // are percent-escaped, quoted and joined by ", ", e.g. oauth_version="1.0".
            sb.AppendDelimited(oauthParameters, ", ", kvp => { sb.AppendFormat(@"oauth_{0}=""{1}""", kvp.Key, UrlEscape(kvp.Value)); });
            return sb.ToString();
        }


        private void GetParameters_OauthParameters(GPContext context)
        {
            // The consumer key, token and callback are included only when non-null. Nonce,
            // timestamp, signature method and version are added on every call.
            if (context.authentication.ConsumerKey != null) { context.res["consumer_key"] = context.authentication.ConsumerKey; }
            if (context.authentication.Token != null) { context.res["token"] = context.authentication.Token; }
            if (context.authentication.Callback != null) { context.res["callback"] = context.authentication.Callback; }
            // Two GUIDs with their hyphens removed give 64 hex characters, new on each call.
            context.res["nonce"] = (Guid.NewGuid().ToString() + Guid.NewGuid().ToString()).Replace("-", "");
            // Counts whole seconds since the Unix epoch from the context's single UtcNow capture,
            // e.g. 90.7 elapsed seconds gives "90".
            context.res["timestamp"] = Math.Floor((context.utcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString();
            context.res["signature_method"] = "HMAC-SHA1";
            context.res["version"] = "1.0";
        }

        private void GetParameters_Signature(GPContext context)
        {
            var baseString = GetParameters_Signature_BaseString(context);
            var key = GetParameters_Signature_Key(context);

            // Key and base string become bytes as ASCII; both are percent-escaped text joined by
            // '&'.
            var hmac = new HMACSHA1(Encoding.ASCII.GetBytes(key));
            var hash = hmac.ComputeHash(Encoding.ASCII.GetBytes(baseString));

            var signature = Convert.ToBase64String(hash);
            context.res["signature"] = signature;
        }

        private string GetParameters_Signature_BaseString(GPContext context)
        {
			var parameters = GetParameters_Signature_BaseString_AllParametersString(context);
			var baseUrl = GetParameters_Signature_BaseString_BaseUrl(context);

			// The uppercased method, escaped base URL and escaped parameter string are joined by
			// '&'. Names and values were already escaped, so the parameter string is escaped a
			// second time here; a=1 becomes a%3D1.
			return context.httpMethod.ToUpper() + "&" + UrlEscape(baseUrl) + "&" + UrlEscape(parameters);
		}

		private string GetParameters_Signature_BaseString_AllParametersString(GPContext context)
		{
			var parameters = GetParameters_Signature_BaseString_AllParameters(context);

			// Names and values are escaped before sorting, and sorting is by key only; keys are
			// unique because they come from a dictionary.
			var escapedParameters = parameters.Select(kvp => new KeyValuePair<string, string>(UrlEscape(kvp.Key), UrlEscape(kvp.Value))).OrderBy(kvp => kvp.Key);
			return escapedParameters.ToDelimitedString("&", (sb_, kvp) =>
			{
				sb_.Append(kvp.Key);
				sb_.Append("=");
				sb_.Append(kvp.Value);
			});
		}

		private Dictionary<string, string> GetParameters_Signature_BaseString_AllParameters(GPContext context)
		{
			var parameters = new Dictionary<string, string>();
			// Stored oauth names get their prefix back for signing. Later sources overwrite
			// earlier ones with the same name, so query values replace oauth values and form
			// values replace both.
			foreach (var kvp in context.res) parameters["oauth_" + kvp.Key] = kvp.Value;

			var parameterParts = context.requestUri.Query.TrimStart('?').Split(new[] { "&" }, StringSplitOptions.RemoveEmptyEntries);
			// Each piece is split on '=', and its first two parts are unescaped as name and value;
			// a piece without '=' gets an empty value.
			var queryParameters = parameterParts.Select(s => s.Split('=')).Select(parts => new KeyValuePair<string, string>(Uri.UnescapeDataString(parts[0]), parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : ""));
			foreach (var kvp in queryParameters) { parameters[kvp.Key] = kvp.Value; }

			if (context.formData != null) { foreach (var kvp in context.formData) { parameters[kvp.Key] = kvp.Value; } }

			return parameters;
		}

		/// <summary>
		/// Built from scheme, host, the port only when it is not the scheme's default, and path.
		/// Query parameters are left out here because they are signed separately.
		/// </summary>
		private string GetParameters_Signature_BaseString_BaseUrl(GPContext context) => context.requestUri.Scheme + "://" + context.requestUri.Host + (context.requestUri.IsDefaultPort ? "" : ":" + context.requestUri.Port) + context.requestUri.AbsolutePath;

		/// <summary>
		/// The escaped consumer secret, then '&amp;', then the escaped token secret or nothing;
		/// with no token secret the key ends in '&amp;'.
		/// </summary>
		private string GetParameters_Signature_Key(GPContext context) => UrlEscape(context.authentication.ConsumerSecret) + "&" + (context.authentication.TokenSecret != null ? UrlEscape(context.authentication.TokenSecret) : "");

		private static string UrlEscape(string value) => Uri.EscapeDataString(value);

		private class GPContext
		{
			public Authentication authentication;
			public string httpMethod;
			public Uri requestUri;
			public IEnumerable<KeyValuePair<string, string>> formData;

			public Dictionary<string, string> res = new Dictionary<string, string>();
			/// <summary>
			/// Captured once when the context is created, so every value in one call uses the same
			/// moment.
			/// </summary>
			public DateTime utcNow = DateTime.UtcNow;
        }
    }
}

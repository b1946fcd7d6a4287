using System;

namespace IxneVia.Client.API
{
    /// <summary>
    /// Contains the authentication scheme and token
    /// </summary>
    [Serializable()]
    public class AuthToken
    {
        /// <summary>
        /// The default authentication scheme.
        /// </summary>
        public static readonly string kSchemeBearer = "Bearer";

        /// <summary>
        /// The authentication scheme to be used for the authentication.
        /// </summary>
        public string scheme;

        /// <summary>
        /// The Authentication token.
        /// </summary>
        public string token;

        public override string ToString()
        {
            // Gives the "scheme token" form. A null scheme formats as empty, leaving a leading
            // space.
            return string.Format("{0} {1}", scheme, token);
        }

        /// <summary>
        /// Returns null for a null or empty token, so callers must check. A null scheme falls back
        /// to Bearer.
        /// </summary>
        internal static AuthToken TryCreating(string token, string scheme = null)
        {
            if (string.IsNullOrEmpty(token))
            {
                return null;
            }

            return new AuthToken
            {
                scheme = scheme ?? AuthToken.kSchemeBearer,
                token = token,
            };
        }

    }
}

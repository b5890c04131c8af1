using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace Autodesk.Das.Utility
{
    /// <summary>
    /// The steps of AWS Signature Version 4 shared by the signers: canonical headers, the
    /// canonical request, RFC 3986 encoding, hex output and the HMAC-SHA256 key derivation.
    /// </summary>
    public abstract class AWS4SignerBase
    {
        public const string ISO8601BasicFormat = "yyyyMMddTHHmmssZ";
        public const string DateStringFormat = "yyyyMMdd";
        public const string XAmzDate = "X-Amz-Date";
        public const string SCHEME = "AWS4";
        public const string ALGORITHM = "HMAC-SHA256";
        public const string TERMINATOR = "aws4_request";
        public const string HMACSHA256 = "HMACSHA256";

        // Characters RFC 3986 leaves unreserved; every other byte is percent-encoded.
        private const string UnreservedCharacters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789-_.~";

        /// <summary>
        /// The region of the credential scope, e.g. us-east-1.
        /// </summary>
        public string Region { get; set; }

        /// <summary>
        /// The service of the credential scope, e.g. s3.
        /// </summary>
        public string Service { get; set; }

        /// <summary>
        /// Hashes the payload and the canonical request.
        /// </summary>
        protected HashAlgorithm CanonicalRequestHashAlgorithm { get; } = SHA256.Create();

        /// <summary>
        /// The lower-cased header names, sorted and joined with ';'.
        /// </summary>
        protected static string CanonicalizeHeaderNames(IDictionary<string, IEnumerable<string>> headers)
        {
            return string.Join(";", headers.Keys.Select(name => name.ToLowerInvariant()).OrderBy(name => name, StringComparer.Ordinal));
        }

        /// <summary>
        /// One "name:value\n" line per header, sorted by lower-cased name; each value is trimmed
        /// with inner runs of spaces collapsed, and several values are joined with ','.
        /// </summary>
        protected static string CanonicalizeHeaders(IDictionary<string, IEnumerable<string>> headers)
        {
            var sb = new StringBuilder();
            foreach (var header in headers.OrderBy(h => h.Key.ToLowerInvariant(), StringComparer.Ordinal))
            {
                var values = header.Value.Select(v => Regex.Replace(v.Trim(), @"\s+", " "));
                sb.Append($"{header.Key.ToLowerInvariant()}:{string.Join(",", values)}\n");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Percent-encodes every byte of the UTF-8 text outside the unreserved set, in upper-case
        /// hex; a path keeps its '/' separators.
        /// </summary>
        protected static string UrlEncode(string data, bool isPath = false)
        {
            var sb = new StringBuilder();
            foreach (var b in Encoding.UTF8.GetBytes(data ?? string.Empty))
            {
                var c = (char)b;
                if (UnreservedCharacters.IndexOf(c) >= 0 || (isPath && c == '/'))
                {
                    sb.Append(c);
                }
                else
                {
                    sb.Append('%').Append(b.ToString("X2"));
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Lower-case hex of the bytes, two digits each.
        /// </summary>
        protected static string ToHexString(byte[] data)
        {
            return Convert.ToHexString(data).ToLowerInvariant();
        }

        /// <summary>
        /// The canonical request: method, encoded path, query, headers, signed header names and
        /// the payload hash, one per line.
        /// </summary>
        protected static string CanonicalizeRequest(Uri endpointUri, string httpMethod, string queryParameters,
            string canonicalizedHeaderNames, string canonicalizedHeaders, string bodyHash)
        {
            var path = Uri.UnescapeDataString(endpointUri.AbsolutePath);
            var sb = new StringBuilder();
            sb.Append($"{httpMethod}\n");
            sb.Append($"{(string.IsNullOrEmpty(path) ? "/" : UrlEncode(path, true))}\n");
            sb.Append($"{queryParameters}\n");
            sb.Append($"{canonicalizedHeaders}\n");
            sb.Append($"{canonicalizedHeaderNames}\n");
            sb.Append(bodyHash);
            return sb.ToString();
        }

        /// <summary>
        /// The signing key: "AWS4" + secret keyed over the date, then the region, the service and
        /// the terminator in turn.
        /// </summary>
        protected static byte[] DeriveSigningKey(string algorithm, string awsSecretAccessKey, string region, string date, string service)
        {
            var key = Encoding.UTF8.GetBytes(SCHEME + awsSecretAccessKey);
            foreach (var part in new[] { date, region, service, TERMINATOR })
            {
                var kha = KeyedHashAlgorithm.Create(algorithm);
                kha.Key = key;
                key = kha.ComputeHash(Encoding.UTF8.GetBytes(part));
            }
            return key;
        }
    }
}

using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace Autodesk.Das.Utility
{
    /// <summary>
    /// Signs with only Host and X-Amz-Date; any other header on the message is sent but not covered
    /// by the signature.
    /// </summary>
    public class AWS4SignerForAuthorizationHeader : AWS4SignerBase
    {
        /// <summary>
        /// Keys under which the signing steps are stored in the request's Properties, so the inputs
        /// to the signature can be inspected after the call.
        /// </summary>
        public const string CanonicalStringKey = "CanonicalString";
        public const string StringToSignKey = "StringToSign";
        public const string ContentKey = "Content";

        /// <summary>
        /// Computes an AWS4 signature for a request, ready for inclusion as an
        /// 'Authorization' header.
        /// </summary>
        /// <param name="awsAccessKey">The sender's AWS Access Key ID.</param>
        /// <param name="awsSecretKey">The sender's AWS Secret Access Key.</param>        
        /// <param name="message">The HttpRequestMessage to be sent.</param>        
        /// <param name="logger">Optional logger.</param>
        /// <returns>The computed authorization header.</returns>        
        public string ComputeSignature(
            string awsAccessKey,
            string awsSecretKey,
            HttpRequestMessage message,
            ILogger logger
            )
        {
            // first get the date and time for the subsequent request, and
            // convert to ISO 8601 format for use in signature generation.
            DateTime requestDateTime = DateTime.UtcNow;
            // The same instant feeds both X-Amz-Date and the date in the credential scope, so the
            // two can never disagree across midnight.
            string dateTimeStamp = requestDateTime.ToString(ISO8601BasicFormat, CultureInfo.InvariantCulture);

            // update XAmzDate based on this request date
            message.Headers.Remove(XAmzDate);
            message.Headers.Add(XAmzDate, dateTimeStamp);
            // the hostname for the signer must include the port for non-default if present 
            var host = message.RequestUri.Host;
            // A request to port 8443 is signed as "host:8443"; default ports are left off,
            // matching what the client sends in Host.
            if (!message.RequestUri.IsDefaultPort)
            {
                host = $"{host}:{message.RequestUri.Port}";
            }
            // remove any existing host headers and update with current request host
            message.Headers.Remove("Host");
            message.Headers.Add("Host", host);
            // create a dictionary from the headers so we can get a list of the header names
            var headerDict = new Dictionary<string, IEnumerable<string>>();
            // Only these two headers are signed, so the signed values are exactly what was just
            // written to the message.
            headerDict.Add("Host", new List<string> { host });
            headerDict.Add(XAmzDate, new List<string> { dateTimeStamp });

            var canonicalizedHeaderNames = CanonicalizeHeaderNames(headerDict);
            var canonicalizedHeaders = CanonicalizeHeaders(headerDict);
            var canonicalQueryParameters = string.Empty;

            // if any query string parameters have been supplied, canonicalize them
            if (!string.IsNullOrEmpty(message.RequestUri.Query))
            {
                // canonicalize the QueryString that is sorted
                var nameValueCollection = HttpUtility.ParseQueryString(message.RequestUri.Query);
                var canonicalQueryStringBuilder = new StringBuilder();
                // ParseQueryString lists a parameter without a value ("?acl") under the null key, so
                // its text is the name, with an empty value. Names and values are both encoded, and
                // each value of a repeated name is its own pair.
                var parameters = nameValueCollection.AllKeys.SelectMany(key => nameValueCollection.GetValues(key)
                    .Select(value => (Name: UrlEncode(key ?? value, false), Value: key == null ? string.Empty : UrlEncode(value, false))));
                // Ordinal sort of the encoded names, then values, orders them by character code, so "B"
                // comes before "a"; culture-aware sorting would change the canonical string.
                foreach (var parameter in parameters.OrderBy(p => p.Name, StringComparer.Ordinal).ThenBy(p => p.Value, StringComparer.Ordinal))
                {
                    if (canonicalQueryStringBuilder.Length > 0)
                    {
                        canonicalQueryStringBuilder.Append("&");
                    }
                    canonicalQueryStringBuilder.AppendFormat("{0}={1}", parameter.Name, parameter.Value);
                }
                canonicalQueryParameters = canonicalQueryStringBuilder.ToString();
            }
            // canonicalize the various components of the request
            var payloadBytes = new byte[] { };
            if (message.Content != null)
            {
                // Blocks on the content read; content that can only be read once is consumed here
                // before the request is sent.
                payloadBytes = message.Content.ReadAsByteArrayAsync().Result;
            }            
            message.Properties.Remove(ContentKey);
            // Stores the whole body as hex, so a 1 MB payload puts a 2 MB string in Properties.
            message.Properties.Add(ContentKey, ToHexString(payloadBytes));
            // get the hash of the data that will be sent in the request
            var payloadHash = CanonicalRequestHashAlgorithm.ComputeHash(payloadBytes);
            var payloadHashString = ToHexString(payloadHash);
            // construct the canonical request string to be signed
            var canonicalRequest = CanonicalizeRequest(message.RequestUri, message.Method.Method,
                canonicalQueryParameters, canonicalizedHeaderNames, canonicalizedHeaders, payloadHashString);
            logger?.LogDebug(canonicalRequest);
            // Newlines are escaped so the stored value stays on one line when logged or displayed.
            message.Properties[CanonicalStringKey] = canonicalRequest.Replace("\n", "\\n");
            // generate the hash of the request String that was just built
            var canonicalHashbytes = CanonicalRequestHashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(canonicalRequest));

            // create the string we're going to sign using the specific schema e.g. AWS4 and pass in the hashed request along with the
            // time stamp in the header of the request as well as the credential scope string
            var dateStamp = requestDateTime.ToString(DateStringFormat, CultureInfo.InvariantCulture);
            // For example "20240115/us-east-1/s3/aws4_request" when Region is us-east-1 and
            // Service is s3.
            var credentialScope = $"{dateStamp}/{Region}/{Service}/{TERMINATOR}";
            var stringToSign = new StringBuilder();
            stringToSign.AppendFormat("{0}-{1}\n{2}\n{3}\n", SCHEME, ALGORITHM, dateTimeStamp, credentialScope);
            stringToSign.Append(ToHexString(canonicalHashbytes));
            message.Properties.Remove(StringToSignKey);
            message.Properties.Add(StringToSignKey, stringToSign.ToString().Replace("\n", "\\n"));
            // get the signing key which incorporates the secret key
            // compute signature using key signing properties and hashed string to be signed
            var signingKey = KeyedHashAlgorithm.Create(HMACSHA256);
            // The key is re-derived on every call from the secret, region, date and service, so a
            // date change is picked up without caching.
            signingKey.Key = DeriveSigningKey(HMACSHA256, awsSecretKey, Region, dateStamp, Service);
            var bytes = signingKey.ComputeHash(Encoding.UTF8.GetBytes(stringToSign.ToString()));
            var signature = ToHexString(bytes);

            // based on the pieces we've computed here so far we need to construct the authorizationHeader string which includes
            // the access key (awsAccessKeyId) along with the scope (date/region/AWS Service/terminator which is always aws4_request for
            // this type of signature), the list of ordered header names, and the signature string which is the secretAccessKey digested
            // by the datestamp, region and service using the HMACSHA256 hashingAlgorithm.
            var authorizationHeader = new StringBuilder();
            authorizationHeader.AppendFormat("{0}-{1} ", SCHEME, ALGORITHM);
            // The access key and the same credential scope used in the string to sign must match,
            // or the server computes a different key.
            authorizationHeader.AppendFormat("Credential={0}/{1}, ", awsAccessKey, credentialScope);
            authorizationHeader.AppendFormat("SignedHeaders={0}, ", canonicalizedHeaderNames);
            authorizationHeader.AppendFormat("Signature={0}", signature);
            var authValue = authorizationHeader.ToString();
            logger?.LogDebug(authValue);
            return authValue;
        }
    }
}

using System.Security.Cryptography;
using System.Text;
using Autodesk.Das.Shared.Models;
using Autodesk.Das.Utility;
using Newtonsoft.Json;

namespace Autodesk.Das.Shared.V1.Tests;

public class SignatureTests
{
    private static readonly RSA Key = RSA.Create(2048);

    private static SignedUrl Sign(string url) => new()
    {
        Url = url,
        Signature = Convert.ToBase64String(Key.SignData(Encoding.Unicode.GetBytes(url), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)),
    };

    [Fact]
    public void SignedUrlsVerifyOnlyWithTheirSignature()
    {
        Assert.Equal(new Uri("https://example.com/a/"), Sign("https://example.com/a/").GetVerifiedUri(Key));
        var forged = Sign("https://example.com/a/");
        forged.Url = "https://evil.example.com/";
        Assert.Throws<ArgumentException>(() => forged.GetVerifiedUri(Key));
        Assert.Throws<FormatException>(() => new SignedUrl { Url = "https://example.com/", Signature = "%%" }.GetVerifiedUri(Key));

        var signatures = JsonConvert.DeserializeObject<WorkItemSignatures>(JsonConvert.SerializeObject(new { baseUrls = new[] { Sign("https://example.com/a/"), Sign("https://example.com/a/") } }));
        Assert.Equal(new[] { new Uri("https://example.com/a/") }, signatures.GetVerifiedUrls(Key));
        Assert.Empty(new WorkItemSignatures().GetVerifiedUrls(Key));
        var bad = JsonConvert.DeserializeObject<WorkItemSignatures>(JsonConvert.SerializeObject(new { baseUrls = new[] { Sign("https://example.com/a/"), forged } }));
        Assert.Throws<ArgumentException>(() => bad.GetVerifiedUrls(Key));
    }

    [Fact]
    public void XrefUrlsMustFallUnderAnAllowedBase()
    {
        var allowed = new HashSet<Uri> { new("https://example.com/a/") };
        var inside = new XrefTreeArgument(new Uri("https://example.com/a/in.txt"), null, Verb.Get, null);
        var outside = new XrefTreeArgument(new Uri("https://other.example.com/x"), null, Verb.Get, null);

        inside.VerifyUrls(allowed);
        outside.VerifyUrls(new HashSet<Uri>());
        Assert.Throws<ArgumentException>(() => outside.VerifyUrls(allowed));
        var parent = new XrefTreeArgument(inside.Url, null, Verb.Get, null, new[] { outside });
        Assert.Contains("other.example.com", Assert.Throws<ArgumentException>(() => parent.VerifyUrls(allowed)).Message);
    }
}

public class AWS4SignerTests
{
    private static byte[] Hmac(byte[] key, string data) => HMACSHA256.HashData(key, Encoding.UTF8.GetBytes(data));

    [Fact]
    public void AuthorizationHeaderCarriesTheSignatureOfTheCanonicalRequest()
    {
        var signer = new AWS4SignerForAuthorizationHeader { Region = "us-east-1", Service = "s3" };
        var message = new HttpRequestMessage(HttpMethod.Put, "https://bucket.example.com:8443/dir/my file.txt?b=2&a=x y")
        {
            Content = new StringContent("payload"),
        };

        var header = signer.ComputeSignature("AKID", "SECRET", message, null);

#pragma warning disable CS0618 // The signer records its steps in Properties.
        var canonical = ((string)message.Properties[AWS4SignerForAuthorizationHeader.CanonicalStringKey]).Replace("\\n", "\n");
        var stringToSign = ((string)message.Properties[AWS4SignerForAuthorizationHeader.StringToSignKey]).Replace("\\n", "\n");
#pragma warning restore CS0618
        var amzDate = message.Headers.GetValues("X-Amz-Date").Single();
        var payloadHash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes("payload"))).ToLowerInvariant();
        Assert.Equal(
            $"PUT\n/dir/my%20file.txt\na=x%20y&b=2\nhost:bucket.example.com:8443\nx-amz-date:{amzDate}\n\nhost;x-amz-date\n{payloadHash}",
            canonical);

        var date = amzDate.Substring(0, 8);
        var scope = $"{date}/us-east-1/s3/aws4_request";
        Assert.Equal($"AWS4-HMAC-SHA256\n{amzDate}\n{scope}\n{Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(canonical))).ToLowerInvariant()}", stringToSign);

        var key = Hmac(Hmac(Hmac(Hmac(Encoding.UTF8.GetBytes("AWS4SECRET"), date), "us-east-1"), "s3"), "aws4_request");
        var signature = Convert.ToHexString(Hmac(key, stringToSign)).ToLowerInvariant();
        Assert.Equal($"AWS4-HMAC-SHA256 Credential=AKID/{scope}, SignedHeaders=host;x-amz-date, Signature={signature}", header);

        // A valueless parameter is signed as "name=", and names are encoded and sorted as encoded.
        var query = new HttpRequestMessage(HttpMethod.Get, "https://bucket.example.com/?uploads&key name=1&a0=3&a:b=2");
        signer.ComputeSignature("AKID", "SECRET", query, null);
#pragma warning disable CS0618
        Assert.Equal("a%3Ab=2&a0=3&key%20name=1&uploads=", ((string)query.Properties[AWS4SignerForAuthorizationHeader.CanonicalStringKey]).Split("\\n")[2]);
#pragma warning restore CS0618
    }
}

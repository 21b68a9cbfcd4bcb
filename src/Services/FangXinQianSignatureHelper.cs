/*
 * Computes the request signatures used by the API client and checks callback signatures. Outgoing
 * requests are signed from the body's non-empty properties, sorted by JSON name, plus the token
 * and nonce. Callbacks are checked with a SHA-256 over the raw body, timestamp, nonce and the
 * configured app secret.
 */
using Garvedex.AiShop.EContract.FangXinQian.Settings;
using Microsoft.Extensions.Options;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Serialization;

namespace Garvedex.AiShop.EContract.FangXinQian.Services;

public class FangXinQianSignatureHelper
{
    private readonly FangXinQianOptions _options;

    public FangXinQianSignatureHelper(IOptions<FangXinQianOptions> options)
    {
        _options = options.Value;
    }

    /// <summary>
    /// Local time to the millisecond, followed by an underscore and a new GUID.
    /// </summary>
    public string GenerateNonce() =>
        $"{DateTime.Now:yyyyMMddHHmmssfff}_{Guid.NewGuid()}";

    public string ComputeSignature(object requestBody, string token, string nonce)
    {
        var paramString = BuildParamString(requestBody);
        // For a body with properties b=2 and a=1, the source becomes "a=1||b=2||token=T||nonce=N".
        var signSource = paramString + "||token=" + token + "||nonce=" + nonce;
        // The chain is Base64 of the UTF-8 source, then SHA-1 of that Base64 text, then MD5 of the
        // SHA-1 bytes, written as 32 lowercase hex characters.
        var base64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(signSource));
        var sha1Bytes = SHA1.HashData(Encoding.UTF8.GetBytes(base64));
        return BitConverter.ToString(MD5.HashData(sha1Bytes))
            .Replace("-", "")
            .ToLowerInvariant();
    }

    public bool VerifyCallbackSign(string rawBody, string timestamp, string nonce, string signature)
    {
        var expected = ComputeSha256(rawBody + timestamp + nonce + _options.AppSecret);
        // Hex letter case is ignored in the comparison.
        return string.Equals(expected, signature, StringComparison.OrdinalIgnoreCase);
    }

    private static string BuildParamString(object body)
    {
        if (body == null) return string.Empty;
        // Ordinal ordering keeps the key order independent of culture.
        var dict = new SortedDictionary<string, string>(StringComparer.Ordinal);
        var props = body.GetType().GetProperties();
        foreach (var prop in props)
        {
            var value = prop.GetValue(body);
            // Null values, and values whose ToString is empty, are left out of the signature.
            if (value == null) continue;
            var str = value.ToString();
            if (string.IsNullOrEmpty(str)) continue;
            var key = prop.Name;
            // A JsonPropertyName attribute replaces the C# property name as the key.
            var attr = prop.GetCustomAttributes(typeof(JsonPropertyNameAttribute), false).FirstOrDefault() as JsonPropertyNameAttribute;
            if (attr != null) key = attr.Name;
            dict[key] = str!;
        }
        return string.Join("||", dict.Select(kvp => kvp.Key + "=" + kvp.Value));
    }

    private static string ComputeSha256(string content) =>
        Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(content)));
}

// Stand-in for the FangXinQian e-signature open API: the endpoints of FangXinQianEndpointConsts that
// this module calls, in the reply envelope that FangXinQianApiResponse reads (code 10000 with data,
// or another code with msg, message and requestId).
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace FangXinQianApiStandIn;

public class StandInApi
{
    /// <summary>Blank image served for every seal: drawing seals is not rebuilt.</summary>
    private static readonly byte[] PlaceholderSealPng = Convert.FromBase64String(
        "iVBORw0KGgoAAAANSUhEUgAAAAIAAAACCAIAAAD91JpzAAAADklEQVR4nGP4DwYMEAoAU7oL9ZisIGcAAAAASUVORK5CYII=");

    private readonly string _appKey;
    private readonly string _appSecret;
    private readonly ConcurrentDictionary<string, bool> _tokens = new();
    private readonly ConcurrentDictionary<string, (byte[] Bytes, string ContentType)> _files = new();
    private readonly ConcurrentDictionary<string, bool> _faceOrders = new();
    private readonly ConcurrentDictionary<string, (DateTime SignTime, string FileUrl)> _flows = new();
    private readonly ConcurrentDictionary<string, (string Hash, string CertUrl)> _certificates = new();

    public StandInApi(string appKey, string appSecret)
    {
        _appKey = appKey;
        _appSecret = appSecret;
    }

    public async Task<IResult> HandleAsync(HttpRequest request, string path)
    {
        using var document = await JsonDocument.ParseAsync(request.Body);
        var root = document.RootElement;
        if (path == "/auth/v1/token")
        {
            if (Str(root, "key") != _appKey || Str(root, "secret") != _appSecret)
                return Fail(40001, "appKey 或 appSecret 错误");
            var newToken = Guid.NewGuid().ToString("N");
            _tokens[newToken] = true;
            return Ok(newToken);
        }

        var token = Str(root, "token");
        if (token == null || !_tokens.ContainsKey(token)) return Fail(40101, "token 无效");
        var body = root.TryGetProperty("body", out var b) ? b : default;
        if (Str(root, "sign") != ComputeSignature(body, token, Str(root, "nonce")))
            return Fail(40102, "签名错误");

        var baseUrl = $"{request.Scheme}://{request.Host}";
        // Identity checks here test only format and check digits, and the docx endpoint ignores
        // the file and returns a blank page. The real API checks the data against records and
        // converts the document.
        return path switch
        {
            "/identity/v1/2" => Check(body, Present(body, "name") && IdNo(Str(body, "idNo"))),
            "/identity/v1/3" => Check(body, Present(body, "name") && IdNo(Str(body, "idNo")) && Mobile(Str(body, "mobile"))),
            "/bank_card/v1/3" => Check(body, Present(body, "name") && IdNo(Str(body, "idNo")) && Luhn(Str(body, "bankCardNo"))),
            "/bank_card/v1/4" => Check(body, Present(body, "name") && IdNo(Str(body, "idNo")) && Luhn(Str(body, "bankCardNo"))
                                            && Mobile(Str(body, "mobile"))),
            "/passport/v1/2" => Check(body, Present(body, "name") && Matches(Str(body, "passportNo"), "^[A-Za-z0-9]{8,11}$")),
            "/company/v1/3" => Check(body, Company(body) && Present(body, "entLegalPerson")),
            "/company/v1/4" => Check(body, Company(body) && Present(body, "entLegalPerson") && IdNo(Str(body, "entLegalCertNo"))),
            "/pub_bank/v1/payment" => Check(body, Company(body) && Present(body, "bankAccountName") && Present(body, "bankName")
                                                  && Matches(Str(body, "bankAccountNo"), @"^\d{6,30}$")),
            "/sms/v1/send" => SendSms(body),
            "/face/v1/h5" => StartFace(body, baseUrl),
            "/face/v1/h5/result" => FaceResult(body),
            "/seal/v1/personal" => CreateSeal(body, "name", baseUrl),
            "/seal/v1/company" => CreateSeal(body, "entName", baseUrl),
            "/template/v1/pdf" => UploadPdf(body, baseUrl),
            "/template/v1/docx" => Present(body, "base64") || Present(body, "fileUrl")
                ? Ok(Store(OnePagePdf(null), "application/pdf", baseUrl))
                : Fail(40201, "base64 与 fileUrl 不能同时为空"),
            "/template/v1/img2Pdf" => Present(body, "base64")
                ? Ok(Store(OnePagePdf(Convert.FromBase64String(Str(body, "base64"))), "application/pdf", baseUrl))
                : Fail(40201, "base64 不能为空"),
            "/contract/v1/port/sign" => Sign(body, baseUrl),
            "/contract/v1/file/remove" => _files.TryRemove(FileId(Str(body, "fileUrl")) ?? "", out _)
                ? Ok(null)
                : Fail(40404, "文件不存在"),
            "/evidence/v1/full" => SaveEvidence(body, baseUrl),
            "/evidence/v1/letter" => EvidenceLetter(body, baseUrl),
            "/evidence/v1/full/fetch" => FetchEvidence(body),
            _ => Fail(40400, "接口不存在: " + path)
        };
    }

    public IResult GetFile(string id) =>
        _files.TryGetValue(id, out var file) ? Results.File(file.Bytes, file.ContentType) : Results.NotFound();

    /// <summary>Opening the page is the person passing the face check.</summary>
    public IResult OpenFacePage(string orderId)
    {
        if (!_faceOrders.ContainsKey(orderId)) return Results.NotFound();
        _faceOrders[orderId] = true;
        return Results.Content("<html><body>人脸核验通过</body></html>", "text/html; charset=utf-8");
    }

    /// <summary>FangXinQianSignatureHelper.ComputeSignature's rule, over the JSON body that was sent.</summary>
    private static string ComputeSignature(JsonElement body, string token, string nonce)
    {
        var pairs = body.ValueKind != JsonValueKind.Object
            ? []
            : body.EnumerateObject()
                .Select(p => (p.Name, Value: Text(p.Value)))
                .Where(p => !string.IsNullOrEmpty(p.Value))
                .OrderBy(p => p.Name, StringComparer.Ordinal)
                .Select(p => p.Name + "=" + p.Value);
        var signSource = string.Join("||", pairs) + "||token=" + token + "||nonce=" + nonce;
        var base64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(signSource));
        return Convert.ToHexStringLower(MD5.HashData(SHA1.HashData(Encoding.UTF8.GetBytes(base64))));
    }

    private static IResult Check(JsonElement body, bool passed) => Ok(new
    {
        outTradeNo = Str(body, "outTradeNo"),
        thirdPartyNo = Guid.NewGuid().ToString("N"),
        status = passed ? 1 : 2,
        completeTime = Now()
    });

    private IResult SendSms(JsonElement body)
    {
        if (!Mobile(Str(body, "mobile"))) return Fail(40201, "手机号格式错误");
        return Ok(new { orderId = Guid.NewGuid().ToString("N"), outTradeNo = Str(body, "outTradeNo") });
    }

    private IResult StartFace(JsonElement body, string baseUrl)
    {
        var outTradeNo = Str(body, "outTradeNo");
        if (string.IsNullOrEmpty(outTradeNo)) return Fail(40201, "outTradeNo 不能为空");
        _faceOrders[outTradeNo] = false;
        return Ok($"{baseUrl}/face/{outTradeNo}");
    }

    private IResult FaceResult(JsonElement body)
    {
        var orderId = Str(body, "orderId");
        if (orderId == null || !_faceOrders.TryGetValue(orderId, out var passed)) return Fail(40404, "订单不存在");
        return Ok(new { outTradeNo = orderId, status = passed ? 1 : 0, completeTime = passed ? Now() : null });
    }

    private IResult CreateSeal(JsonElement body, string nameField, string baseUrl) =>
        Present(body, nameField)
            ? Ok(Store(PlaceholderSealPng, "image/png", baseUrl))
            : Fail(40201, nameField + " 不能为空");

    private IResult UploadPdf(JsonElement body, string baseUrl)
    {
        if (Present(body, "base64")) return Ok(Store(Convert.FromBase64String(Str(body, "base64")), "application/pdf", baseUrl));
        return Present(body, "fileUrl") ? Ok(Str(body, "fileUrl")) : Fail(40201, "base64 与 fileUrl 不能同时为空");
    }

    /// <summary>
    /// Signing stores an unchanged copy of the contract, while the real API adds the signature to
    /// the file.
    /// </summary>
    private IResult Sign(JsonElement body, string baseUrl)
    {
        if (!_files.TryGetValue(FileId(Str(body, "fileUrl")) ?? "", out var file)) return Fail(40404, "合同文件不存在");
        var signedUrl = Store(file.Bytes, file.ContentType, baseUrl);
        _flows[Str(body, "outTradeNo") ?? ""] = (DateTime.Now, signedUrl);
        return Ok(signedUrl);
    }

    private IResult SaveEvidence(JsonElement body, string baseUrl)
    {
        byte[] content;
        if (Str(body, "certContentType") == "2")
        {
            if (!_files.TryGetValue(FileId(Str(body, "fileUrl")) ?? "", out var file)) return Fail(40404, "合同文件不存在");
            content = file.Bytes;
        }
        else if (Present(body, "content"))
        {
            content = Convert.FromBase64String(Str(body, "content"));
        }
        else
        {
            return Fail(40201, "content 不能为空");
        }

        var certId = Guid.NewGuid().ToString("N");
        var certHash = Convert.ToHexStringLower(SHA256.HashData(content));
        var certUrl = Store(Encoding.UTF8.GetBytes($"存证证书\ncertId: {certId}\nsha256: {certHash}\n"), "text/plain; charset=utf-8", baseUrl);
        _certificates[certId] = (certHash, certUrl);
        return Ok(new { certId, certHash, certTransactionId = Guid.NewGuid().ToString("N"), certPhase = "completed", certTime = Now() });
    }

    private IResult EvidenceLetter(JsonElement body, string baseUrl)
    {
        var certId = Str(body, "certId");
        if (certId == null || !_certificates.TryGetValue(certId, out var cert)) return Fail(40404, "证书不存在");
        var letter = $"存证函\n兹证明证书 {certId} 所存合同的 SHA-256 为 {cert.Hash}。\n";
        return Ok(new { certUrl = Store(Encoding.UTF8.GetBytes(letter), "text/plain; charset=utf-8", baseUrl) });
    }

    /// <summary>A certificate id answers its URL; a signed flow's outTradeNo answers the flow status (3: completed).</summary>
    private IResult FetchEvidence(JsonElement body)
    {
        var certId = Str(body, "certId") ?? "";
        if (_certificates.TryGetValue(certId, out var cert)) return Ok(cert.CertUrl);
        if (_flows.TryGetValue(certId, out var flow))
            return Ok(new { flowNo = certId, status = 3, fileUrl = flow.FileUrl, signTime = flow.SignTime.ToString("yyyy-MM-dd HH:mm:ss") });
        return Fail(40404, "证书不存在");
    }

    private string Store(byte[] bytes, string contentType, string baseUrl)
    {
        var id = Guid.NewGuid().ToString("N");
        _files[id] = (bytes, contentType);
        return $"{baseUrl}/files/{id}";
    }

    private static string FileId(string url)
    {
        var index = url?.LastIndexOf("/files/", StringComparison.Ordinal) ?? -1;
        return index < 0 ? null : url![(index + "/files/".Length)..];
    }

    private static byte[] OnePagePdf(byte[] image)
    {
        using var document = new PdfDocument();
        var page = document.AddPage();
        if (image != null)
        {
            using var gfx = XGraphics.FromPdfPage(page);
            using var xImage = XImage.FromStream(new MemoryStream(image));
            gfx.DrawImage(xImage, 0, 0, page.Width.Point, page.Height.Point);
        }
        using var output = new MemoryStream();
        document.Save(output);
        return output.ToArray();
    }

    private static bool Company(JsonElement body) =>
        Present(body, "entName") && Matches(Str(body, "entCreditCode"), "^[0-9A-Z]{18}$");

    /// <summary>18 characters whose last one is the GB 11643 check character of the first 17.</summary>
    private static bool IdNo(string idNo)
    {
        if (!Matches(idNo, @"^\d{17}[\dXx]$")) return false;
        int[] weights = [7, 9, 10, 5, 8, 4, 2, 1, 6, 3, 7, 9, 10, 5, 8, 4, 2];
        var sum = weights.Select((w, i) => w * (idNo[i] - '0')).Sum();
        return "10X98765432"[sum % 11] == char.ToUpperInvariant(idNo[17]);
    }

    private static bool Luhn(string cardNo)
    {
        if (!Matches(cardNo, @"^\d{12,19}$")) return false;
        var sum = cardNo.Reverse().Select((c, i) =>
        {
            var d = (c - '0') * (i % 2 == 1 ? 2 : 1);
            return d > 9 ? d - 9 : d;
        }).Sum();
        return sum % 10 == 0;
    }

    private static bool Mobile(string mobile) => Matches(mobile, @"^\d{11}$");

    private static bool Matches(string value, string pattern) => value != null && Regex.IsMatch(value, pattern);

    private static bool Present(JsonElement body, string name) => !string.IsNullOrWhiteSpace(Str(body, name));

    private static string Str(JsonElement element, string name) =>
        element.ValueKind == JsonValueKind.Object && element.TryGetProperty(name, out var value) ? Text(value) : null;

    /// <summary>A JSON value as the module's signature reads the C# value (bools as True/False).</summary>
    private static string Text(JsonElement value) => value.ValueKind switch
    {
        JsonValueKind.String => value.GetString(),
        JsonValueKind.True => "True",
        JsonValueKind.False => "False",
        JsonValueKind.Null or JsonValueKind.Undefined => null,
        _ => value.GetRawText()
    };

    private static string Now() => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

    private static IResult Ok(object data) => Results.Json(new { code = 10000, message = "success", data });

    private static IResult Fail(int code, string msg) =>
        Results.Json(new { code, msg, message = msg, requestId = Guid.NewGuid().ToString("N") });
}

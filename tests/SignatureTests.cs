/*
 * Checks FangXinQianSignatureHelper against fixed hex digests by giving it a known AppSecret. It
 * also checks that the token manager throws when the host's auth URL refuses its key and secret.
 */
using Garvedex.AiShop.EContract.FangXinQian.Models.Request.Auth;
using Garvedex.AiShop.EContract.FangXinQian.Services;
using Garvedex.AiShop.EContract.FangXinQian.Settings;
using Garvedex.AiShop.Tech.Interfaces.Http;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Xunit;

namespace Garvedex.AiShop.EContract.FangXinQian.Tests;

/// <summary>The request signature, the callback check and the token refusal.</summary>
[Collection(nameof(HostCollection))]
public class SignatureTests
{
    private readonly HostFixture _host;
    /// <summary>
    /// Built by hand instead of from the container, so the secret the expected digests depend on is
    /// fixed.
    /// </summary>
    private readonly FangXinQianSignatureHelper _helper =
        new(Options.Create(new FangXinQianOptions { AppSecret = HostFixture.AppSecret }));

    public SignatureTests(HostFixture host) => _host = host;

    [Fact]
    public void ComputeSignature_SortsJsonNamesAndSkipsEmptyValues()
    {
        var full = new AuthIdentity3Req { OutTradeNo = "T1", Name = "张三", IdNo = HostFixture.IdNo, Mobile = HostFixture.Mobile };
        var sparse = new AuthIdentity2Req { Name = "张三", IdNo = HostFixture.IdNo };

        // md5(sha1(base64("idNo=…||mobile=…||name=…||outTradeNo=T1||token=tok||nonce=n1")))
        Assert.Equal("8e982c75913b877d82e47836e40a57ff", _helper.ComputeSignature(full, "tok", "n1"));
        // sparse has no OutTradeNo and still signs, because empty values are skipped. Changing
        // only the nonce must change the result.
        Assert.Equal("dcf71ad38e0f96c32ff05a0278376346", _helper.ComputeSignature(sparse, "tok", "n1"));
        Assert.NotEqual(_helper.ComputeSignature(sparse, "tok", "n1"), _helper.ComputeSignature(sparse, "tok", "n2"));
    }

    [Fact]
    public void VerifyCallbackSign_ChecksTheSha256OfBodyTimestampNonceAndSecret()
    {
        // The expected hex SHA-256 over body, timestamp, nonce and secret. The check must also
        // accept it in upper case.
        const string sign = "558a5142526ef35d9042d8cfc078228560320eb1becb421b610c1edb76dcfee2";

        Assert.True(_helper.VerifyCallbackSign("{\"a\":1}", "1700000000", "n2", sign.ToUpperInvariant()));
        // Changing one character of the body must fail the check.
        Assert.False(_helper.VerifyCallbackSign("{\"a\":2}", "1700000000", "n2", sign));
    }

    [Fact]
    public async Task TokenManager_RefusedKeyOrSecret_Throws()
    {
        // Built by hand with AppSecret set to a value the auth URL refuses. GetAccessTokenAsync
        // must then throw InvalidOperationException with appKey in its message.
        var manager = new FangXinQianTokenManager(_host.Service<IFlurlHttpService>(),
            Options.Create(new FangXinQianOptions { AuthUrl = _host.StandInUrl + "/auth", AppKey = "test-app-key", AppSecret = "wrong" }),
            NullLogger<FangXinQianTokenManager>.Instance);

        var error = await Assert.ThrowsAsync<InvalidOperationException>(() => manager.GetAccessTokenAsync());
        Assert.Contains("appKey", error.Message);
    }
}

/*
 * Tests callback handling two ways: signed HTTP posts to api/fxq/callback, and direct calls to
 * ICallbackHandler.HandleAsync. Whether a request id was processed is seen through the published
 * events. If the HTTP callback was processed, a later direct call with the same id publishes
 * nothing. If the signature was bad, the direct call still publishes one event. A failing event
 * handler must leave the id unprocessed, so a retry is not answered as done.
 */
using System.Security.Cryptography;
using System.Text;
using Garvedex.AiShop.EContract.Abstractions.Contracts.Models;
using Garvedex.AiShop.EContract.Abstractions.Contracts.Providers;
using Garvedex.AiShop.EContract.Abstractions.Enums;
using Garvedex.AiShop.EContract.Abstractions.Events;
using Xunit;

namespace Garvedex.AiShop.EContract.FangXinQian.Tests;

/// <summary>The vendor callbacks (api/fxq/callback) and ICallbackHandler.</summary>
[Collection(nameof(HostCollection))]
public class CallbackTests
{
    private readonly HostFixture _host;

    public CallbackTests(HostFixture host) => _host = host;

    [Theory]
    [InlineData("willing/sms")]
    [InlineData("willing/faceh5")]
    public async Task Callback_WithGoodSignature_IsProcessedOnce(string path)
    {
        // A fresh id per test, so the processed ids left by other tests in the shared host cannot
        // interfere.
        var requestId = Guid.NewGuid().ToString("N");

        var reply = await CallbackAsync(path, requestId, HostFixture.AppSecret);

        Assert.Equal("success", reply);
        Assert.Empty(await HandleAsync(CallbackType.Auth, requestId));
    }

    [Fact]
    public async Task Callback_WithBadSignature_AnswersSuccessButIsNotProcessed()
    {
        var requestId = Guid.NewGuid().ToString("N");

        // A wrong secret makes the Sign header mismatch, yet the endpoint still answers "success".
        var reply = await CallbackAsync("willing/sms", requestId, "not-the-secret");

        Assert.Equal("success", reply);
        // One event means the HTTP call did not mark this request id as processed.
        Assert.Single(await HandleAsync(CallbackType.Auth, requestId));
    }

    [Fact]
    public async Task HandleAsync_PublishesTheMatchingEventOncePerRequestId()
    {
        var ids = Enumerable.Range(0, 3).Select(_ => Guid.NewGuid().ToString("N")).ToArray();

        var auth = Assert.IsType<AuthRealNameCompletedEvent>(Assert.Single(await HandleAsync(CallbackType.Auth, ids[0])));
        var signed = Assert.IsType<ContractSignedEvent>(Assert.Single(await HandleAsync(CallbackType.SignFlow, ids[1])));
        var exempted = Assert.IsType<SignFlowExemptedEvent>(Assert.Single(await HandleAsync(CallbackType.SignFlowExempted, ids[2])));

        // The auth event carries the request id as OutTradeNo with status Verified, and the sign
        // events carry it as FlowNo.
        Assert.Equal((ids[0], AuthStatus.Verified), (auth.OutTradeNo, auth.Status));
        Assert.Equal((ids[1], ProviderCode.FangXinQian), (signed.FlowNo, signed.Provider));
        Assert.Equal(ids[2], exempted.FlowNo);
        // Replaying an id that was already handled succeeds but publishes nothing.
        Assert.Empty(await HandleAsync(CallbackType.SignFlow, ids[1]));
    }

    [Fact]
    public async Task HandleAsync_WhenAnEventHandlerFails_AnswersAnErrorAndDoesNotMarkTheCallbackProcessed()
    {
        var handler = _host.Service<ICallbackHandler>();
        // FailingRequestId makes RecordingEventHandler throw while this auth event is published.
        var payload = new CallbackPayload
        {
            Provider = ProviderCode.FangXinQian, CallbackType = CallbackType.Auth,
            RequestId = RecordingEventHandler.FailingRequestId, RawBody = "{}"
        };

        var first = await handler.HandleAsync(payload);
        // A processed id is answered with success, as the replays above show. This retry failing
        // therefore proves the first, failed call did not mark the id.
        var retried = await handler.HandleAsync(payload);

        Assert.Equal((false, 500), (first.Success, first.HttpStatusCode));
        Assert.False(retried.Success);
    }

    /// <summary>Runs ICallbackHandler.HandleAsync and returns the events that it published.</summary>
    private async Task<List<object>> HandleAsync(CallbackType type, string requestId)
    {
        var handler = _host.Service<ICallbackHandler>();
        int before;
        // Takes the count under the same lock that RecordingEventHandler holds while adding.
        lock (_host.Events.Received) before = _host.Events.Received.Count;

        var result = await handler.HandleAsync(new CallbackPayload
        {
            Provider = ProviderCode.FangXinQian, CallbackType = type, RequestId = requestId, RawBody = "{}"
        });

        // Every call through this helper, replays included, must report success with the body
        // "success".
        Assert.True(result.Success);
        Assert.Equal("success", result.ResponseContent);
        lock (_host.Events.Received) return _host.Events.Received.Skip(before).ToList();
    }

    private async Task<string> CallbackAsync(string path, string requestId, string secret)
    {
        const string body = """{"orderId":"o1","status":1}""";
        // The sign is the lowercase hex SHA-256 of body + Timestamp + Nonce + secret, with the
        // same values sent in the headers below.
        var sign = Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(body + "1700000000" + "n1" + secret)));
        var request = new HttpRequestMessage(HttpMethod.Post, $"{_host.HostUrl}/api/fxq/callback/{path}")
        {
            Content = new StringContent(body, Encoding.UTF8, "application/json")
        };
        request.Headers.Add("Timestamp", "1700000000");
        request.Headers.Add("Nonce", "n1");
        request.Headers.Add("Sign", sign);
        // The id the handler tracks; the direct HandleAsync calls reuse it to see whether it was
        // processed.
        request.Headers.Add("X-Request-Id", requestId);
        var response = await new HttpClient().SendAsync(request);
        // Even a bad signature must give a 2xx reply.
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadAsStringAsync();
    }
}

/*
 * Implements the HTTP abstraction with Flurl: each method sets a per-request timeout from
 * milliseconds, sends with the caller's token, and reads the reply as JSON into T or as raw bytes.
 */
using Flurl.Http;
using Garvedex.AiShop.Tech.Interfaces.Http;
using Volo.Abp.DependencyInjection;

namespace Garvedex.AiShop.Tech.Http;

/// <summary>
/// IFlurlHttpService 的 Flurl.Http 实现
/// </summary>
public class FlurlHttpService : IFlurlHttpService, ITransientDependency
{
    /// <summary>
    /// By default Flurl throws FlurlHttpException on a non-2xx status, so an error reply reaches
    /// the caller as an exception rather than as T.
    /// </summary>
    public Task<T> PostJsonAsync<T>(string url, object body, int timeoutMs, CancellationToken ct = default) =>
        url.WithTimeout(TimeSpan.FromMilliseconds(timeoutMs))
            .PostJsonAsync(body, cancellationToken: ct)
            .ReceiveJson<T>();

    public Task<byte[]> PostJsonBytesAsync(string url, object body, int timeoutMs, CancellationToken ct = default) =>
        url.WithTimeout(TimeSpan.FromMilliseconds(timeoutMs))
            .PostJsonAsync(body, cancellationToken: ct)
            .ReceiveBytes();

    public Task<byte[]> GetBytesAsync(string url, int timeoutMs, CancellationToken ct = default) =>
        url.WithTimeout(TimeSpan.FromMilliseconds(timeoutMs))
            .GetBytesAsync(cancellationToken: ct);
}

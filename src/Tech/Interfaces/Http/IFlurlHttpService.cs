namespace Garvedex.AiShop.Tech.Interfaces.Http;

/// <summary>
/// 基于 Flurl 的 HTTP 调用抽象，超时单位为毫秒
/// </summary>
public interface IFlurlHttpService
{
    /// <summary>POST JSON，并将 JSON 响应反序列化为 T</summary>
    Task<T> PostJsonAsync<T>(string url, object body, int timeoutMs, CancellationToken ct = default);

    /// <summary>POST JSON，返回响应字节</summary>
    Task<byte[]> PostJsonBytesAsync(string url, object body, int timeoutMs, CancellationToken ct = default);

    /// <summary>GET 下载字节</summary>
    Task<byte[]> GetBytesAsync(string url, int timeoutMs, CancellationToken ct = default);
}

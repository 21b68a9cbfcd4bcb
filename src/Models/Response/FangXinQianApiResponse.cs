using System.Text.Json.Serialization;

namespace Garvedex.AiShop.EContract.FangXinQian.Models.Response;

/// <summary>
/// 方信签API统一响应基类
/// </summary>
/// <typeparam name="TData">响应数据类型</typeparam>
public class FangXinQianApiResponse<TData>
{
    /// <summary>
    /// 调用状态码，10000表示成功
    /// </summary>
    [JsonPropertyName("code")]
    public int Code { get; set; }

    /// <summary>
    /// 状态码描述
    /// </summary>
    [JsonPropertyName("message")]
    public string Message { get; set; } = string.Empty;

    /// <summary>
    /// 错误描述（失败时返回）
    /// </summary>
    [JsonPropertyName("msg")]
    public string? Msg { get; set; }

    /// <summary>
    /// 请求ID（用于问题追踪）
    /// </summary>
    [JsonPropertyName("requestId")]
    public string? RequestId { get; set; }

    /// <summary>
    /// 响应业务数据
    /// </summary>
    [JsonPropertyName("data")]
    public TData? Data { get; set; }

    /// <summary>
    /// 内部错误代码
    /// </summary>
    [JsonPropertyName("dataCode")]
    public string? DataCode { get; set; }
}

/// <summary>
/// 方信签API通用响应
/// </summary>
public class FangXinQianApiResponse : FangXinQianApiResponse<object>
{
}

/// <summary>
/// Token响应
/// </summary>
public class FangXinQianTokenResponse : FangXinQianApiResponse<string>
{
}

/// <summary>
/// 方信签API字符串数据响应
/// </summary>
public class FangXinQianStringDataResponse : FangXinQianApiResponse<string>
{
}

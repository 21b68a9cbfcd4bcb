using System.Text.Json.Serialization;

namespace Garvedex.AiShop.EContract.FangXinQian.Models.Response;

/// <summary>
/// 授权书相关业务通用响应数据
/// </summary>
/// <remarks>
/// 包含：确认授权授权交易号、授权书核验、授权书签署等操作
/// </remarks>
public class FangXinQianAuthResponseData
{
    /// <summary>
    /// 授权交易号
    /// </summary>
    [JsonPropertyName("outTradeNo")]
    public string OutTradeNo { get; set; } = string.Empty;

    /// <summary>
    /// 信签系统流水号
    /// </summary>
    [JsonPropertyName("thirdPartyNo")]
    public string ThirdPartyNo { get; set; } = string.Empty;

    /// <summary>
    /// 授权状态 1-已完成 2-已失败
    /// </summary>
    [JsonPropertyName("status")]
    public int Status { get; set; }

    /// <summary>
    /// 授权完成时间，yyyy-mm-dd HH:mm:ss 格式
    /// </summary>
    [JsonPropertyName("completeTime")]
    public string? CompleteTime { get; set; }
}

using System.Text.Json.Serialization;

namespace Garvedex.AiShop.EContract.FangXinQian.Models.Response;

/// <summary>
/// 发送意愿确认短信结果
/// </summary>
public class AuthWillingSmsSendRes
{
    /// <summary>
    /// 签署流程编号
    /// </summary>
    /// <remarks>
    /// 调用支付业务时必传
    /// </remarks>
    [JsonPropertyName("orderId")]
    public string? OrderId { get; set; }

    /// <summary>
    /// 当前签署流程交易号
    /// </summary>
    [JsonPropertyName("outTradeNo")]
    public string OutTradeNo { get; set; } = string.Empty;
}

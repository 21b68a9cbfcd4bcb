using System.Text.Json.Serialization;

namespace Garvedex.AiShop.EContract.FangXinQian.Models.Callback
{
    /// <summary>
    /// 意愿确认短信按钮回调 请求
    /// </summary>
    public class AuthWillingSmsSendCallbackReq
    {
        /// <summary>
        /// 签署流程编号
        /// </summary>
        [JsonPropertyName("orderId")]
        public string? OrderId { get; set; }

        /// <summary>
        /// 订单流水号
        /// </summary>
        [JsonPropertyName("outTradeNo")]
        public string OutTradeNo { get; set; } = string.Empty;

        /// <summary>
        /// 确认结果 1-确认 2-取消
        /// </summary>
        [JsonPropertyName("status")]
        public int Status { get; set; }

        /// <summary>
        /// 时间戳（参与验签）
        /// </summary>
        [JsonPropertyName("timestamp")]
        public string? Timestamp { get; set; }

        /// <summary>
        /// 随机串（参与验签）
        /// </summary>
        [JsonPropertyName("nonce")]
        public string? Nonce { get; set; }
    }
}

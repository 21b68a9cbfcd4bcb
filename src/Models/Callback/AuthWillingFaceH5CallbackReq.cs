using System.Text.Json.Serialization;

namespace Garvedex.AiShop.EContract.FangXinQian.Models.Callback
{
    /// <summary>
    /// H5 人脸识别回调 请求
    /// </summary>
    public class AuthWillingFaceH5CallbackReq
    {
        /// <summary>
        /// 订单唯一流水号
        /// </summary>
        [JsonPropertyName("orderId")]
        public string OrderId { get; set; } = string.Empty;

        /// <summary>
        /// 认证结果 1-通过 2-未通过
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

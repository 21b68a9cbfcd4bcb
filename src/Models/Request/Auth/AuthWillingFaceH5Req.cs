using System.Text.Json.Serialization;

namespace Garvedex.AiShop.EContract.FangXinQian.Models.Request.Auth
{
    /// <summary>
    /// H5 模式意愿认证（人脸识别）初始化 请求
    /// </summary>
    public class AuthWillingFaceH5Req
    {
        /// <summary>
        /// 订单流水号（结果查询时作为 orderId）
        /// </summary>
        [JsonPropertyName("outTradeNo")]
        public string? OutTradeNo { get; set; }

        /// <summary>
        /// 姓名
        /// </summary>
        [JsonPropertyName("name")]
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// 身份证号码
        /// </summary>
        [JsonPropertyName("idNo")]
        public string IdNo { get; set; } = string.Empty;

        /// <summary>
        /// 认证完成后跳转地址
        /// </summary>
        [JsonPropertyName("returnUrl")]
        public string? ReturnUrl { get; set; }
    }
}

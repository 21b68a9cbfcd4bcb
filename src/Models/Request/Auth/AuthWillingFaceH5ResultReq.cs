using System.Text.Json.Serialization;

namespace Garvedex.AiShop.EContract.FangXinQian.Models.Request.Auth
{
    /// <summary>
    /// H5 模式意愿认证结果审核（获取比对得分）请求
    /// </summary>
    public class AuthWillingFaceH5ResultReq
    {
        /// <summary>
        /// 订单唯一流水号（由上一步初始化接口返回）
        /// </summary>
        [JsonPropertyName("orderId")]
        public string OrderId { get; set; } = string.Empty;
    }
}

using System.Text.Json.Serialization;

namespace Garvedex.AiShop.EContract.FangXinQian.Models.Request.Auth
{
    /// <summary>
    /// 企业三要素鉴权 请求
    /// </summary>
    public class AuthCompany3Req
    {
        /// <summary>
        /// 订单流水号。当需要关联方信鉴类别[1079]的数据时必填
        /// </summary>
        [JsonPropertyName("outTradeNo")]
        public string? OutTradeNo { get; set; }

        /// <summary>
        /// 企业名称
        /// </summary>
        [JsonPropertyName("entName")]
        public string EntName { get; set; } = string.Empty;

        /// <summary>
        /// 企业证件号码（统一社会信用代码）
        /// </summary>
        [JsonPropertyName("entCreditCode")]
        public string EntCreditCode { get; set; } = string.Empty;

        /// <summary>
        /// 企业法人姓名
        /// </summary>
        [JsonPropertyName("entLegalPerson")]
        public string EntLegalPerson { get; set; } = string.Empty;
    }
}

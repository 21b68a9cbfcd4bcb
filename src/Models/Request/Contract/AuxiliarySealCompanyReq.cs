using System.Text.Json.Serialization;

namespace Garvedex.AiShop.EContract.FangXinQian.Models.Request.Contract
{
    /// <summary>
    /// 企业签章生成 请求
    /// </summary>
    public class AuxiliarySealCompanyReq
    {
        /// <summary>
        /// 订单流水号
        /// </summary>
        [JsonPropertyName("outTradeNo")]
        public string? OutTradeNo { get; set; }

        /// <summary>
        /// 企业名称（环绕文）
        /// </summary>
        [JsonPropertyName("entName")]
        public string? EntName { get; set; }

        /// <summary>
        /// 横向文
        /// </summary>
        [JsonPropertyName("companyTitle")]
        public string? CompanyTitle { get; set; }

        /// <summary>
        /// 下弦文
        /// </summary>
        [JsonPropertyName("companySeqNo")]
        public string? CompanySeqNo { get; set; }

        /// <summary>
        /// 是否圆章：1-圆章
        /// </summary>
        [JsonPropertyName("companyIsRound")]
        public int CompanyIsRound { get; set; }

        /// <summary>
        /// 印章样式
        /// </summary>
        [JsonPropertyName("type")]
        public int Type { get; set; }

        /// <summary>
        /// 印章颜色
        /// </summary>
        [JsonPropertyName("color")]
        public string? Color { get; set; }
    }
}

using System.Text.Json.Serialization;

namespace Garvedex.AiShop.EContract.FangXinQian.Models.Request.Auth
{
    /// <summary>
    /// 企业纪法信息核查 请求
    /// </summary>
    public class AuthCompanyGovernmentCheckReq
    {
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
    }
}

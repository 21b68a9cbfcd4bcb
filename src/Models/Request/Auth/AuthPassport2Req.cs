using System.Text.Json.Serialization;

namespace Garvedex.AiShop.EContract.FangXinQian.Models.Request.Auth
{
    /// <summary>
    /// 港澳通行证两要素鉴权 请求
    /// </summary>
    public class AuthPassport2Req
    {
        /// <summary>
        /// 证件类型：0-港澳通行证，1-台湾通行证
        /// </summary>
        [JsonPropertyName("certType")]
        public string? CertType { get; set; }

        /// <summary>
        /// 订单流水号
        /// </summary>
        [JsonPropertyName("outTradeNo")]
        public string? OutTradeNo { get; set; }

        /// <summary>
        /// 姓名
        /// </summary>
        [JsonPropertyName("name")]
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// 港澳通行证或台湾通行证证件号码
        /// </summary>
        [JsonPropertyName("passportNo")]
        public string PassportNo { get; set; } = string.Empty;

        /// <summary>
        /// 国籍或所在地（注意是汉字名称非数字编码），非必填字段
        /// </summary>
        [JsonPropertyName("nation")]
        public string Nation { get; set; } = string.Empty;
    }
}

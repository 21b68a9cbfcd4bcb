using System.Text.Json.Serialization;

namespace Garvedex.AiShop.EContract.FangXinQian.Models.Request.Auth
{
    /// <summary>
    /// 银行卡三要素鉴权 请求
    /// </summary>
    public class AuthBankCard3Req
    {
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
        /// 身份证号码
        /// </summary>
        [JsonPropertyName("idNo")]
        public string IdNo { get; set; } = string.Empty;

        /// <summary>
        /// 银行卡号
        /// </summary>
        [JsonPropertyName("bankCardNo")]
        public string BankCardNo { get; set; } = string.Empty;
    }
}

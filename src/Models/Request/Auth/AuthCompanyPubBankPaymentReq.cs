using System.Text.Json.Serialization;

namespace Garvedex.AiShop.EContract.FangXinQian.Models.Request.Auth
{
    /// <summary>
    /// 企业对公打款三要素鉴权 请求
    /// </summary>
    public class AuthCompanyPubBankPaymentReq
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

        /// <summary>
        /// 订单流水号（当此订单记录关联意愿认证有对应关系时，传此流水编号，生成的意愿认证记录的订单流水号将与这里保持一致）
        /// </summary>
        [JsonPropertyName("outTradeNo")]
        public string? OutTradeNo { get; set; }

        /// <summary>
        /// 银行账户名称
        /// </summary>
        [JsonPropertyName("bankAccountName")]
        public string BankAccountName { get; set; } = string.Empty;

        /// <summary>
        /// 银行名称（对公账户开户行全称）
        /// </summary>
        [JsonPropertyName("bankName")]
        public string BankName { get; set; } = string.Empty;

        /// <summary>
        /// 对公账户账号
        /// </summary>
        [JsonPropertyName("bankAccountNo")]
        public string BankAccountNo { get; set; } = string.Empty;

        /// <summary>
        /// 银行转账备注（string，数字、字母、中文）
        /// </summary>
        [JsonPropertyName("bankRemark")]
        public string? BankRemark { get; set; }
    }
}

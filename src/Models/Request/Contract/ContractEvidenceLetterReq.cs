using System.Text.Json.Serialization;

namespace Garvedex.AiShop.EContract.FangXinQian.Models.Request.Contract
{
    /// <summary>
    /// 合同存证函生成完成（异步接口）请求
    /// </summary>
    public class ContractEvidenceLetterReq
    {
        /// <summary>
        /// 订单流水号
        /// 说明：商户生成的唯一性流水号，8~32 位
        /// </summary>
        [JsonPropertyName("outTradeNo")]
        public string? OutTradeNo { get; set; }

        /// <summary>
        /// 证书 ID，预调用合同存证函预创建接口后返回，注意不是合同编码
        /// </summary>
        [JsonPropertyName("certId")]
        public string CertId { get; set; } = string.Empty;
    }
}

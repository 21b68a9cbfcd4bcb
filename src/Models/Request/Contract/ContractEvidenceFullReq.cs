using System.Text.Json.Serialization;

namespace Garvedex.AiShop.EContract.FangXinQian.Models.Request.Contract
{
    /// <summary>
    /// 合同存证证书生成完成请求
    /// </summary>
    public class ContractEvidenceFullReq
    {
        /// <summary>
        /// 订单流水号
        /// </summary>
        [JsonPropertyName("outTradeNo")]
        public string OutTradeNo { get; set; } = string.Empty;

        /// <summary>
        /// 证书内容类型。1：保全日志 2：合同文件（pdf文件）
        /// </summary>
        [JsonPropertyName("certType")]
        public int CertType { get; set; }

        /// <summary>
        /// 取值为 1：合同内容取值于 base64 2：合同内容取值于 url
        /// </summary>
        [JsonPropertyName("certContentType")]
        public int CertContentType { get; set; } = 1;

        /// <summary>
        /// 合同的 base64 文件
        /// </summary>
        [JsonPropertyName("content")]
        public string? Content { get; set; }

        /// <summary>
        /// 合同的 url 地址
        /// </summary>
        [JsonPropertyName("fileUrl")]
        public string? FileUrl { get; set; }
    }
}

using System.Text.Json.Serialization;

namespace Garvedex.AiShop.EContract.FangXinQian.Models.Request.Contract
{
    /// <summary>
    /// 合同存证证书获取请求
    /// </summary>
    public class ContractEvidenceFullFetchReq
    {
        /// <summary>
        /// 证书唯一 ID
        /// </summary>
        [JsonPropertyName("certId")]
        public string CertId { get; set; } = string.Empty;
    }
}

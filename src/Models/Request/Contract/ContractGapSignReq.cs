using System.Text.Json.Serialization;

namespace Garvedex.AiShop.EContract.FangXinQian.Models.Request.Contract
{
    /// <summary>
    /// 合同骑缝单自动盖章请求
    /// </summary>
    public class ContractGapSignReq
    {
        /// <summary>
        /// 骑缝盖章的合同文件 url，最大支持 30 页，最大支持 300 条骑缝条
        /// </summary>
        [JsonPropertyName("fileUrl")]
        public string FileUrl { get; set; } = string.Empty;

        /// <summary>
        /// 订单流水号
        /// </summary>
        [JsonPropertyName("outTradeNo")]
        public string OutTradeNo { get; set; } = string.Empty;

        /// <summary>
        /// 签署人姓名
        /// </summary>
        [JsonPropertyName("signerName")]
        public string SignerName { get; set; } = string.Empty;

        /// <summary>
        /// 印章 ID
        /// </summary>
        [JsonPropertyName("sealId")]
        public string SealId { get; set; } = string.Empty;


        /// <summary>
        /// 骑缝单位置页码
        /// </summary>
        [JsonPropertyName("gapPage")]
        public int GapPage { get; set; } = 1;

        /// <summary>
        /// 支持手机号、姓名同时校验，至少提供1个，优先使用手机号+姓名
        /// </summary>
        [JsonPropertyName("signerMobile")]
        public string? SignerMobile { get; set; }
    }
}

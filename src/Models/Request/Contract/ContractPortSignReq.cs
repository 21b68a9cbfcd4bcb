using System.Text.Json.Serialization;

namespace Garvedex.AiShop.EContract.FangXinQian.Models.Request.Contract
{
    /// <summary>
    /// 合同坐标签章 请求
    /// </summary>
    public class ContractPortSignReq
    {
        /// <summary>
        /// 订单流水号
        /// </summary>
        [JsonPropertyName("outTradeNo")]
        public string OutTradeNo { get; set; } = string.Empty;

        /// <summary>
        /// 待签署的合同文件 url
        /// </summary>
        [JsonPropertyName("fileUrl")]
        public string FileUrl { get; set; } = string.Empty;

        /// <summary>
        /// 签署人姓名
        /// </summary>
        [JsonPropertyName("signerName")]
        public string SignerName { get; set; } = string.Empty;

        /// <summary>
        /// 签署人手机号
        /// </summary>
        [JsonPropertyName("signerMobile")]
        public string? SignerMobile { get; set; }

        /// <summary>
        /// 印章 ID
        /// </summary>
        [JsonPropertyName("sealId")]
        public string SealId { get; set; } = string.Empty;

        /// <summary>
        /// 签章页码
        /// </summary>
        [JsonPropertyName("page")]
        public int Page { get; set; }

        /// <summary>
        /// 签章位置横坐标
        /// </summary>
        [JsonPropertyName("x")]
        public double X { get; set; }

        /// <summary>
        /// 签章位置纵坐标
        /// </summary>
        [JsonPropertyName("y")]
        public double Y { get; set; }

        /// <summary>
        /// 签章宽度
        /// </summary>
        [JsonPropertyName("width")]
        public double Width { get; set; }

        /// <summary>
        /// 签章高度
        /// </summary>
        [JsonPropertyName("height")]
        public double Height { get; set; }
    }
}

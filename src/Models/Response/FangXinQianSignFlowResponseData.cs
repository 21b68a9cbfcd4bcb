/*
 * Holds a sign flow reply mapped from JSON by the attribute names: a flow number plus three
 * optional links to the signing page.
 */
using System.Text.Json.Serialization;

namespace Garvedex.AiShop.EContract.FangXinQian.Models.Response
{
    public class FangXinQianSignFlowResponseData
    {
        /// <summary>
        /// An empty string, not null, when the reply omits flowNo.
        /// </summary>
        [JsonPropertyName("flowNo")]
        public string FlowNo { get; set; } = string.Empty;

        /// <summary>
        /// 签署页面地址
        /// </summary>
        [JsonPropertyName("signUrl")]
        public string? SignUrl { get; set; }

        /// <summary>
        /// 短链地址
        /// </summary>
        [JsonPropertyName("shortSignUrl")]
        public string? ShortSignUrl { get; set; }

        /// <summary>
        /// 二维码地址
        /// </summary>
        [JsonPropertyName("qrCodeUrl")]
        public string? QrCodeUrl { get; set; }
    }
}

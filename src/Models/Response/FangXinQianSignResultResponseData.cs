/*
 * Holds a sign result reply mapped from JSON: the flow number, a short-lived file download link
 * and the first signing time, both optional.
 */
using System.Text.Json.Serialization;

namespace Garvedex.AiShop.EContract.FangXinQian.Models.Response
{
    public class FangXinQianSignResultResponseData
    {
        /// <summary>
        /// Empty, not null, when flowNo is absent.
        /// </summary>
        [JsonPropertyName("flowNo")]
        public string FlowNo { get; set; } = string.Empty;

        /// <summary>
        /// 下载链接（5分钟后失效，需重新下载）
        /// </summary>
        [JsonPropertyName("fileUrl")]
        public string? FileUrl { get; set; }

        /// <summary>
        /// 文件首次签署的时间，未签署时为空
        /// </summary>
        [JsonPropertyName("signTime")]
        public string? SignTime { get; set; }
    }
}

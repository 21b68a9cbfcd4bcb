/*
 * Holds a sign status reply mapped from JSON: flow number, numeric status, optional file link and
 * completion time; a reply without status leaves it 0, which reads as pending.
 */
using System.Text.Json.Serialization;

namespace Garvedex.AiShop.EContract.FangXinQian.Models.Response
{
    public class FangXinQianSignStatusResponseData
    {
        /// <summary>
        /// Empty, not null, when the reply omits flowNo.
        /// </summary>
        [JsonPropertyName("flowNo")]
        public string FlowNo { get; set; } = string.Empty;

        /// <summary>
        /// 签署状态：0-待签署，1-签署中，2-已完成，3-已过期，4-已拒绝
        /// </summary>
        [JsonPropertyName("status")]
        public int Status { get; set; }

        /// <summary>
        /// 文件下载链接
        /// </summary>
        [JsonPropertyName("fileUrl")]
        public string? FileUrl { get; set; }

        /// <summary>
        /// 签署完成时间
        /// </summary>
        [JsonPropertyName("signTime")]
        public string? SignTime { get; set; }
    }
}

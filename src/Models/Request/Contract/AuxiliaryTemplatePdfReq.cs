using System.Text.Json.Serialization;

namespace Garvedex.AiShop.EContract.FangXinQian.Models.Request.Contract
{
    /// <summary>
    /// 模版上传-PDF 请求
    /// </summary>
    public class AuxiliaryTemplatePdfReq
    {
        /// <summary>
        /// PDF 文件地址，与 base64 二选一
        /// </summary>
        [JsonPropertyName("fileUrl")]
        public string? FileUrl { get; set; }

        /// <summary>
        /// PDF 用 BASE64 编码的字符串
        /// </summary>
        [JsonPropertyName("base64")]
        public string? Base64 { get; set; }
    }
}

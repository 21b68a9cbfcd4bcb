using System.Text.Json.Serialization;

namespace Garvedex.AiShop.EContract.FangXinQian.Models.Request.Contract
{
    /// <summary>
    /// 模版替换-图片转 PDF 请求
    /// </summary>
    public class AuxiliaryTemplateImg2PdfReq
    {
        /// <summary>
        /// 图片用 BASE64 编码的字符串。base64，与 templateFileUrl 不可以同时为空，base64 和 templateFileUrl 二选一。
        /// </summary>
        [JsonPropertyName("base64")]
        public string Base64 { get; set; } = string.Empty;
    }
}

using System.Text.Json.Serialization;

namespace Garvedex.AiShop.EContract.FangXinQian.Models.Request.Contract
{
    /// <summary>
    /// 文档转换 - Word 转 PDF 请求
    /// </summary>
    public class AuxiliaryWordToPdfReq
    {
        /// <summary>
        /// 文档用 BASE64 编码的字符串。待转换的文档不能超过 2M 。不能与 wordFileUrl 同时为空
        /// </summary>
        [JsonPropertyName("base64")]
        public string Base64 { get; set; } = string.Empty;
    }
}

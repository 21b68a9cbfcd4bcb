using System.Text.Json.Serialization;

namespace Garvedex.AiShop.EContract.FangXinQian.Models.Request.Contract
{
    /// <summary>
    /// 合同文件删除 请求
    /// </summary>
    public class AuxiliaryContractFileRemoveReq
    {
        /// <summary>
        /// 待删除的合同文件 url
        /// </summary>
        [JsonPropertyName("fileUrl")]
        public string FileUrl { get; set; } = string.Empty;
    }
}

using System.Text.Json.Serialization;

namespace Garvedex.AiShop.EContract.FangXinQian.Models.Response
{
    /// <summary>
    /// H5 模式意愿认证结果
    /// </summary>
    public class AuthWillingFaceH5ResultRes
    {
        /// <summary>
        /// 认证状态 0-未完成 1-通过 2-未通过
        /// </summary>
        [JsonPropertyName("status")]
        public int Status { get; set; }
    }
}

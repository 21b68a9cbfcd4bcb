using System.Text.Json.Serialization;

namespace Garvedex.AiShop.EContract.FangXinQian.Models.Request.Contract
{
    /// <summary>
    /// 个人签章生成 请求
    /// </summary>
    public class AuxiliarySealPersonalReq
    {
        /// <summary>
        /// 订单流水号
        /// </summary>
        [JsonPropertyName("outTradeNo")]
        public string? OutTradeNo { get; set; }

        /// <summary>
        /// 姓名
        /// </summary>
        [JsonPropertyName("name")]
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// 身份证号码
        /// </summary>
        [JsonPropertyName("idNo")]
        public string IdNo { get; set; } = string.Empty;

        /// <summary>
        /// 印章样式
        /// </summary>
        [JsonPropertyName("type")]
        public int Type { get; set; }

        /// <summary>
        /// 印章颜色
        /// </summary>
        [JsonPropertyName("color")]
        public string? Color { get; set; }

        /// <summary>
        /// 字体
        /// </summary>
        [JsonPropertyName("font")]
        public string? Font { get; set; }
    }
}

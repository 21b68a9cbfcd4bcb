using System.Text.Json.Serialization;

namespace Garvedex.AiShop.EContract.FangXinQian.Models.Response;

/// <summary>
/// PDF转图片-响应
/// </summary>
public class AuxiliaryTemplatePdf2ImgRes
{
    /// <summary>
    /// 任务ID
    /// </summary>
    [JsonPropertyName("taskId")]
    public string TaskId { get; set; } = string.Empty;

    /// <summary>
    /// 图片地址数组
    /// </summary>
    [JsonPropertyName("imageUrls")]
    public List<string>? ImageUrls { get; set; }
}

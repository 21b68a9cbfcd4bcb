using System.Text.Json.Serialization;

namespace Garvedex.AiShop.EContract.FangXinQian.Models.Response;

/// <summary>
/// 企业授权书在线核验结果
/// </summary>
public class AuthCompanyGovernmentCheckRes
{
    /// <summary>
    /// 企业地址
    /// </summary>
    [JsonPropertyName("entAddress")]
    public string? EntAddress { get; set; }

    /// <summary>
    /// 企业名称
    /// </summary>
    [JsonPropertyName("entName")]
    public string EntName { get; set; } = string.Empty;

    /// <summary>
    /// 统一社会信用代码
    /// </summary>
    [JsonPropertyName("entCreditCode")]
    public string EntCreditCode { get; set; } = string.Empty;

    /// <summary>
    /// 法人姓名
    /// </summary>
    [JsonPropertyName("entLegalPerson")]
    public string EntLegalPerson { get; set; } = string.Empty;
}

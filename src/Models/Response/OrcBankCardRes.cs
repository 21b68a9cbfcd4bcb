using System.Text.Json.Serialization;

namespace Garvedex.AiShop.EContract.FangXinQian.Models.Response;

/// <summary>
/// 银行卡识别-响应
/// </summary>
public class OrcBankCardRes
{
    /// <summary>
    /// 银行卡号
    /// </summary>
    [JsonPropertyName("bankCardNo")]
    public string BankCardNo { get; set; } = string.Empty;

    /// <summary>
    /// 发卡行名称
    /// </summary>
    [JsonPropertyName("bankName")]
    public string? BankName { get; set; }
}

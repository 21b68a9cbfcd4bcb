using System.Text.Json.Serialization;

namespace Garvedex.AiShop.EContract.FangXinQian.Models.Response;

/// <summary>
/// 银行卡校验-响应
/// </summary>
public class AuxiliaryBankCardInfoRes
{
    /// <summary>
    /// 发卡行名称
    /// </summary>
    [JsonPropertyName("bankName")]
    public string BankName { get; set; } = string.Empty;

    /// <summary>
    /// 卡种 1借记卡 2贷记卡 3准贷记卡
    /// </summary>
    [JsonPropertyName("bankCardType")]
    public string? BankCardType { get; set; }
}

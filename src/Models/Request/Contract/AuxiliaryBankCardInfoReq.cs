using System.Text.Json.Serialization;

namespace Garvedex.AiShop.EContract.FangXinQian.Models.Request.Contract
{
    /// <summary>
    /// 查询卡信息 请求
    /// </summary>
    public class AuxiliaryBankCardInfoReq
    {
        /// <summary>
        /// 银行卡号（支持借记卡 / 贷记卡 / 准贷记卡，返回银行名称及卡类型）
        /// </summary>
        [JsonPropertyName("bankCardNo")]
        public string BankCardNo { get; set; } = string.Empty;
    }
}

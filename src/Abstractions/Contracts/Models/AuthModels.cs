/*
 * Input and output shapes for real-name verification. A caller fills PersonalAuthInput or
 * EnterpriseAuthInput and picks a method through AuthType. A provider answers with an AuthResult
 * that carries the same OutTradeNo plus its own ThirdPartyNo.
 */
using Garvedex.AiShop.EContract.Abstractions.Enums;

namespace Garvedex.AiShop.EContract.Abstractions.Contracts.Models;

/// <summary>个人实名认证入参</summary>
public class PersonalAuthInput
{
    public Guid UserId { get; set; }
    public Guid? TenantId { get; set; }
    /// <summary>
    /// The method decides which fields are used. Identity2 pairs Name with IdCardNo, Identity3 adds
    /// Mobile, AuthBankCard3 adds BankCardNo, and AuthBankCard4 adds both Mobile and BankCardNo.
    /// </summary>
    public PersonalAuthType AuthType { get; set; }
    /// <summary>订单流水号</summary>
    public string OutTradeNo { get; set; }
    public string Name { get; set; }
    /// <summary>证件号码（通行证认证时为通行证号码）</summary>
    public string IdCardNo { get; set; }
    public string Mobile { get; set; }
    public string BankCardNo { get; set; }
}

/// <summary>企业实名认证入参</summary>
public class EnterpriseAuthInput
{
    public Guid UserId { get; set; }
    public Guid? TenantId { get; set; }
    /// <summary>
    /// Company3 and Company4 rely on the enterprise and legal-person fields. The Bank* fields are
    /// only relevant to the CompanyPubBankPayment and BankAccount methods.
    /// </summary>
    public EnterpriseAuthType AuthType { get; set; }
    public string OutTradeNo { get; set; }
    public string EnterpriseName { get; set; }
    /// <summary>统一社会信用代码</summary>
    public string CreditCode { get; set; }
    public string LegalPersonName { get; set; }
    public string LegalPersonIdCard { get; set; }
    public string ContactMobile { get; set; }
    public string BankAccountName { get; set; }
    public string BankName { get; set; }
    public string BankAccountNo { get; set; }
}

/// <summary>认证结果</summary>
public class AuthResult
{
    public bool Success { get; set; }
    /// <summary>
    /// AuthStatus defaults to 0 (Pending), so a result whose Status is never set reads as Pending.
    /// </summary>
    public AuthStatus Status { get; set; }
    public string OutTradeNo { get; set; }
    /// <summary>服务商流水号</summary>
    public string ThirdPartyNo { get; set; }
    public DateTime? CompleteTime { get; set; }
    public string Message { get; set; }
}

/*
 * Shared enums for the provider code, sign modes, verification methods, statuses and callback
 * kinds. Every value is set explicitly, and the AuthStatus and SignStatus numbers line up with
 * stored status codes. Renumbering a member therefore changes what stored numbers mean, and a new
 * member needs an unused value.
 */
namespace Garvedex.AiShop.EContract.Abstractions.Enums;

/// <summary>电子合同服务商编码</summary>
public enum ProviderCode
{
    /// <summary>放心签</summary>
    FangXinQian = 1
}

/// <summary>签署方式</summary>
public enum SignMode
{
    /// <summary>画笔手写签</summary>
    HuaShengSign = 1,

    /// <summary>印章签</summary>
    LiheSign = 2
}

/// <summary>个人认证方式</summary>
public enum PersonalAuthType
{
    /// <summary>身份证二要素</summary>
    Identity2 = 1,

    /// <summary>手机号三要素</summary>
    Identity3 = 2,

    /// <summary>银行卡三要素</summary>
    AuthBankCard3 = 3,

    /// <summary>银行卡四要素</summary>
    AuthBankCard4 = 4,

    /// <summary>港澳台通行证二要素</summary>
    PassportNew = 5
}

/// <summary>企业认证方式</summary>
public enum EnterpriseAuthType
{
    /// <summary>企业三要素</summary>
    Company3 = 1,

    /// <summary>企业四要素</summary>
    Company4 = 2,

    /// <summary>对公打款</summary>
    CompanyPubBankPayment = 3,

    /// <summary>对公账户</summary>
    BankAccount = 4
}

/// <summary>
/// 认证状态（与记录表注释一致：0-待认证/1-成功/2-失败，其余依次在后）
/// </summary>
public enum AuthStatus
{
    /// <summary>
    /// Pending is 0, so a default AuthStatus, as in a freshly created AuthResult, reads as Pending.
    /// </summary>
    Pending = 0,
    Success = 1,
    Failed = 2,
    /// <summary>
    /// A stored 3 reads back as Processing and a stored 6 as Exempted.
    /// </summary>
    Processing = 3,
    UserCanceled = 4,
    Verified = 5,
    Exempted = 6
}

/// <summary>合同签署流程状态</summary>
public enum ContractSignStatus
{
    /// <summary>
    /// Created is 0, so a ContractSignStatus left at its default reads as Created.
    /// </summary>
    Created = 0,
    InitiatorSigned = 1,
    Signing = 2,
    Completed = 3,
    Rejected = 4
}

/// <summary>
/// 签署环节状态（接在主记录注释所列 0/1/3/4 之后）
/// </summary>
public enum SignStatus
{
    /// <summary>已豁免</summary>
    Exempted = 5
}

/// <summary>回调类型</summary>
public enum CallbackType
{
    /// <summary>实名认证结果</summary>
    Auth = 1,

    /// <summary>签署完成</summary>
    SignFlow = 2,

    /// <summary>签署撤销/豁免</summary>
    SignFlowExempted = 3,

    /// <summary>意愿确认结果</summary>
    IntentResult = 4
}

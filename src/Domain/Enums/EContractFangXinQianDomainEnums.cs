namespace Garvedex.AiShop.EContract.FangXinQian.Domain.Enums;

/// <summary>意愿认证方式（FxqUserWillRecord.AuthType）</summary>
public enum AuthType
{
    /// <summary>短信验证（DXYZ）</summary>
    Sms = 1,

    /// <summary>人脸验证（WYYZ）</summary>
    Face = 2
}

/// <summary>合同签署渠道（FxqUserSignRecord.ContractSignChannel）</summary>
public enum SignChannel
{
    /// <summary>内容签署（接口签署合同内容）</summary>
    Content = 1
}

/// <summary>存证证书内容类型（ContractEvidenceFullReq.CertType）</summary>
public enum CertificateCategory
{
    /// <summary>合同文件（pdf文件）</summary>
    ContractSign = 2
}

/// <summary>存证合同内容来源（ContractEvidenceFullReq.CertContentType）</summary>
public enum CertificateContent
{
    /// <summary>合同内容取值于 url</summary>
    ContractDocument = 2
}

/*
 * Input and output for contract evidence storage through IEvidenceProvider. The contract content
 * comes either inline or by URL, and the result returns the certificate id, hash, transaction id
 * and URL.
 */
namespace Garvedex.AiShop.EContract.Abstractions.Contracts.Models;

/// <summary>存证入参</summary>
public class EvidenceSaveInput
{
    public string OutTradeNo { get; set; }
    public Guid? TenantId { get; set; }
    public Guid UserId { get; set; }
    /// <summary>签署主记录编号</summary>
    public Guid RecordId { get; set; }
    /// <summary>签署记录编号</summary>
    public Guid ContractSignId { get; set; }
    /// <summary>证书内容类型</summary>
    public int CertType { get; set; }
    /// <summary>合同内容来源：1-base64；2-url</summary>
    public int CertContentType { get; set; }
    /// <summary>合同 base64 内容</summary>
    public string Content { get; set; }
    /// <summary>
    /// Read when CertContentType is 2, which CertificateContent names ContractDocument. Content
    /// holds the data only in the base64 case.
    /// </summary>
    public string FileUrl { get; set; }
}

/// <summary>存证结果</summary>
public class EvidenceResult
{
    public bool Success { get; set; }
    public string CertId { get; set; }
    public string CertHash { get; set; }
    public string CertTransactionId { get; set; }
    public string CertUrl { get; set; }
    public string Message { get; set; }
}

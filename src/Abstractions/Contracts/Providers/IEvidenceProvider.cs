/*
 * Contract for storing contract evidence. SaveEvidenceAsync returns an EvidenceResult whose CertId
 * is the key GetEvidenceLetterAsync and QueryEvidenceAsync take to fetch the certificate letter or
 * the stored record.
 */
using Garvedex.AiShop.EContract.Abstractions.Contracts.Models;

namespace Garvedex.AiShop.EContract.Abstractions.Contracts.Providers;

/// <summary>合同存证服务商</summary>
public interface IEvidenceProvider
{
    Task<EvidenceResult> SaveEvidenceAsync(EvidenceSaveInput input, CancellationToken cancellationToken = default);

    Task<EvidenceResult> GetEvidenceLetterAsync(string certId, CancellationToken cancellationToken = default);

    Task<EvidenceResult> QueryEvidenceAsync(string certId, CancellationToken cancellationToken = default);
}

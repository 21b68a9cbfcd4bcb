/*
 * Contract for the sign-flow lifecycle. InitiateSignFlowAsync returns a FlowNo, and every other
 * method takes that number to sign, check status, download the signed file, revoke or complete the
 * flow. ExecuteSignAsync carries the number inside SignExecuteInput.
 */
using Garvedex.AiShop.EContract.Abstractions.Contracts.Models;

namespace Garvedex.AiShop.EContract.Abstractions.Contracts.Providers;

/// <summary>签署流程服务商</summary>
public interface ISignFlowProvider
{
    Task<SignFlowResult> InitiateSignFlowAsync(SignFlowInput input, CancellationToken cancellationToken = default);

    Task<SignResult> ExecuteSignAsync(SignExecuteInput input, CancellationToken cancellationToken = default);

    Task<SignFlowStatus> QuerySignFlowStatusAsync(string flowNo, CancellationToken cancellationToken = default);

    Task<ContractFile> DownloadSignedContractAsync(string flowNo, CancellationToken cancellationToken = default);

    Task RevokeSignFlowAsync(string flowNo, CancellationToken cancellationToken = default);

    Task CompleteSignFlowAsync(string flowNo, CancellationToken cancellationToken = default);
}

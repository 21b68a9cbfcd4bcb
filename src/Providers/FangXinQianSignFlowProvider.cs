/*
 * Drives a contract signing flow against the remote contract API, using the caller's trade number
 * as the flow number throughout. Starting a flow and executing a signature both post to the same
 * port-sign endpoint. Status is read from the evidence fetch endpoint, with the flow number passed
 * as CertId. Downloading and revoking first call QuerySignFlowStatusAsync to learn the signed file
 * URL, then fetch the bytes or post a removal request for that URL.
 */
using Microsoft.Extensions.Logging;
using Garvedex.AiShop.EContract.Abstractions.Contracts.Models;
using Garvedex.AiShop.EContract.Abstractions.Contracts.Providers;
using Garvedex.AiShop.EContract.Abstractions.Enums;
using Garvedex.AiShop.EContract.FangXinQian.Constants;
using Garvedex.AiShop.EContract.FangXinQian.Models.Request.Contract;
using Garvedex.AiShop.EContract.FangXinQian.Models.Response;
using Garvedex.AiShop.EContract.FangXinQian.Services;
using Garvedex.AiShop.Tech.Interfaces.Http;

namespace Garvedex.AiShop.EContract.FangXinQian.Providers;

public class FangXinQianSignFlowProvider : ISignFlowProvider
{
    private readonly FangXinQianApiClient _apiClient;
    private readonly IFlurlHttpService _httpService;
    private readonly ILogger<FangXinQianSignFlowProvider> _logger;

    public FangXinQianSignFlowProvider(
        FangXinQianApiClient apiClient,
        IFlurlHttpService httpService,
        ILogger<FangXinQianSignFlowProvider> logger)
    {
        _apiClient = apiClient;
        _httpService = httpService;
        _logger = logger;
    }

    /// <summary>
    /// Exceptions from the API call are not caught here, so they reach the caller.
    /// </summary>
    public async Task<SignFlowResult> InitiateSignFlowAsync(SignFlowInput input, CancellationToken cancellationToken = default)
    {
        _logger.LogDebug("FXQ sign flow start: contractName={Name}, outTradeNo={TradeNo}",
            input.ContractName, input.OutTradeNo);

        // Only the first sign position is sent. With a null or empty list, the signature is placed
        // on page 1 at (0, 0), 100 wide and 40 high. A null PlatformSealId is sent as an empty
        // string.
        var request = new ContractPortSignReq
        {
            OutTradeNo = input.OutTradeNo,
            FileUrl = input.FileUrl,
            SignerName = input.SubjectName,
            SignerMobile = input.Mobile,
            SealId = input.PlatformSealId ?? string.Empty,
            Page = input.SignPositions?.Count > 0 ? input.SignPositions[0].Page : 1,
            X = input.SignPositions?.Count > 0 ? input.SignPositions[0].X : 0,
            Y = input.SignPositions?.Count > 0 ? input.SignPositions[0].Y : 0,
            Width = input.SignPositions?.Count > 0 ? input.SignPositions[0].Width : 100,
            Height = input.SignPositions?.Count > 0 ? input.SignPositions[0].Height : 40
        };

        // The response body is discarded. The result reports success once the call returns, with
        // no sign, short or QR code URLs.
        _ = await _apiClient.ContractPostAsync<string>(FangXinQianEndpointConsts.Contract.ContractPortSign, request, cancellationToken);

        return new SignFlowResult
        {
            Success = true,
            FlowNo = input.OutTradeNo,
            SignUrl = null,
            ShortSignUrl = null,
            QrCodeUrl = null,
            Message = "发起成功"
        };
    }

    public async Task<SignResult> ExecuteSignAsync(SignExecuteInput input, CancellationToken cancellationToken = default)
    {
        // Reuses the port-sign endpoint with FlowNo as the trade number, an empty signer and seal,
        // and the same default placement as InitiateSignFlowAsync.
        var request = new ContractPortSignReq
        {
            OutTradeNo = input.FlowNo,
            FileUrl = input.FileUrl,
            SignerName = string.Empty,
            SignerMobile = null,
            SealId = string.Empty,
            Page = 1,
            X = 0,
            Y = 0,
            Width = 100,
            Height = 40
        };

        var response = await _apiClient.ContractPostAsync<string>(FangXinQianEndpointConsts.Contract.ContractPortSign, request, cancellationToken);

        // The response string is taken as the signed file URL, with null becoming empty. SignTime
        // comes from this server's UTC clock, not from the API.
        return new SignResult
        {
            Success = true,
            FlowNo = input.FlowNo,
            FileUrl = response ?? string.Empty,
            SignTime = DateTime.UtcNow,
            Message = "签署成功"
        };
    }

    /// <summary>
    /// A null response counts as code 0 in MapSignStatus, so it reads as Created.
    /// </summary>
    public async Task<SignFlowStatus> QuerySignFlowStatusAsync(string flowNo, CancellationToken cancellationToken = default)
    {
        var request = new ContractEvidenceFullFetchReq
        {
            CertId = flowNo
        };

        try
        {
            var response = await _apiClient.ContractPostAsync<FangXinQianSignStatusResponseData>(
                FangXinQianEndpointConsts.Contract.EvidenceFullFetch, request, cancellationToken);

            // SignTime is set only when the returned text is non-blank and parses as a DateTime;
            // otherwise it stays null.
            return new SignFlowStatus
            {
                FlowNo = flowNo,
                Status = MapSignStatus(response?.Status ?? 0),
                SignTime = !string.IsNullOrWhiteSpace(response?.SignTime) && DateTime.TryParse(response.SignTime, out var sigTime) ? sigTime : null,
                FileUrl = response?.FileUrl,
                Message = string.Empty
            };
        }
        catch
        {
            // Any failure returns Created with no FileUrl, so callers can tell a failed query from
            // a new flow only by its Message.
            return new SignFlowStatus
            {
                FlowNo = flowNo,
                Status = ContractSignStatus.Created,
                Message = "查询失败"
            };
        }
    }

    public async Task<ContractFile> DownloadSignedContractAsync(string flowNo, CancellationToken cancellationToken = default)
    {
        // The signed file's URL comes from the flow status; flowNo is the base of the file name.
        var fileUrl = (await QuerySignFlowStatusAsync(flowNo, cancellationToken)).FileUrl;
        var contentBytes = await _httpService.GetBytesAsync(fileUrl, 15000, cancellationToken);
        // The bytes are returned under the name "<flowNo>.pdf", and FileUrl is left empty.
        return new ContractFile
        {
            FileName = flowNo + ".pdf",
            FileUrl = string.Empty,
            FileBytes = contentBytes,
            ContentType = "application/pdf"
        };
    }

    public async Task RevokeSignFlowAsync(string flowNo, CancellationToken cancellationToken = default)
    {
        // The signed file's URL to remove comes from the flow status.
        var request = new AuxiliaryContractFileRemoveReq
        {
            FileUrl = (await QuerySignFlowStatusAsync(flowNo, cancellationToken)).FileUrl
        };

        // The removal response is not inspected, and an exception from the post reaches the
        // caller.
        await _apiClient.ContractPostAsync<object>(FangXinQianEndpointConsts.Contract.ContractFileRemove, request, cancellationToken);
    }

    /// <summary>
    /// Nothing is sent to the API, and the returned task is already complete.
    /// </summary>
    public Task CompleteSignFlowAsync(string flowNo, CancellationToken cancellationToken = default)
    {
        _logger.LogInformation("FXQ sign flow completed (no-op): flowNo={FlowNo}", flowNo);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Codes 0 to 4 map in order to Created, InitiatorSigned, Signing, Completed and Rejected. Any
    /// other code, such as 7, also maps to Created.
    /// </summary>
    private static ContractSignStatus MapSignStatus(int status)
    {
        return status switch
        {
            0 => ContractSignStatus.Created,
            1 => ContractSignStatus.InitiatorSigned,
            2 => ContractSignStatus.Signing,
            3 => ContractSignStatus.Completed,
            4 => ContractSignStatus.Rejected,
            _ => ContractSignStatus.Created
        };
    }
}

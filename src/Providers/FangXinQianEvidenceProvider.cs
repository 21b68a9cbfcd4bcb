/*
 * Wraps three evidence (存证) operations, saving, fetching an evidence letter and querying, as calls
 * to FangXinQianApiClient.ContractPostAsync. Each method builds a small request, posts it to its
 * own Contract endpoint and converts the reply into an EvidenceResult. Every exception, including
 * cancellation, is caught, logged and returned as Success false with the exception message.
 * Callers therefore check Success rather than catching.
 */
using Microsoft.Extensions.Logging;
using Garvedex.AiShop.EContract.Abstractions.Contracts.Models;
using Garvedex.AiShop.EContract.Abstractions.Contracts.Providers;
using Garvedex.AiShop.EContract.Abstractions.Enums;
using Garvedex.AiShop.EContract.FangXinQian.Constants;
using Garvedex.AiShop.EContract.FangXinQian.Models.Request.Contract;
using Garvedex.AiShop.EContract.FangXinQian.Models.Response;
using Garvedex.AiShop.EContract.FangXinQian.Services;

namespace Garvedex.AiShop.EContract.FangXinQian.Providers
{
    /// <summary>
    /// 放心签合同存证服务商实现。
    /// </summary>
    public class FangXinQianEvidenceProvider : IEvidenceProvider
    {
        private readonly FangXinQianApiClient _apiClient;
        private readonly ILogger<FangXinQianEvidenceProvider> _logger;

        /// <summary>初始化存证提供者</summary>
        public FangXinQianEvidenceProvider(FangXinQianApiClient apiClient, ILogger<FangXinQianEvidenceProvider> logger)
        {
            _apiClient = apiClient;
            _logger = logger;
        }

        /// <summary>
        /// Copies the five input fields into ContractEvidenceFullReq unchanged, without validating
        /// them here.
        /// </summary>
        public async Task<EvidenceResult> SaveEvidenceAsync(EvidenceSaveInput input, CancellationToken cancellationToken = default)
        {
            _logger.LogDebug("FXQ evidence save: certType={CertType}, outTradeNo={TradeNo}",
                input.CertType, input.OutTradeNo);

            var request = new ContractEvidenceFullReq
            {
                OutTradeNo = input.OutTradeNo,
                CertType = input.CertType,
                CertContentType = input.CertContentType,
                Content = input.Content,
                FileUrl = input.FileUrl,
            };

            try
            {
                var result = await _apiClient.ContractPostAsync<ContractEvidenceFullRes>(
                    FangXinQianEndpointConsts.Contract.EvidenceFull, request, cancellationToken);

                // A null response still counts as success. In that case CertId becomes an empty
                // string and CertHash and CertTransactionId stay null, so Success true with an
                // empty CertId means no data came back.
                return new EvidenceResult
                {
                    Success = true,
                    CertId = result?.CertId ?? string.Empty,
                    CertHash = result?.CertHash,
                    CertTransactionId = result?.CertTransactionId,
                    Message = "存证成功",
                };
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "FXQ evidence save failed: outTradeNo={TradeNo}", input.OutTradeNo);
                return new EvidenceResult { Success = false, Message = ex.Message };
            }
        }

        /// <summary>
        /// Fetches the evidence letter for an existing certificate. certId is echoed in both
        /// success and failure results so the caller can match the reply.
        /// </summary>
        public async Task<EvidenceResult> GetEvidenceLetterAsync(string certId, CancellationToken cancellationToken = default)
        {
            _logger.LogDebug("FXQ evidence letter download: certId={CertId}", certId);

            var request = new ContractEvidenceLetterReq { CertId = certId };

            try
            {
                var result = await _apiClient.ContractPostAsync<ContractEvidenceLetterRes>(
                    FangXinQianEndpointConsts.Contract.EvidenceLetter, request, cancellationToken);

                // CertUrl is null when the response data is null.
                return new EvidenceResult
                {
                    Success = true,
                    CertId = certId,
                    CertUrl = result?.CertUrl,
                    Message = "存证证明获取成功",
                };
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "FXQ evidence letter failed: certId={CertId}", certId);
                return new EvidenceResult { Success = false, CertId = certId, Message = ex.Message };
            }
        }

        /// <summary>
        /// Unlike the other two calls, this endpoint's data is a plain string, which is used
        /// directly as the certificate URL rather than read from a response object.
        /// </summary>
        public async Task<EvidenceResult> QueryEvidenceAsync(string certId, CancellationToken cancellationToken = default)
        {
            _logger.LogDebug("FXQ evidence query: certId={CertId}", certId);

            var request = new ContractEvidenceFullFetchReq { CertId = certId };

            try
            {
                // Response: string (certUrl)
                var certUrl = await _apiClient.ContractPostAsync<string>(
                    FangXinQianEndpointConsts.Contract.EvidenceFullFetch, request, cancellationToken);

                return new EvidenceResult
                {
                    Success = true,
                    CertId = certId,
                    CertUrl = certUrl,
                    Message = "存证查询成功",
                };
            }
            catch (Exception ex)
            {
                // Same failure shape as GetEvidenceLetterAsync: CertId is kept and CertUrl stays
                // null.
                _logger.LogError(ex, "FXQ evidence query failed: certId={CertId}", certId);
                return new EvidenceResult { Success = false, CertId = certId, Message = ex.Message };
            }
        }
    }
}

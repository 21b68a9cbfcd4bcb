/*
 * Turns personal and enterprise identity-verification inputs into provider-specific request
 * objects and posts each one through the shared auth endpoint of FangXinQianApiClient. Each submit
 * method picks a request type and an endpoint path from the same auth-type value, using two
 * parallel switch expressions that must be kept in step when a type is added. Every call,
 * including the status query, is read as FangXinQianAuthResponseData and converted by
 * MapAuthResult. MapAuthResult derives the success flag and AuthStatus from the numeric Status
 * field. The class keeps no mutable state besides the injected client and logger.
 */
using Microsoft.Extensions.Logging;
using Garvedex.AiShop.EContract.Abstractions.Contracts.Models;
using Garvedex.AiShop.EContract.Abstractions.Contracts.Providers;
using Garvedex.AiShop.EContract.Abstractions.Enums;
using Garvedex.AiShop.EContract.FangXinQian.Constants;
using Garvedex.AiShop.EContract.FangXinQian.Models.Request.Auth;
using Garvedex.AiShop.EContract.FangXinQian.Models.Response;
using Garvedex.AiShop.EContract.FangXinQian.Services;

namespace Garvedex.AiShop.EContract.FangXinQian.Providers
{
    /// <summary>
    /// 放心签认证服务商实现（个人 + 企业完整）。
    /// 使用统一 <see cref="FangXinQianApiClient.AuthPostAsync{TData}"/> 端点。
    /// </summary>
    public class FangXinQianAuthProvider : IAuthProvider
    {
        /// <summary>
        /// Client that performs the actual POST; every method in this class sends through its
        /// AuthPostAsync.
        /// </summary>
        private readonly FangXinQianApiClient _apiClient;
        private readonly ILogger<FangXinQianAuthProvider> _logger;

        /// <summary>初始化认证提供者</summary>
        public FangXinQianAuthProvider(FangXinQianApiClient apiClient, ILogger<FangXinQianAuthProvider> logger)
        {
            _apiClient = apiClient;
            _logger = logger;
        }

        /// <summary>
        /// Each access builds a new array, so a caller that changes the returned array does not
        /// affect later reads.
        /// </summary>
        public PersonalAuthType[] SupportedPersonalAuthTypes => new[]
        {
            PersonalAuthType.Identity2, PersonalAuthType.Identity3, PersonalAuthType.AuthBankCard3,
            PersonalAuthType.AuthBankCard4, PersonalAuthType.PassportNew
        };

        /// <summary>
        /// Also builds a new array on every access.
        /// </summary>
        public EnterpriseAuthType[] SupportedEnterpriseAuthTypes => new[]
        {
            EnterpriseAuthType.Company3, EnterpriseAuthType.Company4
        };

        // ================================================================
        // 个人认证
        // ================================================================

        public async Task<AuthResult> AuthenticatePersonalAsync(PersonalAuthInput input, CancellationToken cancellationToken = default)
        {
            // Logs the person's name at Debug level together with the auth type and the caller's
            // trade number.
            _logger.LogDebug("FXQ personal auth: type={Type}, name={Name}, outTradeNo={TradeNo}",
                input.AuthType, input.Name, input.OutTradeNo);

            // Each personal auth type builds its own request shape; PassportNew carries the pass
            // number in IdCardNo, and any other type falls through to the three-element identity
            // request.
            object request = input.AuthType switch
            {
                PersonalAuthType.Identity2 => new AuthIdentity2Req
                {
                    Name = input.Name, IdNo = input.IdCardNo, OutTradeNo = input.OutTradeNo,
                },
                PersonalAuthType.Identity3 => new AuthIdentity3Req
                {
                    Name = input.Name, IdNo = input.IdCardNo, Mobile = input.Mobile,
                    OutTradeNo = input.OutTradeNo,
                },
                PersonalAuthType.AuthBankCard3 => new AuthBankCard3Req
                {
                    Name = input.Name, IdNo = input.IdCardNo, BankCardNo = input.BankCardNo,
                    OutTradeNo = input.OutTradeNo,
                },
                PersonalAuthType.AuthBankCard4 => new AuthBankCard4Req
                {
                    Name = input.Name, IdNo = input.IdCardNo, BankCardNo = input.BankCardNo,
                    Mobile = input.Mobile, OutTradeNo = input.OutTradeNo,
                },
                PersonalAuthType.PassportNew => new AuthPassport2Req
                {
                    Name = input.Name, PassportNo = input.IdCardNo, OutTradeNo = input.OutTradeNo,
                },
                _ => new AuthIdentity3Req
                {
                    Name = input.Name, IdNo = input.IdCardNo, Mobile = input.Mobile,
                    OutTradeNo = input.OutTradeNo,
                },
            };

            // Uses the same cases as the request switch above, so the request object and the path
            // always agree. For example, PassportNew sends AuthPassport2Req to Auth.Passport2, and
            // an unlisted type sends AuthIdentity3Req to Auth.Identity3.
            var path = input.AuthType switch
            {
                PersonalAuthType.Identity2 => FangXinQianEndpointConsts.Auth.Identity2,
                PersonalAuthType.Identity3 => FangXinQianEndpointConsts.Auth.Identity3,
                PersonalAuthType.AuthBankCard3 => FangXinQianEndpointConsts.Auth.BankCard3,
                PersonalAuthType.AuthBankCard4 => FangXinQianEndpointConsts.Auth.BankCard4,
                PersonalAuthType.PassportNew => FangXinQianEndpointConsts.Auth.Passport2,
                _ => FangXinQianEndpointConsts.Auth.Identity3,
            };

            // There is no try/catch here, so any exception thrown by AuthPostAsync propagates to
            // the caller; only the returned data is mapped.
            var result = await _apiClient.AuthPostAsync<FangXinQianAuthResponseData>(path, request, cancellationToken);
            return MapAuthResult(result);
        }

        // ================================================================
        // 企业认证
        // ================================================================

        public async Task<AuthResult> AuthenticateEnterpriseAsync(EnterpriseAuthInput input, CancellationToken cancellationToken = default)
        {
            _logger.LogDebug("FXQ enterprise auth: type={Type}, entName={Name}, outTradeNo={TradeNo}",
                input.AuthType, input.EnterpriseName, input.OutTradeNo);

            // Company4 adds the legal person's certificate number, and CompanyPubBankPayment
            // replaces the legal person with bank account fields. Every other type, Company3
            // included, gets the three-element AuthCompany3Req.
            object request = input.AuthType switch
            {
                EnterpriseAuthType.Company4 => new AuthCompany4Req
                {
                    EntName = input.EnterpriseName, EntCreditCode = input.CreditCode,
                    EntLegalPerson = input.LegalPersonName, EntLegalCertNo = input.LegalPersonIdCard,
                    OutTradeNo = input.OutTradeNo,
                },
                EnterpriseAuthType.CompanyPubBankPayment => new AuthCompanyPubBankPaymentReq
                {
                    EntName = input.EnterpriseName, EntCreditCode = input.CreditCode,
                    BankAccountName = input.BankAccountName, BankName = input.BankName,
                    BankAccountNo = input.BankAccountNo, OutTradeNo = input.OutTradeNo,
                },
                _ => new AuthCompany3Req
                {
                    EntName = input.EnterpriseName, EntCreditCode = input.CreditCode,
                    EntLegalPerson = input.LegalPersonName, OutTradeNo = input.OutTradeNo,
                },
            };

            // Mirrors the request switch: Company4 and CompanyPubBankPayment get their own paths,
            // and everything else goes to Auth.Company3, matching the AuthCompany3Req fallback.
            var path = input.AuthType switch
            {
                EnterpriseAuthType.Company4 => FangXinQianEndpointConsts.Auth.Company4,
                EnterpriseAuthType.CompanyPubBankPayment => FangXinQianEndpointConsts.Auth.CompanyPubBankPayment,
                _ => FangXinQianEndpointConsts.Auth.Company3,
            };

            var result = await _apiClient.AuthPostAsync<FangXinQianAuthResponseData>(path, request, cancellationToken);
            return MapAuthResult(result);
        }

        // ================================================================
        // 认证结果查询
        // ================================================================

        public async Task<AuthResult> QueryAuthStatusAsync(string outTradeNo, CancellationToken cancellationToken = default)
        {
            // The argument is sent unchanged as OrderId to the WillingFaceH5Result endpoint, and
            // the reply goes through the same mapping as the submit calls.
            var request = new AuthWillingFaceH5ResultReq { OrderId = outTradeNo };
            var result = await _apiClient.AuthPostAsync<FangXinQianAuthResponseData>(FangXinQianEndpointConsts.Auth.WillingFaceH5Result, request, cancellationToken);
            return MapAuthResult(result);
        }

        // ================================================================
        // 辅助
        // ================================================================

        private static AuthResult MapAuthResult(FangXinQianAuthResponseData? data)
        {
            // Null response data yields Success false, status Failed and the message "无返回数据",
            // instead of a NullReferenceException further down.
            if (data == null)
            {
                return new AuthResult { Success = false, Status = AuthStatus.Failed, Message = "无返回数据" };
            }

            // Success is true only when Status is 1, so a Processing (0) result also reports
            // Success false; callers that must tell pending from failed have to read Status. For
            // example, Status 3 gives Success false and AuthStatus.UserCanceled. CompleteTime is
            // null when the string is null or DateTime.TryParse rejects it.
            return new AuthResult
            {
                Success = data.Status == 1,
                Status = MapAuthStatus(data.Status),
                OutTradeNo = data.OutTradeNo,
                ThirdPartyNo = data.ThirdPartyNo,
                CompleteTime = DateTime.TryParse(data.CompleteTime, out var t) ? t : null,
                Message = data.Status == 1 ? "认证成功" : "认证处理中",
            };
        }

        /// <summary>
        /// Codes 0 to 3 map one-to-one; any other code, such as 4 or -1, becomes Failed rather than
        /// Processing.
        /// </summary>
        private static AuthStatus MapAuthStatus(int status) => status switch
        {
            0 => AuthStatus.Processing,
            1 => AuthStatus.Success,
            2 => AuthStatus.Failed,
            3 => AuthStatus.UserCanceled,
            _ => AuthStatus.Failed,
        };
    }
}

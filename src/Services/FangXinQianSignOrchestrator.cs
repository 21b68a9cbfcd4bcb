/*
 * Coordinates the e-contract signing flow for one user. It covers real-name authentication, intent
 * authentication by SMS or face H5, seal creation, contract signing and contract PDF previews.
 * FxqUserSignMain, one row per UserId and TenantId, holds the stage statuses that most methods
 * read and update. EnsureSignMainAsync must run first, because IntentAuthAsync and
 * ExecuteFullSignFlowAsync throw EContract:002 without that row. A successful PersonalAuthAsync
 * sets the real-name status that ExecuteFullSignFlowAsync checks by default, and a face intent
 * needs a later ValidateIntentResultAsync call. After a successful signing, evidence is saved and
 * a signed PDF is built, and neither step can fail the signing.
 */
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Volo.Abp;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.SettingManagement;
using Garvedex.AiShop.EContract.Abstractions.Contracts.Models;
using Garvedex.AiShop.EContract.Abstractions.Contracts.Providers;
using Garvedex.AiShop.EContract.Abstractions.Enums;
using Garvedex.AiShop.EContract.FangXinQian.Constants;
using Garvedex.AiShop.EContract.FangXinQian.Domain.Entities;
using Garvedex.AiShop.EContract.FangXinQian.Domain.Enums;
using Garvedex.AiShop.EContract.FangXinQian.Models.Request.Auth;
using Garvedex.AiShop.EContract.FangXinQian.Models.Response;
using Garvedex.AiShop.Tech.Interfaces.Http;
using Garvedex.AiShop.Tech.Models.Pdf;

namespace Garvedex.AiShop.EContract.FangXinQian.Services;

/// <summary>
/// 方信签认证管家 — 全流程编排服务
/// 封装完整的签署链路：实名认证 → 意愿认证 → 合同签署 → 生成证据链
/// 业务模块应优先调用本服务的高阶方法，而非直接调用底层 Provider
/// </summary>
public class FangXinQianSignOrchestrator : ITransientDependency
{
    /// <summary>
    /// Provider abstractions perform the authentication, signing, seal and evidence calls; the
    /// intent-authentication steps instead call _apiClient directly.
    /// </summary>
    private readonly ISignFlowProvider _signFlowProvider;
    private readonly IAuthProvider _authProvider;
    private readonly ITemplateProvider _templateProvider;
    private readonly ISealProvider _sealProvider;
    private readonly IEvidenceProvider _evidenceProvider;
    private readonly FangXinQianApiClient _apiClient;
    private readonly FangXinQianPdfBuilder _pdfBuilder;
    /// <summary>
    /// Used to download template PDFs for both preview and signed-PDF synthesis, each time with a
    /// 15000 timeout argument.
    /// </summary>
    private readonly IFlurlHttpService _httpService;
    /// <summary>
    /// Settings are read with GetOrNullGlobalAsync, so values are global rather than per tenant;
    /// missing or unparsable values fall back to the defaults passed in.
    /// </summary>
    private readonly ISettingManager _settingManager;
    /// <summary>
    /// Status hub: one row per user and tenant, holding real-name, intent and contract-sign
    /// statuses and completion times.
    /// </summary>
    private readonly IRepository<FxqUserSignMain, Guid> _signMainRepo;
    /// <summary>
    /// One row per contract attempt, linked to the main record by SignMainId; a new row is created
    /// once the previous one leaves Pending.
    /// </summary>
    private readonly IRepository<FxqUserSignRecord, Guid> _signRecordRepo;
    private readonly IRepository<FxqUserAuthRecord, Guid> _userAuthRepo;
    private readonly IRepository<FxqUserWillRecord, Guid> _willRecordRepo;
    private readonly IRepository<FxqEnterpriseAuthRecord, Guid> _enterpriseRepo;
    private readonly IRepository<FxqTemplate, Guid> _templateRepo;
    /// <summary>
    /// Read only when building the signed PDF, to pick the user's newest seal image.
    /// </summary>
    private readonly IRepository<FxqSealRecord, Guid> _sealRepo;
    private readonly ILogger<FangXinQianSignOrchestrator> _logger;

    /// <summary>
    /// All collaborators arrive by dependency injection; ITransientDependency makes ABP create a
    /// new instance per resolution, so the class keeps no state of its own between calls.
    /// </summary>
    public FangXinQianSignOrchestrator(
        ISignFlowProvider signFlowProvider,
        IAuthProvider authProvider,
        ITemplateProvider templateProvider,
        ISealProvider sealProvider,
        IEvidenceProvider evidenceProvider,
        FangXinQianApiClient apiClient,
        FangXinQianPdfBuilder pdfBuilder,
        IFlurlHttpService httpService,
        ISettingManager settingManager,
        IRepository<FxqUserSignMain, Guid> signMainRepo,
        IRepository<FxqUserSignRecord, Guid> signRecordRepo,
        IRepository<FxqUserAuthRecord, Guid> userAuthRepo,
        IRepository<FxqUserWillRecord, Guid> willRecordRepo,
        IRepository<FxqEnterpriseAuthRecord, Guid> enterpriseRepo,
        IRepository<FxqTemplate, Guid> templateRepo,
        IRepository<FxqSealRecord, Guid> sealRepo,
        ILogger<FangXinQianSignOrchestrator> logger)
    {
        _signFlowProvider = signFlowProvider;
        _authProvider = authProvider;
        _templateProvider = templateProvider;
        _sealProvider = sealProvider;
        _evidenceProvider = evidenceProvider;
        _apiClient = apiClient;
        _pdfBuilder = pdfBuilder;
        _httpService = httpService;
        _settingManager = settingManager;
        _signMainRepo = signMainRepo;
        _signRecordRepo = signRecordRepo;
        _userAuthRepo = userAuthRepo;
        _willRecordRepo = willRecordRepo;
        _enterpriseRepo = enterpriseRepo;
        _templateRepo = templateRepo;
        _sealRepo = sealRepo;
        _logger = logger;
    }

    // ========================================================================
    // 核心编排方法：创建签署主记录（幂等）
    // ========================================================================

    /// <summary>
    /// 确保用户的签署主记录存在（幂等操作）
    /// 每个租户+用户组合只有一条主记录，首次调用时自动创建
    /// </summary>
    public async Task<FxqUserSignMain> EnsureSignMainAsync(Guid userId, Guid? tenantId)
    {
        // The lookup and the insert below are separate steps, so the first call creates the row
        // and later calls return it unchanged.
        var existing = (await _signMainRepo.GetQueryableAsync())
            .FirstOrDefault(m => m.UserId == userId && m.TenantId == tenantId);
        if (existing != null)
            return existing;

        // Settings are read only when the row is created, so existing rows keep their values; for
        // example a stored "14" gives 14, while a missing or non-numeric value gives 7.
        var contractExpireDays = await GetSettingIntAsync(
            "EContract.SignFlow.ContractExpireDays", 7);
        var realNameExpireDays = await GetSettingIntAsync(
            "EContract.SignFlow.RealNameExpireDays", 30);
        // All three stages start Pending; only the day counts are stored here, and no expiry time
        // is computed for the main record.
        var mainRecord = new FxqUserSignMain
        {
            UserId = userId,
            TenantId = tenantId,
            AuthRealnameStatus = (int)AuthStatus.Pending,
            AuthIntentStatus = (int)AuthStatus.Pending,
            ContractSignStatus = (int)AuthStatus.Pending,
            ContractSignExpireDays = contractExpireDays,
            AuthRealnameExpireDays = realNameExpireDays
        };

        return await _signMainRepo.InsertAsync(mainRecord);
    }

    /// <summary>
    /// 确保单次合同签署记录存在（幂等操作）
    /// </summary>
    public async Task<FxqUserSignRecord> EnsureSignRecordAsync(Guid signMainId, Guid userId, Guid? tenantId)
    {
        // Only a record of this main record and tenant that is still pending (not yet used for a
        // contract) is returned, so a signed contract's record is never reused.
        var existing = (await _signRecordRepo.GetQueryableAsync())
            .FirstOrDefault(r => r.SignMainId == signMainId && r.TenantId == tenantId
                                 && r.ContractSignStatus == (int)AuthStatus.Pending);
        if (existing != null)
            return existing;

        // The expiry time is fixed at creation: with the default 7, a record created now expires
        // at UTC now plus 7 days.
        var contractExpireDays = await GetSettingIntAsync(
            "EContract.SignFlow.ContractExpireDays", 7);
        var record = new FxqUserSignRecord
        {
            UserId = userId,
            TenantId = tenantId,
            SignMainId = signMainId,
            ContractSignStatus = (int)AuthStatus.Pending,
            ContractSignExpireDays = contractExpireDays,
            ContractSignExpireTime = DateTime.UtcNow.AddDays(contractExpireDays)
        };

        return await _signRecordRepo.InsertAsync(record);
    }

    // ========================================================================
    // 核心编排方法：实名认证全流程
    // ========================================================================

    /// <summary>
    /// 执行个人实名认证（完整流程）
    /// 内部流程：调用方信个认证API → 记录认证结果 → 返回认证结果
    /// </summary>
    public async Task<AuthResult> PersonalAuthAsync(PersonalAuthInput input)
    {
        _logger.LogInformation("Orchestrator personal auth: userId={UserId}", input.UserId);

        // If the provider throws, the exception propagates and no audit record is written.
        var result = await _authProvider.AuthenticatePersonalAsync(input);

        // Every attempt is inserted as a new row, whatever the outcome; FailReason is filled only
        // for Failed, so Processing or Success rows keep it null.
        var authRecord = new FxqUserAuthRecord
        {
            UserId = input.UserId,
            TenantId = input.TenantId,
            AuthType = (int)input.AuthType,
            AuthStatus = (int)result.Status,
            CommonName = input.Name,
            CommonIdCardNo = input.IdCardNo,
            CommonMobile = input.Mobile,
            FailReason = result.Status == AuthStatus.Failed ? result.Message : null
        };
        await _userAuthRepo.InsertAsync(authRecord);

        // 更新签署主记录中的实名认证状态
        if (result.Status == AuthStatus.Success)
        {
            // Only Success is copied to the main record, so a failed attempt leaves the earlier
            // real-name status untouched; if no main record exists, the update is silently
            // skipped.
            await UpdateSignMainAuthStatusAsync(input.UserId, input.TenantId,
                authRealnameStatus: AuthStatus.Success);
        }

        return result;
    }

    // ========================================================================
    // 核心编排方法：企业认证全流程
    // ========================================================================

    /// <summary>
    /// 执行企业实名认证（完整流程）
    /// </summary>
    public async Task<AuthResult> EnterpriseAuthAsync(EnterpriseAuthInput input)
    {
        _logger.LogInformation("Orchestrator enterprise auth: userId={UserId}, entName={Name}",
            input.UserId, input.EnterpriseName);

        // Unlike personal authentication, the result here is stored only in its own record and
        // never changes the main record.
        var result = await _authProvider.AuthenticateEnterpriseAsync(input);

        var entRecord = new FxqEnterpriseAuthRecord
        {
            UserId = input.UserId,
            TenantId = input.TenantId,
            AuthType = (int)input.AuthType,
            AuthStatus = (int)result.Status,
            EntName = input.EnterpriseName,
            EntCreditCode = input.CreditCode,
            EntLegalPerson = input.LegalPersonName,
            EntLegalCertNo = input.LegalPersonIdCard,
            Mobile = input.ContactMobile,
            FailReason = result.Status == AuthStatus.Failed ? result.Message : null
        };
        await _enterpriseRepo.InsertAsync(entRecord);

        return result;
    }

    // ========================================================================
    // 核心编排方法：意愿认证（短信/人脸识别）
    // ========================================================================

    /// <summary>
    /// 发起意愿认证
    /// 短信认证 → 调方信用 API 发送验证码
    /// 人脸认证 → 调方信个认证 API 获取承接页面 URL
    /// </summary>
    public async Task<IntentAuthResult> IntentAuthAsync(Guid userId, Guid? tenantId,
        string mobile, string name, string idNo, string returnUrl)
    {
        // Intent authentication needs the main record so its AuthIntentStatus can track the
        // attempt.
        var mainRecord = (await _signMainRepo.GetQueryableAsync())
            .FirstOrDefault(m => m.UserId == userId && m.TenantId == tenantId)
            ?? throw new BusinessException("EContract:002", "请先初始化签署流程");

        // A 32-digit hex string without hyphens ("N" format), used as the provider's OutTradeNo,
        // returned as OrderId and stored as FaceOrderId, which ValidateIntentResultAsync looks up
        // later.
        var outTradeNo = Guid.NewGuid().ToString("N");
        // The channel is chosen only by name: a null or empty name selects SMS, and any other name
        // selects face, whatever mobile holds.
        var intentType = string.IsNullOrEmpty(name) ? (int)AuthType.Sms : (int)AuthType.Face;

        // The record is saved as Processing before the API call so a failure can be written onto
        // it; it expires 5 minutes after creation, and only the fields of the chosen channel are
        // filled.
        var willRecord = new FxqUserWillRecord
        {
            UserId = userId,
            TenantId = tenantId,
            AuthRecordId = Guid.Empty,
            AuthType = intentType,
            AuthStatus = (int)AuthStatus.Processing,
            SmsPhone = intentType == (int)AuthType.Sms ? mobile : null,
            FaceName = intentType == (int)AuthType.Face ? name : null,
            FaceIdno = intentType == (int)AuthType.Face ? idNo : null,
            FaceReturnUrl = intentType == (int)AuthType.Face ? returnUrl : null,
            FaceOrderId = outTradeNo,
            ExpireTime = DateTime.UtcNow.AddMinutes(5)
        };
        await _willRecordRepo.InsertAsync(willRecord);

        // The main record shows Processing until ValidateIntentResultAsync or the failure path
        // below sets the outcome.
        mainRecord.AuthIntentStatus = (int)AuthStatus.Processing;
        await _signMainRepo.UpdateAsync(mainRecord);

        try
        {
            if (intentType == (int)AuthType.Sms)
            {
                var smsReq = new AuthWillingSmsSendReq { Mobile = mobile, OutTradeNo = outTradeNo };
                // The response body is not used; reaching the return means the provider accepted
                // the request without throwing.
                await _apiClient.AuthPostAsync<AuthWillingSmsSendRes>(FangXinQianEndpointConsts.Auth.WillingSmsSend, smsReq);

                return new IntentAuthResult
                {
                    Success = true,
                    OrderId = outTradeNo,
                    Message = "短信验证码已发送"
                };
            }
            else
            {
                // A null idNo is sent as an empty string, and name is non-empty on this path
                // because the channel was chosen from it.
                var faceReq = new AuthWillingFaceH5Req
                {
                    Name = name ?? string.Empty,
                    IdNo = idNo ?? string.Empty,
                    ReturnUrl = returnUrl,
                    OutTradeNo = outTradeNo
                };
                // The provider's response, read as a string, is handed back to the caller as
                // FaceH5Url for redirecting the user.
                var faceUrl = await _apiClient.AuthPostAsync<string>(FangXinQianEndpointConsts.Auth.WillingFaceH5, faceReq);

                return new IntentAuthResult
                {
                    Success = true,
                    OrderId = outTradeNo,
                    FaceH5Url = faceUrl,
                    Message = "请完成人脸识别"
                };
            }
        }
        catch (Exception ex)
        {
            // Any failure marks both the will record and the main record Failed and returns
            // Success = false with the exception message instead of throwing.
            _logger.LogError(ex, "FXQ intent auth API failed: userId={UserId}", userId);
            willRecord.AuthStatus = (int)AuthStatus.Failed;
            willRecord.FailReason = ex.Message;
            await _willRecordRepo.UpdateAsync(willRecord);
            mainRecord.AuthIntentStatus = (int)AuthStatus.Failed;
            await _signMainRepo.UpdateAsync(mainRecord);

            return new IntentAuthResult { Success = false, Message = ex.Message };
        }
    }

    /// <summary>
    /// 校对意愿认证结果（仅人脸识别需调用，短信验证码无需此步骤）
    /// </summary>
    public async Task<AuthResult> ValidateIntentResultAsync(string orderId)
    {
        // orderId is the OrderId returned by IntentAuthAsync; an unknown id throws EContract:003.
        var willRecord = (await _willRecordRepo.GetQueryableAsync())
            .FirstOrDefault(r => r.FaceOrderId == orderId)
            ?? throw new BusinessException("EContract:003", "意愿认证记录不存在");

        _logger.LogInformation("Orchestrator intent result validation: orderId={OrderId}", orderId);

        // The main record may be missing here; its updates are then skipped while the will record
        // is still updated.
        var mainRecord = (await _signMainRepo.GetQueryableAsync())
            .FirstOrDefault(m => m.UserId == willRecord.UserId && m.TenantId == willRecord.TenantId);

        var req = new AuthWillingFaceH5ResultReq { OrderId = orderId };

        AuthStatus status;
        try
        {
            var result = await _apiClient.AuthPostAsync<AuthWillingFaceH5ResultRes>(FangXinQianEndpointConsts.Auth.WillingFaceH5Result, req);
            // Only Status 1 counts as success; any other value or a null response yields Failed.
            status = result?.Status == 1 ? AuthStatus.Success : AuthStatus.Failed;
        }
        catch (Exception ex)
        {
            // On an API error the will record is marked Failed without VerifyStatus or VerifyTime,
            // and a failed result is returned rather than thrown.
            _logger.LogError(ex, "Orchestrator intent result API failed: orderId={OrderId}", orderId);
            willRecord.AuthStatus = (int)AuthStatus.Failed;
            willRecord.FailReason = ex.Message;
            await _willRecordRepo.UpdateAsync(willRecord);

            if (mainRecord != null)
            {
                mainRecord.AuthIntentStatus = (int)AuthStatus.Failed;
                await _signMainRepo.UpdateAsync(mainRecord);
            }

            return new AuthResult { Success = false, Status = AuthStatus.Failed, Message = ex.Message };
        }

        willRecord.AuthStatus = (int)status;
        // VerifyStatus encodes the check as 1 for success and 2 for failure.
        willRecord.VerifyStatus = status == AuthStatus.Success ? 1 : 2;
        willRecord.VerifyTime = DateTime.UtcNow;
        await _willRecordRepo.UpdateAsync(willRecord);

        if (mainRecord != null)
        {
            // The completion time is stamped for both outcomes, so it records when the check ran
            // rather than when the user succeeded.
            mainRecord.AuthIntentStatus = (int)status;
            mainRecord.AuthIntentCompleteTime = DateTime.UtcNow;
            await _signMainRepo.UpdateAsync(mainRecord);
        }

        return new AuthResult
        {
            Success = status == AuthStatus.Success,
            Status = status,
            Message = status == AuthStatus.Success ? "意愿认证成功" : "意愿认证失败"
        };
    }

    // ========================================================================
    // 核心编排方法：印章生成（个人/企业）
    // ========================================================================

    /// <summary>
    /// 生成个人电子印章（签章/手印/名章）
    /// </summary>
    public async Task<SealResult> GenerateSealAfterAuthAsync(Guid userId, Guid? tenantId,
        string name, string idNo = null, int sealType = 1)
    {
        _logger.LogInformation("Orchestrator seal generation: userId={UserId}, sealType={SealType}",
            userId, sealType);

        var input = new SealCreateInput
        {
            UserId = userId,
            TenantId = tenantId,
            SealType = sealType,
            Name = name,
            IdNo = idNo,
            OutTradeNo = Guid.NewGuid().ToString("N")
        };

        // Only 2 selects an enterprise seal; the default 1 and every other value, such as 3,
        // create a personal seal.
        if (sealType == 2)
            return await _sealProvider.CreateEnterpriseSealAsync(input);

        return await _sealProvider.CreatePersonalSealAsync(input);
    }

    // ========================================================================
    // 核心编排方法：完整合同签署流程
    // ========================================================================

    /// <summary>
    /// 执行完整的合同签署链路（核心业务方法）
    /// 内部顺序执行：
    ///     1. 校验认证状态
    ///     2. 获取签章图片
    ///     3. 调方信用签署 API 写入签约信息
    ///     4. 记录签署结果
    /// 注意：指定本方位置请在预览 PDF 时确定，不在此步骤传入坐标
    /// </summary>
    public async Task<SignResult> ExecuteFullSignFlowAsync(Guid userId, Guid? tenantId,
        string contractName, Guid? templateId, string signImage, string clientIp,
        CancellationToken ct = default)
    {
        _logger.LogInformation("Orchestrator full sign flow: userId={UserId}, contract={Name}",
            userId, contractName);

        // Signing needs the main record, whose stage statuses act as the gates checked below.
        var mainRecord = (await _signMainRepo.GetQueryableAsync())
            .FirstOrDefault(m => m.UserId == userId && m.TenantId == tenantId)
            ?? throw new BusinessException("EContract:002", "请先初始化签署流程");

        // Defaults to true, so a missing or unparsable setting still enforces real-name
        // authentication; bool.TryParse accepts "true" or "false" in any letter case.
        var forceRealName = await GetSettingBoolAsync(
            "EContract.SignFlow.ForceRealName", true);
        if (forceRealName && mainRecord.AuthRealnameStatus != (int)AuthStatus.Success)
        {
            throw new BusinessException("EContract:004", "请先完成实名认证");
        }

        // The ForceSignContract setting gates intent authentication and defaults to false, so
        // intent is only required when it is set to "true".
        var forceIntent = await GetSettingBoolAsync(
            "EContract.SignFlow.ForceSignContract", false);
        if (forceIntent && mainRecord.AuthIntentStatus != (int)AuthStatus.Success)
        {
            throw new BusinessException("EContract:005", "请先完成意愿认证");
        }

        // The pending sign record is reused; a second contract for the same user gets a new one.
        var signRecord = await EnsureSignRecordAsync(mainRecord.Id, userId, tenantId);
        // The record is marked Processing and saved before the provider call, so a crash or
        // exception still leaves a trace of the attempt.
        signRecord.ContractSignName = contractName;
        signRecord.ContractSignTemplateId = templateId;
        signRecord.ContractSignChannel = (int)SignChannel.Content;
        signRecord.ContractSignStatus = (int)AuthStatus.Processing;
        await _signRecordRepo.UpdateAsync(signRecord);

        SignResult result;
        try
        {
            // FlowNo is the sign record Id in "N" format; TrySaveEvidenceAsync reuses the same
            // value as OutTradeNo, which links the evidence to this flow.
            var input = new SignExecuteInput
            {
                TenantId = tenantId,
                FlowNo = signRecord.Id.ToString("N"),
                FileUrl = await ResolveSignFileUrlAsync(templateId),
                SignImage = signImage,
                IpAddress = clientIp
            };

            result = await _signFlowProvider.ExecuteSignAsync(input, ct);
        }
        catch (Exception ex)
        {
            // A failed template lookup or provider call moves the record from Processing to Failed.
            signRecord.ContractSignStatus = (int)AuthStatus.Failed;
            signRecord.ContractSignFailReason = ex.Message;
            await _signRecordRepo.UpdateAsync(signRecord);
            // The rethrow keeps the original stack trace; on this path the main record's contract
            // status is left unchanged.
            throw;
        }

        // Only Success or Failed is stored. The Processing value set above is always replaced.
        signRecord.ContractSignStatus = (int)(result.Success ? AuthStatus.Success : AuthStatus.Failed);
        signRecord.ContractSignFileUrl = result.FileUrl;
        signRecord.ContractSignCompleteTime = result.SignTime;
        signRecord.ContractSignFailReason = result.Success ? null : result.Message;
        await _signRecordRepo.UpdateAsync(signRecord);

        // The main record mirrors the outcome of the latest contract attempt.
        mainRecord.ContractSignStatus = signRecord.ContractSignStatus;
        mainRecord.ContractSignCompleteTime = result.SignTime;
        await _signMainRepo.UpdateAsync(mainRecord);

        // Both tasks run one after the other before the caller gets its result, as both update
        // signRecord. Each catches and logs its own exceptions.
        if (result.Success)
        {
            // 保存电子证据（失败不影响签署主流程）
            await TrySaveEvidenceAsync(signRecord, mainRecord, tenantId);
            // 合成已签署 PDF（失败不影响签署主流程）
            await TrySynthesizePdfAsync(signRecord, mainRecord, tenantId, ct);
        }

        // The provider's result is returned even if the evidence or PDF steps failed, because
        // those steps only log their errors.
        return result;
    }

    /// <summary>
    /// 生成带印章的合同 PDF 预览（无签署动作，仅渲染证明印章位置与效果）
    /// 流程：下载模板原始 PDF → 覆盖前端编辑器设置的标注 → 叠加印章 → 返回 PDF 字节
    /// 注意：这是一个纯 PDF 生成操作，不调合同签署 API，用户体验上就是看到"盖章效果"
    /// </summary>
    public async Task<byte[]> BuildContractPreviewAsync(Guid templateId, string decorationJson,
        Dictionary<string, string> fieldValues, CancellationToken ct = default)
    {
        _logger.LogDebug("Orchestrator contract preview: templateId={TemplateId}", templateId);

        // GetAsync throws if the template does not exist, before any download is attempted.
        var template = await _templateRepo.GetAsync(templateId);

        // A template without a file URL cannot be previewed and is rejected with EContract:006.
        if (string.IsNullOrEmpty(template.FileUrl))
            throw new BusinessException("EContract:006", "模板文件不存在");

        // 下载模板原始 PDF 字节
        byte[] templateBytes;
        try
        {
            templateBytes = await _httpService.GetBytesAsync(template.FileUrl, 15000, ct);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Orchestrator failed to download template PDF: url={Url}", template.FileUrl);
            // The original error is logged and the caller receives EContract:007 in its place.
            throw new BusinessException("EContract:007", "模板文件下载失败");
        }

        // 反序列化前端传入的标注配置（与模板管理保存的 DecoPreviewConfig 同源）
        using var ms = new MemoryStream(templateBytes);
        // A null or empty JSON string, or the literal JSON null, gives an empty decoration;
        // malformed JSON makes Deserialize throw.
        var decoration = !string.IsNullOrEmpty(decorationJson)
            ? JsonSerializer.Deserialize<PdfDecoration>(decorationJson) ?? new PdfDecoration()
            : new PdfDecoration();

        // 将合同实填字段值按 Placeholder 覆盖到對应的 TextElement Value
        foreach (var text in decoration.Texts)
        {
            // fieldValues is read only for texts that have a Placeholder; texts with no matching
            // key keep the Value saved in the decoration.
            if (!string.IsNullOrEmpty(text.Placeholder) && fieldValues.TryGetValue(text.Placeholder, out var val))
                text.Value = val;
        }

        return await _pdfBuilder.BuildPreviewPdfAsync(ms, decoration, ct);
    }

    // ========================================================================
    // 私有辅助方法
    // ========================================================================

    /// <summary>
    /// 保存签署完成后的电子证据（失败不影响签署主流程）
    /// </summary>
    private async Task TrySaveEvidenceAsync(FxqUserSignRecord signRecord, FxqUserSignMain mainRecord, Guid? tenantId)
    {
        // Every exception is caught and logged as a warning, so evidence problems never reach the
        // signing caller.
        try
        {
            // This step runs before PDF synthesis, so FileUrl is still the URL returned by the
            // signing provider.
            var evidenceInput = new EvidenceSaveInput
            {
                OutTradeNo = signRecord.Id.ToString("N"),
                TenantId = tenantId,
                UserId = signRecord.UserId,
                RecordId = mainRecord.Id,
                ContractSignId = signRecord.Id,
                CertType = (int)CertificateCategory.ContractSign,
                CertContentType = (int)CertificateContent.ContractDocument,
                FileUrl = signRecord.ContractSignFileUrl
            };
            var evidence = await _evidenceProvider.SaveEvidenceAsync(evidenceInput);
            // The whole evidence result is stored as JSON in ContractSignResult.
            signRecord.ContractSignResult = JsonSerializer.Serialize(evidence);
            await _signRecordRepo.UpdateAsync(signRecord);
            _logger.LogInformation("Orchestrator evidence saved: certId={CertId}", evidence.CertId);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Orchestrator evidence save failed (non-blocking): signRecordId={Id}", signRecord.Id);
        }
    }

    /// <summary>
    /// 使用印章图片合成已签署 PDF（失败不影响签署主流程）
    /// </summary>
    private async Task TrySynthesizePdfAsync(FxqUserSignRecord signRecord, FxqUserSignMain mainRecord, Guid? tenantId, CancellationToken ct)
    {
        // The early returns below skip synthesis silently, and any exception is logged and
        // swallowed.
        try
        {
            var templateId = signRecord.ContractSignTemplateId;
            if (templateId is null) return;

            var template = await _templateRepo.GetAsync(templateId.Value);
            // Synthesis needs both the template file and its saved seal-position configuration.
            if (string.IsNullOrEmpty(template.FileUrl) || string.IsNullOrEmpty(template.DecoPreviewConfig)) return;

            // 获取用户的签章图片（使用最新的印章）
            var sealRecord = (await _sealRepo.GetQueryableAsync())
                .Where(s => s.UserId == mainRecord.UserId && s.TenantId == tenantId)
                .OrderByDescending(s => s.CreationTime)
                .FirstOrDefault();
            // Stops when there is no seal record or the newest one has neither image bytes nor a
            // URL.
            if (sealRecord?.SealImageBytes is not { Length: > 0 } && string.IsNullOrEmpty(sealRecord?.SealUrl))
                return;

            var decoration = JsonSerializer.Deserialize<PdfDecoration>(template.DecoPreviewConfig);
            if (decoration is null) return;

            // 注入印章图片到所有 Seal 元素
            foreach (var seal in decoration.Seals)
            {
                // Image bytes take priority over the URL, and every seal position in the
                // decoration gets the same image.
                if (sealRecord?.SealImageBytes is { Length: > 0 } imgBytes)
                    seal.SealImageBytes = imgBytes;
                else if (!string.IsNullOrEmpty(sealRecord?.SealUrl))
                    seal.ImageUrl = sealRecord.SealUrl;
            }

            // The template PDF is downloaded here with the same timeout argument that the preview
            // uses.
            var templateBytes = await _httpService.GetBytesAsync(template.FileUrl, 15000, ct);
            using var ms = new MemoryStream(templateBytes);
            var signedPdfBytes = await _pdfBuilder.BuildSignedPdfAsync(ms, decoration, ct);

            // This replaces the provider URL saved earlier with a path such as
            // "<templateId>/signed_<32 hex digits>.pdf", and the PDF itself is kept as Base64 in
            // ContractSignContent.
            signRecord.ContractSignFileUrl = $"{templateId}/signed_{signRecord.Id:N}.pdf";
            signRecord.ContractSignContent = Convert.ToBase64String(signedPdfBytes);
            await _signRecordRepo.UpdateAsync(signRecord);

            _logger.LogInformation("Orchestrator signed PDF synthesized: signRecordId={Id}", signRecord.Id);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Orchestrator PDF synthesis failed (non-blocking): signRecordId={Id}", signRecord.Id);
        }
    }

    /// <summary>
    /// Only arguments that are not null are applied, each with a fresh UTC completion time; a
    /// missing main record makes the call a no-op.
    /// </summary>
    private async Task UpdateSignMainAuthStatusAsync(Guid userId, Guid? tenantId,
        AuthStatus? authRealnameStatus = null, AuthStatus? authIntentStatus = null,
        AuthStatus? contractSignStatus = null)
    {
        var mainRecord = (await _signMainRepo.GetQueryableAsync())
            .FirstOrDefault(m => m.UserId == userId && m.TenantId == tenantId);
        if (mainRecord == null)
            return;

        if (authRealnameStatus.HasValue)
        {
            mainRecord.AuthRealnameStatus = (int)authRealnameStatus.Value;
            mainRecord.AuthRealnameCompleteTime = DateTime.UtcNow;
        }

        if (authIntentStatus.HasValue)
        {
            mainRecord.AuthIntentStatus = (int)authIntentStatus.Value;
            mainRecord.AuthIntentCompleteTime = DateTime.UtcNow;
        }

        if (contractSignStatus.HasValue)
        {
            mainRecord.ContractSignStatus = (int)contractSignStatus.Value;
            mainRecord.ContractSignCompleteTime = DateTime.UtcNow;
        }

        await _signMainRepo.UpdateAsync(mainRecord);
    }

    private async Task<int> GetSettingIntAsync(string key, int defaultValue)
    {
        var settingValue = await _settingManager.GetOrNullGlobalAsync(key);
        // For example "30" gives 30, while null, "" or "30d" gives defaultValue.
        return int.TryParse(settingValue, out var val) ? val : defaultValue;
    }

    private async Task<bool> GetSettingBoolAsync(string key, bool defaultValue)
    {
        var settingValue = await _settingManager.GetOrNullGlobalAsync(key);
        return bool.TryParse(settingValue, out var val) ? val : defaultValue;
    }

    private async Task<string> ResolveSignFileUrlAsync(Guid? templateId)
    {
        // With no template the signing provider gets an empty file URL; otherwise it gets the
        // template's FileUrl as stored.
        if (!templateId.HasValue)
            return string.Empty;

        // GetAsync throws if the template Id does not exist, which aborts signing; the caller then
        // marks the record Failed.
        var template = await _templateRepo.GetAsync(templateId.Value);
        return template.FileUrl;
    }
}

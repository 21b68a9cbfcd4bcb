/*
 * Serves the logged-in mall user's e-contract signing flow. It sets up the per-user sign records,
 * starts personal, enterprise and intent authentication, checks an intent result, and previews and
 * signs a contract. It also returns the user's own records and the flow settings. Flow steps go to
 * the sign orchestrator with the current user and tenant, while the read endpoints query the three
 * repositories directly and filter by both user ID and tenant ID, so a user sees only their own
 * rows. sign/init is expected to run before sign/main/detail, which fails when no main record
 * exists.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Volo.Abp;
using Volo.Abp.AspNetCore.Mvc;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.SettingManagement;
using Garvedex.AiShop.EContract.Abstractions.Contracts.Models;
using Garvedex.AiShop.EContract.Abstractions.Enums;
using Garvedex.AiShop.EContract.FangXinQian.Services;

namespace Garvedex.AiShop.EContract.FangXinQian.HttpApi.Controllers;

/// <summary>
/// 商城端方信签签署接口（需登录）
/// 覆盖：初始化→实名认证→意愿确认→合同预览→合同签署 全流程
/// </summary>
[Route("api/mall/fxq")]
[Authorize]
public class FangXinQianMallController : AbpController
{
    /// <summary>
    /// Runs every multi-step flow operation; the repositories below serve only the read endpoints.
    /// </summary>
    private readonly FangXinQianSignOrchestrator _orchestrator;
    /// <summary>
    /// Read only through GetOrNullGlobalAsync, so this controller never consults tenant- or
    /// user-level values of a setting.
    /// </summary>
    private readonly ISettingManager _settingManager;
    private readonly IRepository<Domain.Entities.FxqUserSignMain, Guid> _signMainRepo;
    private readonly IRepository<Domain.Entities.FxqUserSignRecord, Guid> _signRecordRepo;
    private readonly IRepository<Domain.Entities.FxqUserAuthRecord, Guid> _userAuthRepo;

    public FangXinQianMallController(
        FangXinQianSignOrchestrator orchestrator,
        ISettingManager settingManager,
        IRepository<Domain.Entities.FxqUserSignMain, Guid> signMainRepo,
        IRepository<Domain.Entities.FxqUserSignRecord, Guid> signRecordRepo,
        IRepository<Domain.Entities.FxqUserAuthRecord, Guid> userAuthRepo)
    {
        _orchestrator = orchestrator;
        _settingManager = settingManager;
        _signMainRepo = signMainRepo;
        _signRecordRepo = signRecordRepo;
        _userAuthRepo = userAuthRepo;
    }

    /// <summary>
    /// 初始化签署记录
    /// 若主记录不存在则创建，返回最新状态供前端渲染
    /// </summary>
    [HttpPost("sign/init")]
    public async Task<SignInitResult> InitSignAsync()
    {
        // CurrentUser.Id is null for an unauthenticated principal, and this throws a warning-level
        // friendly error instead of carrying on with no user.
        var userId = CurrentUser.Id ?? throw new UserFriendlyException("未登录", logLevel: Microsoft.Extensions.Logging.LogLevel.Warning);
        var tenantId = CurrentTenant.Id;

        // Order matters: the main record's Id is the key handed to EnsureSignRecordAsync, so the
        // main record is created or fetched before the sign record.
        var mainRecord = await _orchestrator.EnsureSignMainAsync(userId, tenantId);
        await _orchestrator.EnsureSignRecordAsync(mainRecord.Id, userId, tenantId);

        // The statuses are read from the main record as EnsureSignMainAsync returned it. The two
        // flags come from settings and fall back to true for ForceRealName and false for
        // ForceSignContract.
        return new SignInitResult
        {
            SignMainId = mainRecord.Id,
            AuthRealnameStatus = mainRecord.AuthRealnameStatus,
            AuthIntentStatus = mainRecord.AuthIntentStatus,
            ContractSignStatus = mainRecord.ContractSignStatus,
            ForceRealName = await GetSettingBoolAsync("EContract.SignFlow.ForceRealName", true),
            ForceSignContract = await GetSettingBoolAsync("EContract.SignFlow.ForceSignContract", false),
        };
    }

    /// <summary>
    /// 商城端-个人认证发起接口
    /// 自动从当前登录用户获取用户信息
    /// </summary>
    [HttpPost("auth/personal")]
    public async Task<AuthResult> PersonalAuthAsync(PersonalAuthInput input)
    {
        // 以当前登录用户信息覆盖，忽略客户端传入的 UserId/TenantId 以防冒充
        input.UserId = CurrentUser.Id ?? input.UserId;
        // The tenant is always replaced by the current tenant, even when that is null for the
        // host.
        input.TenantId = CurrentTenant.Id;
        return await _orchestrator.PersonalAuthAsync(input);
    }

    /// <summary>
    /// 商城端-企业认证发起接口
    /// 自动从当前登录用户获取用户信息
    /// </summary>
    [HttpPost("auth/company")]
    public async Task<AuthResult> EnterpriseAuthAsync(EnterpriseAuthInput input)
    {
        // Same override as the personal route: the current user's Id is preferred, and the tenant
        // is taken from the current context.
        input.UserId = CurrentUser.Id ?? input.UserId;
        input.TenantId = CurrentTenant.Id;
        return await _orchestrator.EnterpriseAuthAsync(input);
    }

    /// <summary>
    /// 商城端-意愿确认发起接口
    /// </summary>
    [HttpPost("auth/intent")]
    public async Task<IntentAuthResult> IntentAuthAsync(IntentAuthInput input)
    {
        var userId = CurrentUser.Id ?? throw new UserFriendlyException("未登录", logLevel: Microsoft.Extensions.Logging.LogLevel.Warning);

        // A null mobile is sent as an empty string; name, ID number and return URL pass through as
        // they are, possibly null.
        return await _orchestrator.IntentAuthAsync(
            userId,
            CurrentTenant.Id,
            input.Mobile ?? string.Empty,
            input.Name,
            input.IdNo,
            input.ReturnUrl);
    }

    /// <summary>
    /// 商城端-意愿确认结果校验接口
    /// </summary>
    [HttpPost("auth/intent/result")]
    public async Task<IntentAuthResult> IntentAuthResultAsync(IntentResultInput input)
    {
        // The reply echoes the OrderId from the request, not one from the orchestrator, and copies
        // only the success flag and the message.
        var authResult = await _orchestrator.ValidateIntentResultAsync(input.OrderId);
        return new IntentAuthResult
        {
            Success = authResult.Success,
            OrderId = input.OrderId,
            Message = authResult.Message,
        };
    }

    /// <summary>
    /// 商城端-合同预览接口
    /// 生成并返回合同PDF预览
    /// </summary>
    [HttpPost("contract/preview")]
    public async Task<byte[]> ContractPreviewAsync(ContractPreviewInput input)
    {
        // The orchestrator's byte array is returned as the action result; TemplateId is required
        // here but optional on contract/sign.
        return await _orchestrator.BuildContractPreviewAsync(
            input.TemplateId,
            input.DecorationJson,
            new Dictionary<string, string>());
    }

    /// <summary>
    /// 商城端-合同签署接口
    /// </summary>
    [HttpPost("contract/sign")]
    public async Task<SignResult> ContractSignAsync(ContractSignMallInput input)
    {
        var userId = CurrentUser.Id ?? throw new UserFriendlyException("未登录", logLevel: Microsoft.Extensions.Logging.LogLevel.Warning);

        // The client IP is the connection's direct peer address and is null when the server cannot
        // determine it.
        return await _orchestrator.ExecuteFullSignFlowAsync(
            userId,
            CurrentTenant.Id,
            input.ContractName,
            input.TemplateId,
            input.SignImage,
            clientIp: HttpContext.Connection.RemoteIpAddress?.ToString());
    }

    /// <summary>
    /// 商城端-查询合同签署记录列表（含签署状态、文件URL）
    /// </summary>
    [HttpPost("contract/list")]
    public async Task<Volo.Abp.Application.Dtos.PagedResultDto<MallSignRecordDto>> ContractListAsync(MallPagedInput input)
    {
        var userId = CurrentUser.Id ?? throw new UserFriendlyException("未登录", logLevel: Microsoft.Extensions.Logging.LogLevel.Warning);

        // Rows are limited to the current user and tenant before counting, so TotalCount covers
        // all of that user's records, not just the page.
        var query = (await _signRecordRepo.GetQueryableAsync())
            .Where(r => r.UserId == userId && r.TenantId == CurrentTenant.Id);

        // Count and ToList run as two separate queries over the same filter.
        var totalCount = query.Count();
        // Paging starts at 1: PageIndex 3 with PageSize 20 skips 40 rows and returns rows 41 to
        // 60, newest CreationTime first.
        var items = query
            .OrderByDescending(x => x.CreationTime)
            .Skip((input.PageIndex - 1) * input.PageSize)
            .Take(input.PageSize)
            .Select(r => new MallSignRecordDto
            {
                Id = r.Id,
                ContractSignName = r.ContractSignName,
                ContractSignFileUrl = r.ContractSignFileUrl,
                ContractSignStatus = r.ContractSignStatus,
                ContractSignCompleteTime = r.ContractSignCompleteTime,
                GmtCreate = r.CreationTime,
            })
            .ToList();

        return new Volo.Abp.Application.Dtos.PagedResultDto<MallSignRecordDto>
        {
            TotalCount = totalCount,
            Items = items,
        };
    }

    /// <summary>
    /// 商城端-查询合同签署详情（含完整签署信息）
    /// </summary>
    [HttpPost("contract/detail")]
    public async Task<MallSignRecordDto> ContractDetailAsync(IdGuidInput input)
    {
        var userId = CurrentUser.Id ?? throw new UserFriendlyException("未登录", logLevel: Microsoft.Extensions.Logging.LogLevel.Warning);

        // Matching on Id, user and tenant together means another user's record ID fails exactly
        // like a missing one, with EntityNotFoundException.
        var record = (await _signRecordRepo.GetQueryableAsync())
            .FirstOrDefault(r => r.Id == input.Id && r.UserId == userId && r.TenantId == CurrentTenant.Id)
            ?? throw new Volo.Abp.Domain.Entities.EntityNotFoundException(typeof(Domain.Entities.FxqUserSignRecord), input.Id);
        return new MallSignRecordDto
        {
            Id = record.Id,
            ContractSignName = record.ContractSignName,
            ContractSignFileUrl = record.ContractSignFileUrl,
            ContractSignStatus = record.ContractSignStatus,
            ContractSignCompleteTime = record.ContractSignCompleteTime,
            ContractSignFileName = record.ContractSignFileName,
            ContractSignContent = record.ContractSignContent,
            ContractSignTradeNo = record.ContractSignTradeNo,
            ContractSignFailReason = record.ContractSignFailReason,
            GmtCreate = record.CreationTime,
        };
    }

    /// <summary>
    /// 商城端-查询签署总记录（含认证状态汇总）
    /// </summary>
    [HttpPost("sign/main/detail")]
    public async Task<MallSignMainDto> SignMainDetailAsync()
    {
        var userId = CurrentUser.Id ?? throw new UserFriendlyException("未登录", logLevel: Microsoft.Extensions.Logging.LogLevel.Warning);

        // One main record per user and tenant is read; when none exists, sign/init has not run
        // yet, and a friendly error asks the user to initialise first.
        var main = (await _signMainRepo.GetQueryableAsync())
            .FirstOrDefault(m => m.UserId == userId && m.TenantId == CurrentTenant.Id);
        if (main == null)
            throw new UserFriendlyException("签署记录不存在，请先初始化");

        return new MallSignMainDto
        {
            Id = main.Id,
            Mobile = main.Mobile,
            AuthRealnameType = main.AuthRealnameType,
            AuthRealnameStatus = main.AuthRealnameStatus,
            AuthRealnameCompleteTime = main.AuthRealnameCompleteTime,
            AuthRealnameFailReason = main.AuthRealnameFailReason,
            AuthIntentType = main.AuthIntentType,
            AuthIntentStatus = main.AuthIntentStatus,
            AuthIntentCompleteTime = main.AuthIntentCompleteTime,
            AuthIntentFailReason = main.AuthIntentFailReason,
            ContractSignStatus = main.ContractSignStatus,
            ContractSignCompleteTime = main.ContractSignCompleteTime,
            OpIsExempted = main.OpIsExempted,
            OpExemptReason = main.OpExemptReason,
        };
    }

    /// <summary>
    /// 商城端-查询认证记录详情
    /// </summary>
    [HttpPost("auth/record/detail")]
    public async Task<MallAuthRecordDto> AuthRecordDetailAsync(IdGuidInput input)
    {
        var userId = CurrentUser.Id ?? throw new UserFriendlyException("未登录", logLevel: Microsoft.Extensions.Logging.LogLevel.Warning);

        // Same user-and-tenant filter as contract/detail, so only the caller's own authentication
        // records can be read.
        var record = (await _userAuthRepo.GetQueryableAsync())
            .FirstOrDefault(r => r.Id == input.Id && r.UserId == userId && r.TenantId == CurrentTenant.Id)
            ?? throw new Volo.Abp.Domain.Entities.EntityNotFoundException(typeof(Domain.Entities.FxqUserAuthRecord), input.Id);
        return new MallAuthRecordDto
        {
            Id = record.Id,
            AuthType = record.AuthType,
            AuthStatus = record.AuthStatus,
            CommonName = record.CommonName,
            CommonIdCardNo = record.CommonIdCardNo,
            CommonMobile = record.CommonMobile,
            FailReason = record.FailReason,
            GmtCreate = record.CreationTime,
        };
    }

    /// <summary>
    /// 商城端-流程配置查询 (获取各签署项配置参数)
    /// </summary>
    [HttpPost("flow/config/detail")]
    public async Task<Dictionary<string, string?>> FlowConfigDetailAsync()
    {
        // Values are returned as raw strings, not parsed. A ForceRealName setting of "yes" shows
        // here as "yes", while sign/init reports true because GetSettingBoolAsync falls back to
        // the default. TemplateId has no fallback and may be null.
        return new Dictionary<string, string?>
        {
            ["TemplateId"] = await _settingManager.GetOrNullGlobalAsync("EContract.SignFlow.TemplateId"),
            ["PersonalAuthType"] = await _settingManager.GetOrNullGlobalAsync("EContract.SignFlow.PersonalAuthType") ?? "2",
            ["EnterpriseAuthType"] = await _settingManager.GetOrNullGlobalAsync("EContract.SignFlow.EnterpriseAuthType") ?? "1",
            ["IntentAuthType"] = await _settingManager.GetOrNullGlobalAsync("EContract.SignFlow.IntentAuthType") ?? "1",
            ["SignTarget"] = await _settingManager.GetOrNullGlobalAsync("EContract.SignFlow.SignTarget") ?? "1",
            ["ContractExpireDays"] = await _settingManager.GetOrNullGlobalAsync("EContract.SignFlow.ContractExpireDays") ?? "7",
            ["RealNameExpireDays"] = await _settingManager.GetOrNullGlobalAsync("EContract.SignFlow.RealNameExpireDays") ?? "30",
            ["ForceRealName"] = await _settingManager.GetOrNullGlobalAsync("EContract.SignFlow.ForceRealName") ?? "true",
            ["ForceSignContract"] = await _settingManager.GetOrNullGlobalAsync("EContract.SignFlow.ForceSignContract") ?? "false",
            ["MaxRetryTimes"] = await _settingManager.GetOrNullGlobalAsync("EContract.SignFlow.MaxRetryTimes") ?? "3",
            ["RetryCooldownMin"] = await _settingManager.GetOrNullGlobalAsync("EContract.SignFlow.RetryCooldownMin") ?? "60",
        };
    }

    /// <summary>
    /// bool.TryParse accepts "true" or "false" in any letter case; a missing or unparsable value
    /// gives the default, so "1" yields defaultValue.
    /// </summary>
    private async Task<bool> GetSettingBoolAsync(string key, bool defaultValue)
    {
        var val = await _settingManager.GetOrNullGlobalAsync(key);
        return bool.TryParse(val, out var b) ? b : defaultValue;
    }
}

// ─── DTO 定义 ─────────────────────────────────────────────

public class SignInitResult
{
    /// <summary>
    /// Returned by sign/init: the main record's Id and its three status codes, plus the two flow
    /// flags from settings.
    /// </summary>
    public Guid SignMainId { get; set; }
    public int AuthRealnameStatus { get; set; }
    public int AuthIntentStatus { get; set; }
    public int ContractSignStatus { get; set; }
    public bool ForceRealName { get; set; }
    public bool ForceSignContract { get; set; }
}

/// <summary>
/// Body of auth/intent; the user comes from the login, not from this input.
/// </summary>
public class IntentAuthInput
{
    /// <summary>意愿确认方式，默认为1</summary>
    public int IntentType { get; set; } = 1;
    public string? Mobile { get; set; }
    public string? Name { get; set; }
    public string? IdNo { get; set; }
    public string? ReturnUrl { get; set; }
}

public class IntentResultInput
{
    /// <summary>
    /// Passed to ValidateIntentResultAsync and echoed back unchanged in the reply.
    /// </summary>
    public string? OrderId { get; set; }
}

public class ContractPreviewInput
{
    /// <summary>
    /// Non-nullable here, unlike the TemplateId on ContractSignMallInput.
    /// </summary>
    public Guid TemplateId { get; set; }
    public string? DecorationJson { get; set; }
}

public class ContractSignMallInput
{
    /// <summary>
    /// Nullable, so contract/sign can be called without a template; the orchestrator receives the
    /// null as it is.
    /// </summary>
    public Guid? TemplateId { get; set; }
    public string? ContractName { get; set; }
    public string? SignImage { get; set; }
}

public class MallPagedInput
{
    /// <summary>
    /// Page numbers start at 1; the defaults give the first 20 rows.
    /// </summary>
    public int PageIndex { get; set; } = 1;
    public int PageSize { get; set; } = 20;
}

public class IdGuidInput
{
    /// <summary>
    /// Record Id looked up only within the caller's own user and tenant.
    /// </summary>
    public Guid Id { get; set; }
}

public class MallSignRecordDto
{
    /// <summary>
    /// contract/list fills Id, name, file URL, status, completion time and GmtCreate;
    /// contract/detail fills every property.
    /// </summary>
    public Guid Id { get; set; }
    public string? ContractSignName { get; set; }
    public string? ContractSignFileUrl { get; set; }
    public string? ContractSignFileName { get; set; }
    public string? ContractSignContent { get; set; }
    public string? ContractSignTradeNo { get; set; }
    public string? ContractSignFailReason { get; set; }
    public int ContractSignStatus { get; set; }
    public DateTime? ContractSignCompleteTime { get; set; }
    /// <summary>
    /// Taken from the entity's CreationTime.
    /// </summary>
    public DateTime GmtCreate { get; set; }
}

public class MallSignMainDto
{
    /// <summary>
    /// Flat copy of the main record's fields, returned by sign/main/detail.
    /// </summary>
    public Guid Id { get; set; }
    public string? Mobile { get; set; }
    public int AuthRealnameType { get; set; }
    public int AuthRealnameStatus { get; set; }
    public DateTime? AuthRealnameCompleteTime { get; set; }
    public string? AuthRealnameFailReason { get; set; }
    public int AuthIntentType { get; set; }
    public int AuthIntentStatus { get; set; }
    public DateTime? AuthIntentCompleteTime { get; set; }
    public string? AuthIntentFailReason { get; set; }
    public int ContractSignStatus { get; set; }
    public DateTime? ContractSignCompleteTime { get; set; }
    /// <summary>
    /// The exemption flag and reason are copied as stored; this controller never sets them.
    /// </summary>
    public bool OpIsExempted { get; set; }
    public string? OpExemptReason { get; set; }
}

public class MallAuthRecordDto
{
    /// <summary>
    /// Copy of one authentication record, including the name, ID card number and mobile stored on
    /// it.
    /// </summary>
    public Guid Id { get; set; }
    public int AuthType { get; set; }
    public int AuthStatus { get; set; }
    public string? CommonName { get; set; }
    public string? CommonIdCardNo { get; set; }
    public string? CommonMobile { get; set; }
    public string? FailReason { get; set; }
    /// <summary>
    /// Taken from the entity's CreationTime.
    /// </summary>
    public DateTime GmtCreate { get; set; }
}

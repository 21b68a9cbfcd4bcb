/*
 * Serves an authorized admin HTTP API under api/fxq for an electronic-contract provider, covering
 * global settings, enterprise authentication, seals, templates, sign-flow options and per-user
 * signing records. Seal and template actions pass their input straight to the injected providers
 * and return what those providers give back. Enterprise saving calls the auth provider first and
 * then stores an FxqEnterpriseAuthRecord built from the request and the result. Settings go
 * through ISettingManager as global values, and flow options are kept under the
 * EContract.SignFlow. prefix and read back with fixed defaults. Record actions page, exempt or
 * delete FxqUserSignMain rows and touch the related auth or sign record repositories.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.AspNetCore.Mvc;
using Volo.Abp.Application.Dtos;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.SettingManagement;
using Garvedex.AiShop.EContract.Abstractions.Contracts.Providers;
using Garvedex.AiShop.EContract.Abstractions.Contracts.Models;
using Garvedex.AiShop.EContract.Abstractions.Enums;
using Garvedex.AiShop.EContract.FangXinQian.Domain.Entities;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace Garvedex.AiShop.EContract.FangXinQian.HttpApi.Controllers;

/// <summary>
/// Every action is a POST and needs an authenticated user, and most actions also require a named
/// permission policy.
/// </summary>
[Route("api/fxq")]
[Authorize]
public class FangXinQianAdminController : AbpController
{
    private readonly ISettingManager _settingManager;
    private readonly IRepository<FxqEnterpriseAuthRecord, Guid> _enterpriseRepo;
    private readonly IRepository<FxqUserSignMain, Guid> _signMainRepo;
    private readonly IRepository<FxqUserSignRecord, Guid> _signRecordRepo;
    private readonly IRepository<FxqUserAuthRecord, Guid> _userAuthRepo;
    private readonly IRepository<FxqUserWillRecord, Guid> _willRecordRepo;
    private readonly IAuthProvider _authProvider;
    private readonly ITemplateProvider _templateProvider;
    private readonly ISealProvider _sealProvider;
    private readonly ILogger<FangXinQianAdminController> _logger;

    public FangXinQianAdminController(
        ISettingManager settingManager,
        IRepository<FxqEnterpriseAuthRecord, Guid> enterpriseRepo,
        IRepository<FxqUserSignMain, Guid> signMainRepo,
        IRepository<FxqUserSignRecord, Guid> signRecordRepo,
        IRepository<FxqUserAuthRecord, Guid> userAuthRepo,
        IRepository<FxqUserWillRecord, Guid> willRecordRepo,
        IAuthProvider authProvider,
        ITemplateProvider templateProvider,
        ISealProvider sealProvider,
        ILogger<FangXinQianAdminController> logger)
    {
        _settingManager = settingManager;
        _enterpriseRepo = enterpriseRepo;
        _signMainRepo = signMainRepo;
        _signRecordRepo = signRecordRepo;
        _userAuthRepo = userAuthRepo;
        _willRecordRepo = willRecordRepo;
        _authProvider = authProvider;
        _templateProvider = templateProvider;
        _sealProvider = sealProvider;
        _logger = logger;
    }

    /// <summary>
    /// These are the prefixes config/save accepts. The first two end in a dot, so a key passes only
    /// if it sits inside that group. The third has no dot, so it matches that exact key and any key
    /// that merely starts with it.
    /// </summary>
    private static readonly string[] ConfigKeyPrefixes = {
        "EContract.FangXinQian.", "EContract.SignFlow.", "EContract.DefaultProvider"
    };

    [HttpPost("config/save")]
    [Authorize("Platform.EContract.ProviderConfig.Create")]
    public async Task SaveConfigAsync(Dictionary<string, string> settings)
    {
        foreach (var kvp in settings)
        {
            // Matching ignores case, so "econtract.fangxinqian.AppId" passes while
            // "Abp.Localization.Lang" is logged and skipped. A skipped key does not stop the
            // remaining keys from being saved.
            if (!ConfigKeyPrefixes.Any(p => kvp.Key.StartsWith(p, StringComparison.OrdinalIgnoreCase)))
            {
                _logger.LogWarning("FXQ config save rejected: invalid key prefix '{Key}'", kvp.Key);
                continue;
            }
            // Settings are written one call per key, so if a later write throws, the keys already
            // written stay written.
            await _settingManager.SetGlobalAsync(kvp.Key, kvp.Value);
        }
        _logger.LogInformation("FXQ config saved: keys={Keys}", string.Join(",", settings.Keys));
    }

    [HttpPost("enterprise/save")]
    [Authorize("Platform.EContract.ProviderConfig.Create")]
    public async Task<FxqEnterpriseAuthRecord> SaveEnterpriseAsync(SaveEnterpriseInput input)
    {
        // OutTradeNo is a fresh Guid in "N" format, which is 32 hex digits with no hyphens. Each
        // call therefore sends the provider a new trade number, even for the same enterprise.
        var authInput = new EnterpriseAuthInput
        {
            OutTradeNo = Guid.NewGuid().ToString("N"),
            EnterpriseName = input.EnterpriseName,
            CreditCode = input.CreditCode,
            LegalPersonName = input.LegalPersonName,
            LegalPersonIdCard = input.LegalPersonIdCard,
            ContactMobile = input.ContactMobile,
            AuthType = input.AuthType
        };

        var result = await _authProvider.AuthenticateEnterpriseAsync(authInput);

        // The record is inserted whatever status comes back, so failed attempts are kept too.
        // Enums are stored as their integer values, UserId falls back to Guid.Empty when the
        // caller has no id, and FailReason is filled only when the status is Failed.
        var record = new FxqEnterpriseAuthRecord
        {
            TenantId = CurrentTenant.Id,
            UserId = CurrentUser.Id ?? Guid.Empty,
            AuthType = (int)input.AuthType,
            AuthStatus = (int)result.Status,
            EntName = input.EnterpriseName,
            EntCreditCode = input.CreditCode,
            EntLegalPerson = input.LegalPersonName,
            EntLegalCertNo = input.LegalPersonIdCard,
            Mobile = input.ContactMobile,
            FailReason = result.Status == AuthStatus.Failed ? result.Message : null
        };

        return await _enterpriseRepo.InsertAsync(record);
    }

    [HttpPost("enterprise/list")]
    [Authorize("Platform.EContract.ProviderConfig.View")]
    public async Task<PagedResultDto<FxqEnterpriseAuthRecord>> GetEnterpriseListAsync(PagedInput input)
    {
        // Count runs on the whole set before paging, so TotalCount covers every record. For
        // example, PageIndex 3 with PageSize 20 skips 40 rows and returns rows 41 to 60, newest
        // first.
        var queryable = await _enterpriseRepo.GetQueryableAsync();
        var total = queryable.Count();
        var items = queryable.OrderByDescending(x => x.CreationTime).Skip((input.PageIndex - 1) * input.PageSize).Take(input.PageSize).ToList();

        return new PagedResultDto<FxqEnterpriseAuthRecord> { TotalCount = total, Items = items };
    }

    [HttpPost("enterprise/detail")]
    [Authorize("Platform.EContract.ProviderConfig.View")]
    public async Task<FxqEnterpriseAuthRecord?> GetEnterpriseDetailAsync(IdInput input)
    {
        // ABP's GetAsync throws when no entity has this id, so a missing id comes back as an error
        // rather than a null result.
        return await _enterpriseRepo.GetAsync(input.Id);
    }

    [HttpPost("enterprise/delete")]
    [Authorize("Platform.EContract.ProviderConfig.Delete")]
    public async Task DeleteEnterpriseAsync(IdInput input)
    {
        // Only the stored record is removed here; the auth provider is not called.
        await _enterpriseRepo.DeleteAsync(input.Id);
    }

    // ==================== 印章管理 ====================

    [HttpPost("seal/save")]
    [Authorize("Platform.EContract.ProviderConfig.Create")]
    public async Task<SealResult> SaveSealAsync(SealCreateInput input)
    {
        // A SealType of 2 creates an enterprise seal; every other value, including 0 or an unknown
        // number, creates a personal seal.
        if (input.SealType == 2)
            return await _sealProvider.CreateEnterpriseSealAsync(input);
        return await _sealProvider.CreatePersonalSealAsync(input);
    }

    [HttpPost("seal/list")]
    [Authorize("Platform.EContract.ProviderConfig.View")]
    public async Task<SealListResult> GetSealListAsync(SealQueryInput input)
    {
        // The query goes through unchanged, so any filtering and paging happen inside the seal
        // provider.
        return await _sealProvider.GetListAsync(input);
    }

    // ==================== 模板管理 ====================

    [HttpPost("template/upload")]
    [Authorize("Platform.EContract.Template.Create")]
    public async Task<TemplateResult> UploadTemplateAsync(TemplateCreateInput input)
    {
        // The template actions are thin pass-throughs, and each provider result becomes the
        // response as is.
        return await _templateProvider.UploadAndCreateAsync(input);
    }

    [HttpPost("template/save")]
    [Authorize("Platform.EContract.Template.Update")]
    public async Task<TemplateResult> SaveTemplateAsync(TemplateSaveInput input)
    {
        return await _templateProvider.SaveDecorationAsync(input);
    }

    [HttpPost("template/preview")]
    [Authorize("Platform.EContract.Template.View")]
    public async Task<byte[]> PreviewTemplateAsync(PreviewInput input)
    {
        // The template id and the caller's decoration JSON both go to the provider, and the byte
        // array it returns is sent back as the response body.
        return await _templateProvider.GeneratePreviewAsync(input.TemplateId, input.DecorationJson);
    }

    [HttpPost("template/list")]
    [Authorize("Platform.EContract.Template.View")]
    public async Task<TemplateListResult> GetTemplateListAsync(TemplateQueryInput input)
    {
        return await _templateProvider.GetListAsync(input);
    }

    [HttpPost("template/detail")]
    [Authorize("Platform.EContract.Template.View")]
    public async Task<TemplateDetailResult> GetTemplateDetailAsync(TemplateDetailInput input)
    {
        return await _templateProvider.GetDetailAsync(input.TemplateId);
    }

    [HttpPost("template/delete")]
    [Authorize("Platform.EContract.Template.Delete")]
    public async Task<bool> DeleteTemplateAsync(TemplateDeleteInput input)
    {
        return await _templateProvider.DeleteAsync(input.TemplateId);
    }

    // ==================== 签署流程配置 ====================

    [HttpPost("flow/save")]
    [Authorize("Platform.EContract.Sign.Create")]
    public async Task SaveFlowConfigAsync(Dictionary<string, string> settings)
    {
        foreach (var kvp in settings)
        {
            // Clients send short keys. For example, "TemplateId" is stored as
            // "EContract.SignFlow.TemplateId", which is the name flow/list reads back. Values are
            // stored as the given strings, with no parsing.
            await _settingManager.SetGlobalAsync($"EContract.SignFlow.{kvp.Key}", kvp.Value);
        }
        _logger.LogInformation("FXQ flow config saved: keys={Keys}", string.Join(",", settings.Keys));
    }

    [HttpPost("flow/list")]
    [Authorize("Platform.EContract.Sign.View")]
    public async Task<Dictionary<string, string>> GetFlowConfigListAsync()
    {
        // Each of the eleven options is read separately, and an unset option gets the default
        // shown, so ContractExpireDays reads "7" until it is saved. Keys saved through flow/save
        // that are not in this list are stored but never returned here.
        return new Dictionary<string, string>
        {
            ["TemplateId"] = await _settingManager.GetOrNullGlobalAsync("EContract.SignFlow.TemplateId") ?? "",
            ["PersonalAuthType"] = await _settingManager.GetOrNullGlobalAsync("EContract.SignFlow.PersonalAuthType") ?? "1",
            ["EnterpriseAuthType"] = await _settingManager.GetOrNullGlobalAsync("EContract.SignFlow.EnterpriseAuthType") ?? "1",
            ["IntentAuthType"] = await _settingManager.GetOrNullGlobalAsync("EContract.SignFlow.IntentAuthType") ?? "1",
            ["SignTarget"] = await _settingManager.GetOrNullGlobalAsync("EContract.SignFlow.SignTarget") ?? "1",
            ["ContractExpireDays"] = await _settingManager.GetOrNullGlobalAsync("EContract.SignFlow.ContractExpireDays") ?? "7",
            ["RealNameExpireDays"] = await _settingManager.GetOrNullGlobalAsync("EContract.SignFlow.RealNameExpireDays") ?? "30",
            ["ForceRealName"] = await _settingManager.GetOrNullGlobalAsync("EContract.SignFlow.ForceRealName") ?? "true",
            ["ForceSignContract"] = await _settingManager.GetOrNullGlobalAsync("EContract.SignFlow.ForceSignContract") ?? "false",
            ["MaxRetryTimes"] = await _settingManager.GetOrNullGlobalAsync("EContract.SignFlow.MaxRetryTimes") ?? "3",
            ["RetryCooldownMin"] = await _settingManager.GetOrNullGlobalAsync("EContract.SignFlow.RetryCooldownMin") ?? "60"
        };
    }

    [HttpPost("record/list")]
    [Authorize("Platform.EContract.Sign.View")]
    public async Task<SignRecordListResult> GetRecordListAsync(SignRecordQueryInput input)
    {
        var queryable = await _signMainRepo.GetQueryableAsync();

        // Each filter applies only when its value is supplied, and when both are given they
        // combine as AND.
        if (input.AuthRealnameStatus.HasValue)
            queryable = queryable.Where(m => m.AuthRealnameStatus == input.AuthRealnameStatus.Value);
        if (input.ContractSignStatus.HasValue)
            queryable = queryable.Where(m => m.ContractSignStatus == input.ContractSignStatus.Value);

        var total = queryable.Count();
        var items = queryable
            .OrderByDescending(x => x.CreationTime)
            .Skip((input.PageIndex - 1) * input.PageSize)
            .Take(input.PageSize)
            .ToList();

        // Entities are projected to SignRecordItem so only these fields leave the API, with
        // CreationTime exposed as GmtCreate.
        return new SignRecordListResult
        {
            TotalCount = total,
            Items = items.Select(m => new SignRecordItem
            {
                Id = m.Id,
                UserId = m.UserId,
                Mobile = m.Mobile,
                AuthRealnameStatus = m.AuthRealnameStatus,
                AuthIntentStatus = m.AuthIntentStatus,
                ContractSignStatus = m.ContractSignStatus,
                OpIsExempted = m.OpIsExempted,
                GmtCreate = m.CreationTime
            }).ToList()
        };
    }

    [HttpPost("record/exempt")]
    [Authorize("Platform.EContract.Sign.Create")]
    public async Task ExemptRecordAsync(ExemptInput input)
    {
        // GetAsync throws for an unknown id, so nothing is changed in that case.
        var main = await _signMainRepo.GetAsync(input.SignMainId);
        // A single timestamp is shared by the main row and its child records so their exemption
        // times match.
        var now = DateTime.UtcNow;

        // Each flag replaces only its own status with Exempted, and an unset flag keeps the
        // current value. OpIsExempted and the reason, operator and time are set even when all
        // three flags are false.
        main.AuthRealnameStatus = input.ExemptAuthRealname ? (int)AuthStatus.Exempted : main.AuthRealnameStatus;
        main.AuthIntentStatus = input.ExemptAuthIntent ? (int)AuthStatus.Exempted : main.AuthIntentStatus;
        main.ContractSignStatus = input.ExemptContractSign ? (int)SignStatus.Exempted : main.ContractSignStatus;
        main.OpIsExempted = true;
        main.OpExemptReason = input.Reason;
        main.OpExemptOperator = CurrentUser.UserName;
        main.OpExemptTime = now;

        await _signMainRepo.UpdateAsync(main);

        // 记录免签子记录
        if (input.ExemptAuthRealname)
        {
            // Only the real-name exemption cascades to child rows. It picks every auth record with
            // the user's UserId, not only those linked to this sign main. The intent and
            // contract-sign exemptions change only the main row.
            var authRecords = await _userAuthRepo.GetListAsync(r => r.UserId == main.UserId);
            foreach (var r in authRecords)
            {
                r.AuthStatus = (int)AuthStatus.Exempted;
                r.OpIsExempted = true;
                r.OpExemptReason = input.Reason;
                r.OpExemptTime = now;
                await _userAuthRepo.UpdateAsync(r);
            }
        }

        _logger.LogInformation("FXQ record exempted: signMainId={Id}, by={Operator}", input.SignMainId, CurrentUser.UserName);
    }

    [HttpPost("record/delete")]
    [Authorize("Platform.EContract.Sign.Revoke")]
    public async Task DeleteRecordAsync(DeleteRecordInput input)
    {
        // The main row is loaded to check that it exists, because GetAsync throws for an unknown
        // id before anything is deleted.
        var main = await _signMainRepo.GetAsync(input.SignMainId);

        // 删除签署记录
        var signRecords = await _signRecordRepo.GetListAsync(r => r.SignMainId == input.SignMainId);
        // Child sign records are deleted one by one before the main row, so none is left pointing
        // at a removed SignMainId.
        foreach (var r in signRecords)
            await _signRecordRepo.DeleteAsync(r.Id);

        // 删除主记录
        await _signMainRepo.DeleteAsync(input.SignMainId);

        _logger.LogInformation("FXQ record deleted: signMainId={Id}, by={Operator}", input.SignMainId, CurrentUser.UserName);
    }
}

/// <summary>
/// AuthType falls back to BankAccount when the request leaves it out.
/// </summary>
public class SaveEnterpriseInput
{
    public string EnterpriseName { get; set; }
    public string CreditCode { get; set; }
    public string LegalPersonName { get; set; }
    public string LegalPersonIdCard { get; set; }
    public string ContactMobile { get; set; }
    public EnterpriseAuthType AuthType { get; set; } = EnterpriseAuthType.BankAccount;
}

public class PagedInput
{
    /// <summary>
    /// Pages are numbered from 1, and the defaults give the first page of 20 rows.
    /// </summary>
    public int PageIndex { get; set; } = 1;
    public int PageSize { get; set; } = 20;
}

/// <summary>
/// Wraps a single id in a request body, since every action here is a POST.
/// </summary>
public class IdInput
{
    public Guid Id { get; set; }
}

/// <summary>
/// Carries the template id and the decoration JSON that the preview is generated from.
/// </summary>
public class PreviewInput
{
    public Guid TemplateId { get; set; }
    public string DecorationJson { get; set; }
}

/*
 * Plain request and response shapes that hold no logic. They cover listing sign main records page
 * by page with optional status filters, exempting a record from individual flow steps, and
 * deleting a record by its main ID.
 */
using Volo.Abp;
using Volo.Abp.SettingManagement;
using Microsoft.AspNetCore.Mvc;
using Garvedex.AiShop.EContract.Abstractions.Enums;

namespace Garvedex.AiShop.EContract.FangXinQian.HttpApi.Controllers;

// ─── 签署记录查询 ────────────────────────────────────────────────────

/// <summary>签署记录查询入参</summary>
public class SignRecordQueryInput
{
    /// <summary>
    /// Page numbers start at 1, with 20 rows per page by default; the two nullable status fields
    /// can be left unset.
    /// </summary>
    public int PageIndex { get; set; } = 1;
    public int PageSize { get; set; } = 20;
    public int? AuthRealnameStatus { get; set; }
    public int? ContractSignStatus { get; set; }
}

/// <summary>签署记录列表项</summary>
public class SignRecordItem
{
    public Guid Id { get; set; }
    public Guid UserId { get; set; }
    public string? Mobile { get; set; }
    public int AuthRealnameStatus { get; set; }
    public int AuthIntentStatus { get; set; }
    public int ContractSignStatus { get; set; }
    public bool OpIsExempted { get; set; }
    public DateTime GmtCreate { get; set; }
}

/// <summary>签署记录列表结果</summary>
public class SignRecordListResult
{
    public List<SignRecordItem> Items { get; set; }
    public long TotalCount { get; set; }
}

/// <summary>豁免入参</summary>
public class ExemptInput
{
    /// <summary>
    /// Each exemption flag is independent, so one request may exempt any combination of the three
    /// steps.
    /// </summary>
    public Guid SignMainId { get; set; }
    /// <summary>是否豁免实名认证</summary>
    public bool ExemptAuthRealname { get; set; }
    /// <summary>是否豁免意愿确认</summary>
    public bool ExemptAuthIntent { get; set; }
    /// <summary>是否豁免合同签署</summary>
    public bool ExemptContractSign { get; set; }
    public string? Reason { get; set; }
}

/// <summary>删除记录入参</summary>
public class DeleteRecordInput
{
    public Guid SignMainId { get; set; }
}

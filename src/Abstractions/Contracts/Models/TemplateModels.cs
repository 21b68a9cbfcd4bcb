/*
 * Shapes for contract templates handled by ITemplateProvider. A file is uploaded with
 * TemplateCreateInput, and later decoration and signing configuration is saved with
 * TemplateSaveInput against the returned TemplateId. TemplateQueryInput filters and pages the
 * list, the detail and delete inputs each wrap one id, and TemplateDetailResult brings the stored
 * configuration back.
 */
namespace Garvedex.AiShop.EContract.Abstractions.Contracts.Models;

/// <summary>模板上传入参</summary>
public class TemplateCreateInput
{
    public Guid? TenantId { get; set; }
    public string FileName { get; set; }
    /// <summary>文件类型：1-PDF；2-Word；3-图片</summary>
    public int MetaType { get; set; } = 1;
    public byte[] FileBytes { get; set; }
    public string BizLine { get; set; }
    /// <summary>
    /// Optional; BizLine and SignType are plain strings, so no value set is enforced here.
    /// </summary>
    public long? CategoryId { get; set; }
    public string SignType { get; set; }
    public string Remark { get; set; }
}

/// <summary>模板装修保存入参</summary>
public class TemplateSaveInput
{
    public Guid TemplateId { get; set; }
    public string TemplateName { get; set; }
    /// <summary>
    /// These Deco* and Sign* configs are plain strings, so these types fix no format for them.
    /// </summary>
    public string DecoPreviewConfig { get; set; }
    public string DecoFontFamily { get; set; }
    public string DecoFontColor { get; set; }
    public string SignRegionConfig { get; set; }
    public string SignKeywordConfig { get; set; }
    public string SignConfig { get; set; }
    /// <summary>
    /// AuditStatus and IsEnabled are nullable here but plain in TemplateDetailResult. A save can
    /// therefore leave them unset, while a detail always reports a value.
    /// </summary>
    public int? AuditStatus { get; set; }
    public bool? IsEnabled { get; set; }
    public string Remark { get; set; }
}

/// <summary>模板查询入参</summary>
public class TemplateQueryInput
{
    public string BizLine { get; set; }
    /// <summary>
    /// A null MetaType or AuditStatus, like a null BizLine, leaves that filter unset.
    /// </summary>
    public int? MetaType { get; set; }
    public int? AuditStatus { get; set; }
    /// <summary>
    /// Paging starts at page 1 with 20 items by default, as for seals.
    /// </summary>
    public int PageIndex { get; set; } = 1;
    public int PageSize { get; set; } = 20;
}

/// <summary>模板详情入参</summary>
public class TemplateDetailInput
{
    public Guid TemplateId { get; set; }
}

/// <summary>模板删除入参</summary>
public class TemplateDeleteInput
{
    public Guid TemplateId { get; set; }
}

/// <summary>模板操作结果</summary>
public class TemplateResult
{
    public bool Success { get; set; }
    /// <summary>
    /// Nullable, so a failed operation can return without an id.
    /// </summary>
    public Guid? TemplateId { get; set; }
    public string FileUrl { get; set; }
    public string TemplateName { get; set; }
    public string Message { get; set; }
}

/// <summary>模板列表</summary>
public class TemplateListResult
{
    public List<TemplateDetailResult> Items { get; set; } = new();
    public long TotalCount { get; set; }
}

/// <summary>模板详情</summary>
public class TemplateDetailResult
{
    public Guid Id { get; set; }
    public string TemplateName { get; set; }
    public int MetaType { get; set; }
    /// <summary>
    /// MetaStatus and AuditStatus are separate integer states with no enum tying them to values.
    /// </summary>
    public int MetaStatus { get; set; }
    public string MetaVersion { get; set; }
    public string FileName { get; set; }
    public long FileSize { get; set; }
    public string FileUrl { get; set; }
    public string SignType { get; set; }
    public string DecoPreviewConfig { get; set; }
    public string SignRegionConfig { get; set; }
    public string SignKeywordConfig { get; set; }
    public string SignConfig { get; set; }
    public int AuditStatus { get; set; }
    public string Remark { get; set; }
    public bool IsEnabled { get; set; }
    public DateTime GmtCreate { get; set; }
}

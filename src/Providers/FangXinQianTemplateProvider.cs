/*
 * Adapts the shared template contract to the FangXinQian service. Upload sends the file as Base64
 * to a remote contract endpoint and stores the returned string as the FileUrl of a new local
 * FxqTemplate row. Every other operation works only on local tables. Saving decoration writes the
 * same settings onto the template row and onto one FxqTemplateDecoration row per template, and
 * deletion removes that decoration row before the template. Preview downloads the stored FileUrl
 * and passes the bytes and a decoration to FangXinQianPdfBuilder, so it needs a template whose
 * upload returned a non-empty string.
 */
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Garvedex.AiShop.EContract.Abstractions.Contracts.Models;
using Garvedex.AiShop.EContract.Abstractions.Contracts.Providers;
using Garvedex.AiShop.EContract.FangXinQian.Constants;
using Garvedex.AiShop.EContract.FangXinQian.Domain.Entities;
using Garvedex.AiShop.EContract.FangXinQian.Models.Request.Contract;
using Garvedex.AiShop.EContract.FangXinQian.Services;
using Garvedex.AiShop.Tech.Interfaces.Http;
using Garvedex.AiShop.Tech.Models.Pdf;
using Volo.Abp.DependencyInjection;

namespace Garvedex.AiShop.EContract.FangXinQian.Providers;

/// <summary>
/// EContract -> FangXinQian 模板适配器。
///
/// 模板上传调用方信签契约 API；装修保存、列表/详情/删除/预览
/// 基于本地模板表与模板装修表完成。
/// </summary>
public class FangXinQianTemplateProvider : ITemplateProvider, ITransientDependency
{
    /// <summary>
    /// Used only by UploadAndCreateAsync, to post the encoded file to the remote contract API.
    /// </summary>
    private readonly FangXinQianApiClient _apiClient;
    /// <summary>
    /// Used only by GeneratePreviewAsync, to download the stored template file.
    /// </summary>
    private readonly IFlurlHttpService _httpService;
    private readonly Volo.Abp.Domain.Repositories.IRepository<FxqTemplate, Guid> _templateRepo;
    /// <summary>
    /// Decoration rows are looked up by TemplateId, and the code reads or deletes only the first
    /// match.
    /// </summary>
    private readonly Volo.Abp.Domain.Repositories.IRepository<FxqTemplateDecoration, Guid> _decoRepo;
    private readonly FangXinQianPdfBuilder _pdfBuilder;
    private readonly ILogger<FangXinQianTemplateProvider> _logger;

    public FangXinQianTemplateProvider(
        FangXinQianApiClient apiClient,
        IFlurlHttpService httpService,
        Volo.Abp.Domain.Repositories.IRepository<FxqTemplate, Guid> templateRepo,
        Volo.Abp.Domain.Repositories.IRepository<FxqTemplateDecoration, Guid> decoRepo,
        FangXinQianPdfBuilder pdfBuilder,
        ILogger<FangXinQianTemplateProvider> logger)
    {
        _apiClient = apiClient;
        _httpService = httpService;
        _templateRepo = templateRepo;
        _decoRepo = decoRepo;
        _pdfBuilder = pdfBuilder;
        _logger = logger;
    }

    public async Task<TemplateResult> UploadAndCreateAsync(
        TemplateCreateInput input, CancellationToken cancellationToken = default)
    {
        _logger.LogDebug("FXQ template upload: fileName={FileName}, metaType={MetaType}",
            input.FileName, input.MetaType);

        string base64;
        // Encoding has its own try so that a failure, such as null FileBytes, becomes a failed
        // result instead of an exception.
        try
        {
            base64 = Convert.ToBase64String(input.FileBytes);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "FXQ template upload base64 encoding failed");
            return new TemplateResult { Success = false, Message = "文件编码失败" };
        }

        // 按 MetaType 选择上传接口与请求参数
        string endpoint;
        object payload;
        // MetaType picks the upload endpoint, and each sends the Base64 content. 2 uploads a docx
        // and 3 converts an image to PDF. Any other value, including 1 or an unknown type, goes to
        // the PDF endpoint.
        if (input.MetaType == 2)
        {
            endpoint = FangXinQianEndpointConsts.Contract.TemplateDocx;
            payload = new AuxiliaryTemplateDocxReq { Base64 = base64 };
        }
        else if (input.MetaType == 3)
        {
            endpoint = FangXinQianEndpointConsts.Contract.TemplateImg2Pdf;
            payload = new AuxiliaryTemplateImg2PdfReq { Base64 = base64 };
        }
        else
        {
            endpoint = FangXinQianEndpointConsts.Contract.TemplatePdf;
            payload = new AuxiliaryTemplatePdfReq { Base64 = base64 };
        }

        string? templateId;
        try
        {
            // Any exception from the remote call, including cancellation, becomes a failed result
            // that carries the exception message, and no local row is written.
            templateId = await _apiClient.ContractPostAsync<string>(endpoint, payload, cancellationToken);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "FXQ template upload API failed: fileName={FileName}", input.FileName);
            return new TemplateResult { Success = false, Message = ex.Message };
        }

        // The string returned by the upload is kept in FileUrl, and a null return is stored as an
        // empty string, which GeneratePreviewAsync later rejects. FileSize counts the raw file
        // bytes, not the Base64 text.
        var entity = new FxqTemplate
        {
            TenantId = input.TenantId,
            TemplateName = input.FileName,
            MetaType = input.MetaType,
            MetaStatus = 1,
            FileName = input.FileName,
            FileSize = input.FileBytes.Length,
            FileUrl = templateId ?? string.Empty,
            BizLine = input.BizLine,
            CategoryId = input.CategoryId,
            SignType = input.SignType,
            Remark = input.Remark,
        };
        // autoSave writes the row at once so the entity's Id is set for the result. A database
        // failure here is not caught and reaches the caller even though the remote upload already
        // succeeded.
        entity = await _templateRepo.InsertAsync(entity, autoSave: true);

        _logger.LogInformation(
            "FXQ template created: id={Id}, fileName={FileName}",
            entity.Id, input.FileName);

        return new TemplateResult
        {
            Success = true,
            TemplateId = entity.Id,
            FileUrl = entity.FileUrl,
            TemplateName = entity.TemplateName,
            Message = "上传成功",
        };
    }

    public async Task<TemplateResult> SaveDecorationAsync(
        TemplateSaveInput input, CancellationToken cancellationToken = default)
    {
        // ABP's GetAsync throws when no template has this id, so a missing template gives an
        // exception, not a result with Success false.
        var template = await _templateRepo.GetAsync(input.TemplateId, true);

        // A null input field keeps the stored value. TemplateName is also skipped when empty, but
        // the other fields use ??, so an empty string does overwrite them.
        if (!string.IsNullOrEmpty(input.TemplateName)) template.TemplateName = input.TemplateName;
        template.DecoPreviewConfig = input.DecoPreviewConfig ?? template.DecoPreviewConfig;
        template.DecoFontFamily = input.DecoFontFamily ?? template.DecoFontFamily;
        template.DecoFontColor = input.DecoFontColor ?? template.DecoFontColor;
        template.SignRegionConfig = input.SignRegionConfig ?? template.SignRegionConfig;
        template.SignKeywordConfig = input.SignKeywordConfig ?? template.SignKeywordConfig;
        template.SignConfig = input.SignConfig ?? template.SignConfig;
        if (input.AuditStatus.HasValue) template.AuditStatus = input.AuditStatus.Value;
        if (input.IsEnabled.HasValue) template.IsEnabled = input.IsEnabled.Value;
        template.Remark = input.Remark ?? template.Remark;
        // The template is saved before the decoration step, so a failure below leaves these
        // template changes in place.
        await _templateRepo.UpdateAsync(template, autoSave: true);

        var deco = (await _decoRepo.GetQueryableAsync())
            .FirstOrDefault(d => d.TemplateId == template.Id);
        if (deco == null)
        {
            // A new decoration row starts at Version 1, and an existing row keeps its Version,
            // which this method never changes.
            deco = new FxqTemplateDecoration
            {
                TenantId = template.TenantId,
                TemplateId = template.Id,
                Version = 1,
            };
        }
        // The decoration row gets the same input values as the template, with the same rule that
        // null keeps the old value.
        deco.PreviewConfig = input.DecoPreviewConfig ?? deco.PreviewConfig;
        deco.FontFamily = input.DecoFontFamily ?? deco.FontFamily;
        deco.FontColor = input.DecoFontColor ?? deco.FontColor;
        deco.SignRegion = input.SignRegionConfig ?? deco.SignRegion;
        deco.SignKeyword = input.SignKeywordConfig ?? deco.SignKeyword;
        deco.SignConfig = input.SignConfig ?? deco.SignConfig;

        // Insert or update is chosen by Id: a decoration built just above is expected to still
        // have Guid.Empty, while a loaded one has its stored Id.
        if (deco.Id == Guid.Empty)
        {
            await _decoRepo.InsertAsync(deco, autoSave: true);
        }
        else
        {
            await _decoRepo.UpdateAsync(deco, autoSave: true);
        }

        _logger.LogInformation("FXQ template decoration saved: templateId={TemplateId}", template.Id);
        return new TemplateResult
        {
            Success = true,
            TemplateId = template.Id,
            Message = "装修保存成功",
        };
    }

    public async Task<byte[]> GeneratePreviewAsync(
        Guid templateId, string? decorationJson, CancellationToken cancellationToken = default)
    {
        _logger.LogDebug("FXQ template preview: templateId={TemplateId}", templateId);

        // The lookup and the FileUrl check sit outside the try, so their exceptions skip the error
        // log below.
        var template = await _templateRepo.GetAsync(templateId, true);
        if (string.IsNullOrEmpty(template.FileUrl))
            throw new InvalidOperationException("模板文件不存在");

        try
        {
            var sourceBytes = await _httpService.GetBytesAsync(template.FileUrl, 15000, cancellationToken);
            using var ms = new MemoryStream(sourceBytes);

            // Null or empty decorationJson gives a default decoration. The text "null"
            // deserializes to null, which the ?? below also replaces with a default, while
            // malformed JSON throws and is logged and rethrown.
            var deco = !string.IsNullOrEmpty(decorationJson)
                ? JsonSerializer.Deserialize<PdfDecoration>(decorationJson)
                : new PdfDecoration();

            return await _pdfBuilder.BuildPreviewPdfAsync(ms, deco ?? new PdfDecoration(), cancellationToken);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "FXQ template preview failed: templateId={TemplateId}", templateId);
            // A bare throw keeps the original stack trace for the caller.
            throw;
        }
    }

    public async Task<TemplateListResult> GetListAsync(
        TemplateQueryInput input, CancellationToken cancellationToken = default)
    {
        var queryable = await _templateRepo.GetQueryableAsync();

        // Each filter applies only when its input is set, so with none set every template row is
        // counted and paged.
        if (!string.IsNullOrEmpty(input.BizLine))
            queryable = queryable.Where(t => t.BizLine == input.BizLine);
        if (input.MetaType.HasValue)
            queryable = queryable.Where(t => t.MetaType == input.MetaType.Value);
        if (input.AuditStatus.HasValue)
            queryable = queryable.Where(t => t.AuditStatus == input.AuditStatus.Value);

        // Counted after filtering but before paging, so TotalCount covers every match and not just
        // this page.
        var totalCount = queryable.Count();
        // Paging is 1-based and newest first: PageIndex 2 with PageSize 20 skips 20 rows and takes
        // rows 21 to 40. The mapping matches GetDetailAsync, and font family and color are not
        // returned by either method.
        var items = queryable
            .OrderByDescending(t => t.CreationTime)
            .Skip((input.PageIndex - 1) * input.PageSize)
            .Take(input.PageSize)
            .Select(t => new TemplateDetailResult
            {
                Id = t.Id,
                TemplateName = t.TemplateName,
                MetaType = t.MetaType,
                MetaStatus = t.MetaStatus,
                MetaVersion = t.MetaVersion,
                FileName = t.FileName,
                FileSize = t.FileSize,
                FileUrl = t.FileUrl,
                SignType = t.SignType ?? string.Empty,
                DecoPreviewConfig = t.DecoPreviewConfig,
                SignRegionConfig = t.SignRegionConfig,
                SignKeywordConfig = t.SignKeywordConfig,
                SignConfig = t.SignConfig,
                AuditStatus = t.AuditStatus,
                Remark = t.Remark,
                IsEnabled = t.IsEnabled,
                GmtCreate = t.CreationTime,
            })
            .ToList();

        return new TemplateListResult
        {
            Items = items,
            TotalCount = totalCount,
        };
    }

    public async Task<TemplateDetailResult> GetDetailAsync(
        Guid templateId, CancellationToken cancellationToken = default)
    {
        // Throws through ABP's GetAsync when the id does not exist, and a null SignType is
        // returned as an empty string, as in the list.
        var template = await _templateRepo.GetAsync(templateId, true);

        return new TemplateDetailResult
        {
            Id = template.Id,
            TemplateName = template.TemplateName,
            MetaType = template.MetaType,
            MetaStatus = template.MetaStatus,
            MetaVersion = template.MetaVersion,
            FileName = template.FileName,
            FileSize = template.FileSize,
            FileUrl = template.FileUrl,
            SignType = template.SignType ?? string.Empty,
            DecoPreviewConfig = template.DecoPreviewConfig,
            SignRegionConfig = template.SignRegionConfig,
            SignKeywordConfig = template.SignKeywordConfig,
            SignConfig = template.SignConfig,
            AuditStatus = template.AuditStatus,
            Remark = template.Remark,
            IsEnabled = template.IsEnabled,
            GmtCreate = template.CreationTime,
        };
    }

    public async Task<bool> DeleteAsync(Guid templateId, CancellationToken cancellationToken = default)
    {
        // The decoration row is removed first, and only the first one found for this template.
        var deco = (await _decoRepo.GetQueryableAsync())
            .FirstOrDefault(d => d.TemplateId == templateId);
        if (deco != null)
        {
            await _decoRepo.DeleteAsync(deco.Id, autoSave: true);
        }

        await _templateRepo.DeleteAsync(templateId, autoSave: true);

        _logger.LogInformation("FXQ template deleted: templateId={TemplateId}", templateId);
        // Returns true whenever both deletes complete without throwing.
        return true;
    }
}

/*
 * Contract for contract templates. UploadAndCreateAsync stores a file and returns the TemplateId
 * that the save, preview, detail and delete methods take, and GetListAsync pages by filters.
 * GeneratePreviewAsync returns raw bytes and takes optional decoration JSON that may be null.
 */
using Garvedex.AiShop.EContract.Abstractions.Contracts.Models;

namespace Garvedex.AiShop.EContract.Abstractions.Contracts.Providers;

/// <summary>合同模板服务商</summary>
public interface ITemplateProvider
{
    Task<TemplateResult> UploadAndCreateAsync(TemplateCreateInput input, CancellationToken cancellationToken = default);

    Task<TemplateResult> SaveDecorationAsync(TemplateSaveInput input, CancellationToken cancellationToken = default);

    Task<byte[]> GeneratePreviewAsync(Guid templateId, string? decorationJson, CancellationToken cancellationToken = default);

    Task<TemplateListResult> GetListAsync(TemplateQueryInput input, CancellationToken cancellationToken = default);

    Task<TemplateDetailResult> GetDetailAsync(Guid templateId, CancellationToken cancellationToken = default);

    Task<bool> DeleteAsync(Guid templateId, CancellationToken cancellationToken = default);
}

/*
 * Produces contract PDFs from a template stream and a decoration that describes text fields and
 * seals, leaving the rendering to the PDF service in preview or signed mode. For signed output it
 * first downloads any seal image that is given only by URL. BuildContractPdfAsync prepares the
 * decoration from JSON, field values and a seal URL, then follows that signed path.
 */
using Garvedex.AiShop.Tech.Interfaces.Http;
using Garvedex.AiShop.Tech.Interfaces.Pdf;
using Garvedex.AiShop.Tech.Models.Pdf;
using Microsoft.Extensions.Logging;
using System.Text.Json;
using Volo.Abp.DependencyInjection;

namespace Garvedex.AiShop.EContract.FangXinQian.Services;

public class FangXinQianPdfBuilder : ITransientDependency
{
    private readonly IPdfService _pdfService;
    private readonly IFlurlHttpService _httpService;
    private readonly ILogger<FangXinQianPdfBuilder> _logger;

    public FangXinQianPdfBuilder(
        IPdfService pdfService,
        IFlurlHttpService httpService,
        ILogger<FangXinQianPdfBuilder> logger)
    {
        _pdfService = pdfService;
        _httpService = httpService;
        _logger = logger;
    }

    public async Task<byte[]> BuildPreviewPdfAsync(Stream templateStream, PdfDecoration decoration, CancellationToken ct = default)
    {
        return await _pdfService.GenerateAsync(templateStream, decoration, PdfGenerateMode.Preview);
    }

    public async Task<byte[]> BuildSignedPdfAsync(Stream templateStream, PdfDecoration decoration, CancellationToken ct = default)
    {
        // Seals with no URL, or whose image bytes are already set, are skipped, so no image is
        // downloaded twice.
        foreach (var seal in decoration.Seals)
        {
            if (string.IsNullOrEmpty(seal.ImageUrl) || seal.SealImageBytes != null) continue;

            try
            {
                _logger.LogDebug("Downloading seal image from {Url}", seal.ImageUrl);
                // Each download gets a 15000 ms timeout, which is 15 seconds.
                seal.SealImageBytes = await _httpService.GetBytesAsync(seal.ImageUrl, 15000, ct);
            }
            catch (Exception ex)
            {
                // A failed download is logged and leaves SealImageBytes null, and the loop goes on
                // to the remaining seals.
                _logger.LogWarning(ex, "Failed to download seal image from {Url}, using placeholder", seal.ImageUrl);
            }
        }

        return await _pdfService.GenerateAsync(templateStream, decoration, PdfGenerateMode.Signed);
    }

    public async Task<byte[]> BuildContractPdfAsync(
        Stream templateStream,
        string decorationJson,
        Dictionary<string, string> fieldValues,
        string sealImageUrl,
        CancellationToken ct = default)
    {
        // A JSON literal null yields a new empty decoration; malformed JSON throws from the
        // deserializer.
        var decoration = JsonSerializer.Deserialize<PdfDecoration>(decorationJson) ?? new PdfDecoration();

        foreach (var text in decoration.Texts)
        {
            // Texts whose placeholder has no matching key keep their JSON value. E.g. placeholder
            // "name" with fieldValues {"name":"A"} gets "A".
            if (!string.IsNullOrEmpty(text.Placeholder) && fieldValues.TryGetValue(text.Placeholder, out var value))
            {
                text.Value = value;
            }
        }

        foreach (var seal in decoration.Seals)
        {
            // A non-empty sealImageUrl replaces the URL of every seal; otherwise the URLs from the
            // JSON stay as they are.
            if (!string.IsNullOrEmpty(sealImageUrl))
            {
                seal.ImageUrl = sealImageUrl;
            }
        }

        return await BuildSignedPdfAsync(templateStream, decoration, ct);
    }
}

/*
 * Takes a template PDF stream and decoration and returns the decorated PDF's bytes.
 */
using Garvedex.AiShop.Tech.Models.Pdf;

namespace Garvedex.AiShop.Tech.Interfaces.Pdf;

/// <summary>PDF 生成服务：在模板 PDF 上叠加文字与印章</summary>
public interface IPdfService
{
    Task<byte[]> GenerateAsync(Stream templateStream, PdfDecoration decoration, PdfGenerateMode mode);
}

/*
 * Opens the template for modification and, for each element, appends a drawing layer to its page.
 * Texts with a non-empty Value are drawn in black with one configured font. A seal is drawn as its
 * image stretched into its box, or as a red 1 pt outline when it has no image bytes. The result is
 * saved to a byte array synchronously and returned as a completed task. The font resolver is
 * process-wide.
 */
using Garvedex.AiShop.Tech.Interfaces.Pdf;
using Garvedex.AiShop.Tech.Models.Pdf;
using Microsoft.Extensions.Configuration;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf.IO;
using Volo.Abp.DependencyInjection;

namespace Garvedex.AiShop.Tech.Pdf;

/// <summary>
/// IPdfService 的 PDFsharp 实现：在模板每页按装修配置写入文字、绘制印章图片
/// （无图片时绘制占位框）。预览与签署两种模式绘制方式相同。
/// </summary>
public class PdfService : IPdfService, ITransientDependency
{
    /// <summary>字体文件配置项；中文需指向含 CJK 字形的 TrueType 字体</summary>
    public const string FontFileSetting = "Tech:Pdf:FontFile";
    private const string DefaultFontFile = "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf";
    private static readonly object FontLock = new();

    public PdfService(IConfiguration configuration)
    {
        lock (FontLock)
        {
            // GlobalFontSettings is static, so ??= keeps the first resolver: a later instance with
            // another configured font path changes nothing. The lock stops two constructors from
            // both assigning it.
            GlobalFontSettings.FontResolver ??= new FileFontResolver(configuration[FontFileSetting] ?? DefaultFontFile);
        }
    }

    public Task<byte[]> GenerateAsync(Stream templateStream, PdfDecoration decoration, PdfGenerateMode mode)
    {
        using var document = PdfReader.Open(templateStream, PdfDocumentOpenMode.Modify);

        foreach (var text in decoration.Texts.Where(t => !string.IsNullOrEmpty(t.Value)))
        {
            // Page is 1-based, so Page 1 maps to Pages[0]. A Page of 0 or one past the last page
            // is out of range for the indexer and throws.
            using var gfx = XGraphics.FromPdfPage(document.Pages[text.Page - 1], XGraphicsPdfPageOptions.Append);
            gfx.DrawString(text.Value, new XFont(FileFontResolver.FamilyName, text.FontSize), XBrushes.Black,
                new XPoint(text.X, text.Y), XStringFormats.TopLeft);
        }

        foreach (var seal in decoration.Seals)
        {
            using var gfx = XGraphics.FromPdfPage(document.Pages[seal.Page - 1], XGraphicsPdfPageOptions.Append);
            var box = new XRect(seal.X, seal.Y, seal.Width, seal.Height);
            if (seal.SealImageBytes is { Length: > 0 })
            {
                using var image = XImage.FromStream(new MemoryStream(seal.SealImageBytes));
                gfx.DrawImage(image, box);
            }
            else
            {
                gfx.DrawRectangle(new XPen(XColors.Red, 1), box);
            }
        }

        using var output = new MemoryStream();
        document.Save(output);
        return Task.FromResult(output.ToArray());
    }

    /// <summary>从单个 TrueType 文件为所有字体名提供字形</summary>
    private class FileFontResolver : IFontResolver
    {
        public const string FamilyName = "ContractFont";
        private readonly string _fontFile;

        public FileFontResolver(string fontFile) => _fontFile = fontFile;

        /// <summary>
        /// Every family, bold or italic request maps to the single face, so no bold or italic
        /// variants exist.
        /// </summary>
        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic) => new(FamilyName);

        /// <summary>
        /// Reads the file on every GetFont call, so a missing or unreadable font file fails at the
        /// first drawn text, not in the constructor.
        /// </summary>
        public byte[] GetFont(string faceName) => File.ReadAllBytes(_fontFile);
    }
}

/*
 * Binds the front-end editor's JSON to the text and seal elements that PdfService draws onto
 * template pages, and defines the mode passed with them. Pages count from 1, and each position is
 * the element's top-left corner in points from the page's top-left.
 */
using System.Text.Json.Serialization;

namespace Garvedex.AiShop.Tech.Models.Pdf;

/// <summary>
/// PDF 装修配置（前端编辑器保存的 JSON），坐标以页面左上角为原点，单位为点（pt）
/// </summary>
public class PdfDecoration
{
    /// <summary>文字元素</summary>
    [JsonPropertyName("texts")]
    public List<PdfTextElement> Texts { get; set; } = new();

    /// <summary>印章元素</summary>
    [JsonPropertyName("seals")]
    public List<PdfSealElement> Seals { get; set; } = new();
}

/// <summary>文字元素</summary>
public class PdfTextElement
{
    /// <summary>页码（从 1 开始）</summary>
    [JsonPropertyName("page")]
    public int Page { get; set; } = 1;

    /// <summary>
    /// Left offset of the text's top-left corner. PdfService draws with TopLeft alignment, so the
    /// text hangs down from Y instead of sitting on it.
    /// </summary>
    [JsonPropertyName("x")]
    public double X { get; set; }

    [JsonPropertyName("y")]
    public double Y { get; set; }

    /// <summary>
    /// Font size in points, 12 when the JSON omits it.
    /// </summary>
    [JsonPropertyName("fontSize")]
    public double FontSize { get; set; } = 12;

    /// <summary>占位符，按合同字段值替换 Value</summary>
    [JsonPropertyName("placeholder")]
    public string Placeholder { get; set; }

    /// <summary>绘制的文字</summary>
    [JsonPropertyName("value")]
    public string Value { get; set; }
}

/// <summary>印章元素</summary>
public class PdfSealElement
{
    /// <summary>页码（从 1 开始）</summary>
    [JsonPropertyName("page")]
    public int Page { get; set; } = 1;

    [JsonPropertyName("x")]
    public double X { get; set; }

    [JsonPropertyName("y")]
    public double Y { get; set; }

    /// <summary>
    /// Seal box size in points, 100 by 100 when omitted. The image is stretched to fill the box, so
    /// its own aspect ratio is not kept.
    /// </summary>
    [JsonPropertyName("width")]
    public double Width { get; set; } = 100;

    [JsonPropertyName("height")]
    public double Height { get; set; } = 100;

    /// <summary>印章图片地址</summary>
    [JsonPropertyName("imageUrl")]
    public string ImageUrl { get; set; }

    /// <summary>印章图片字节（优先于 ImageUrl）</summary>
    public byte[] SealImageBytes { get; set; }
}

/// <summary>PDF 生成模式</summary>
public enum PdfGenerateMode
{
    /// <summary>预览</summary>
    Preview = 1,

    /// <summary>已签署</summary>
    Signed = 2
}

/*
 * Input and output shapes for creating and listing electronic seals through ISealProvider. The
 * same SealCreateInput serves both personal and enterprise seals: Name and IdNo describe a person,
 * while EntName, CompanyTitle and CompanySeqNo describe a company. Listing pages through
 * SealDetailResult items.
 */
namespace Garvedex.AiShop.EContract.Abstractions.Contracts.Models;

/// <summary>印章创建入参</summary>
public class SealCreateInput
{
    public Guid? UserId { get; set; }
    public Guid? TenantId { get; set; }
    /// <summary>印章类型：1-个人签名；2-企业签章</summary>
    public int SealType { get; set; } = 1;
    /// <summary>个人姓名</summary>
    public string Name { get; set; }
    public string IdNo { get; set; }
    /// <summary>交易流水号，不传则自动生成</summary>
    public string OutTradeNo { get; set; }
    /// <summary>印章样式</summary>
    public int Type { get; set; }
    public string Color { get; set; }
    public string Font { get; set; }
    /// <summary>企业名称</summary>
    public string EntName { get; set; }
    /// <summary>横向文（如：合同专用章）</summary>
    public string CompanyTitle { get; set; }
    /// <summary>下弦文（防伪码）</summary>
    public string CompanySeqNo { get; set; }
}

/// <summary>印章创建结果</summary>
public class SealResult
{
    public bool Success { get; set; }
    public string SealId { get; set; }
    public string SealName { get; set; }
    public string SealUrl { get; set; }
    public string Message { get; set; }
}

/// <summary>印章查询入参</summary>
public class SealQueryInput
{
    public Guid? UserId { get; set; }
    public Guid? TenantId { get; set; }
    public int? SealType { get; set; }
    /// <summary>
    /// Paging starts at page 1 with 20 items by default, so PageIndex 2 at that size covers items
    /// 21 to 40.
    /// </summary>
    public int PageIndex { get; set; } = 1;
    public int PageSize { get; set; } = 20;
}

/// <summary>印章列表</summary>
public class SealListResult
{
    /// <summary>
    /// Items starts as an empty list, so an empty result needs no null check.
    /// </summary>
    public List<SealDetailResult> Items { get; set; } = new();
    public long TotalCount { get; set; }
}

/// <summary>印章详情</summary>
public class SealDetailResult
{
    public Guid Id { get; set; }
    public Guid? UserId { get; set; }
    public int SealType { get; set; }
    public string SealName { get; set; }
    public string TradeNo { get; set; }
    public string SealUrl { get; set; }
    public int Status { get; set; }
    public DateTime? ExpireTime { get; set; }
    public DateTime GmtCreate { get; set; }
}

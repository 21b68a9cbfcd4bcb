/*
 * Shapes for the sign-flow lifecycle that ISignFlowProvider drives. SignFlowInput starts a flow,
 * and SignFlowResult returns the flow number plus the signing and QR-code links. SignExecuteInput
 * and SignResult carry one signing step, SignFlowStatus reports progress as a ContractSignStatus,
 * and ContractFile returns the document.
 */
using Garvedex.AiShop.EContract.Abstractions.Enums;

namespace Garvedex.AiShop.EContract.Abstractions.Contracts.Models;

/// <summary>发起签署流程入参</summary>
public class SignFlowInput
{
    public string ContractName { get; set; }
    /// <summary>订单流水号，同时作为流程编号</summary>
    public string OutTradeNo { get; set; }
    public string FileUrl { get; set; }
    /// <summary>签署主体名称</summary>
    public string SubjectName { get; set; }
    public string Mobile { get; set; }
    /// <summary>平台印章编号</summary>
    public string PlatformSealId { get; set; }
    /// <summary>
    /// This list has no initializer, so it stays null unless the caller sets it.
    /// </summary>
    public List<SignPosition> SignPositions { get; set; }
}

/// <summary>签署位置</summary>
public class SignPosition
{
    /// <summary>
    /// A position that sets only X and Y gets the defaults: page 1 and a box 100 wide and 40 high.
    /// </summary>
    public int Page { get; set; } = 1;
    public double X { get; set; }
    public double Y { get; set; }
    public double Width { get; set; } = 100;
    public double Height { get; set; } = 40;
}

/// <summary>发起签署流程结果</summary>
public class SignFlowResult
{
    public bool Success { get; set; }
    public string FlowNo { get; set; }
    public string SignUrl { get; set; }
    public string ShortSignUrl { get; set; }
    public string QrCodeUrl { get; set; }
    public string Message { get; set; }
}

/// <summary>执行签署入参</summary>
public class SignExecuteInput
{
    public Guid? TenantId { get; set; }
    public string FlowNo { get; set; }
    /// <summary>
    /// This is the file to be signed. SignResult.FileUrl returns the signed copy.
    /// </summary>
    public string FileUrl { get; set; }
    /// <summary>签名图片</summary>
    public string SignImage { get; set; }
    public string IpAddress { get; set; }
}

/// <summary>签署结果</summary>
public class SignResult
{
    public bool Success { get; set; }
    public string FlowNo { get; set; }
    /// <summary>已签署文件地址</summary>
    public string FileUrl { get; set; }
    public DateTime? SignTime { get; set; }
    public string Message { get; set; }
}

/// <summary>签署流程状态</summary>
public class SignFlowStatus
{
    public string FlowNo { get; set; }
    /// <summary>
    /// Defaults to Created (0) when not set.
    /// </summary>
    public ContractSignStatus Status { get; set; }
    public DateTime? SignTime { get; set; }
    public string FileUrl { get; set; }
    public string Message { get; set; }
}

/// <summary>合同文件</summary>
public class ContractFile
{
    public string FileName { get; set; }
    public string FileUrl { get; set; }
    /// <summary>
    /// FileUrl and FileBytes are independent fields; either or both may be filled.
    /// </summary>
    public byte[] FileBytes { get; set; }
    public string ContentType { get; set; }
}

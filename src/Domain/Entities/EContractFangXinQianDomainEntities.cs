/*
 * Defines the stored records of the FangXinQian e-contract flow: a main sign-flow row with its
 * real-name, intent and signing stages, the contract sign records under it, person, enterprise and
 * intent verification records, seal records, and contract templates with their decoration
 * settings. Every type here is an ABP full-audited aggregate root keyed by Guid, so each one
 * carries creation, modification and soft-delete audit fields. Each one also implements
 * IMultiTenant, so ABP's tenant filter limits queries by TenantId. The main row owns its sign
 * records through SignRecords, linked by SignMainId. The other types hold only plain ids to users,
 * auth records or templates, and ConfigureEContractFxq sets their tables, indexes and relations.
 * Most status and type fields are plain ints whose codes are listed in their summaries.
 */
using System;
using System.Collections.Generic;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace Garvedex.AiShop.EContract.FangXinQian.Domain.Entities;

/// <summary>
/// 方信签 - 签署/认证综合流程表
/// </summary>
public class FxqUserSignMain : FullAuditedAggregateRoot<Guid>, IMultiTenant
{
    /// <summary>租户编号</summary>
    public Guid? TenantId { get; set; }
    /// <summary>应用程序主键</summary>
    public long AppId { get; set; }
    /// <summary>用户编号</summary>
    public Guid UserId { get; set; }
    /// <summary>手机号</summary>
    public string Mobile { get; set; } = string.Empty;
    /// <summary>流程配置编号</summary>
    public long FlowConfigId { get; set; }
    /// <summary>合同厂家配置编号</summary>
    public long? ProviderConfigId { get; set; }
    /// <summary>任务编号</summary>
    public long? TaskId { get; set; }
    /// <summary>1-认证&意愿类型（0-不需要/1-认证/2-意愿）</summary>
    public int AuthRealnameType { get; set; }
    /// <summary>认证&意愿渠道</summary>
    public int? AuthRealnameChannel { get; set; }
    /// <summary>1-认证&意愿状态（0-待认证/1-已认证/2-待确认/3-已失效）</summary>
    public int AuthRealnameStatus { get; set; }
    /// <summary>1-认证&意愿结果详情</summary>
    public string? AuthRealnameResult { get; set; }
    /// <summary>1-认证/意愿结果时间</summary>
    public DateTime? AuthRealnameCompleteTime { get; set; }
    /// <summary>1-认证&意愿有效期天数</summary>
    public int? AuthRealnameExpireDays { get; set; }
    /// <summary>1-认证有效日期</summary>
    public DateTime? AuthRealnameExpireTime { get; set; }
    /// <summary>1-认证&意愿失败详情</summary>
    public string? AuthRealnameFailReason { get; set; }
    /// <summary>2-理解&确认类型（0-不需要/1-理解/2-确认）</summary>
    public int AuthIntentType { get; set; }
    /// <summary>2-理解&确认渠道</summary>
    public int? AuthIntentChannel { get; set; }
    /// <summary>2-理解&确认状态（0-待理解确认/1-已理解确认/2-已失效）</summary>
    public int AuthIntentStatus { get; set; }
    /// <summary>2-理解&确认结果详情</summary>
    public string? AuthIntentResult { get; set; }
    /// <summary>2-理解&确认结果时间</summary>
    public DateTime? AuthIntentCompleteTime { get; set; }
    /// <summary>2-理解&确认有效期天数</summary>
    public int? AuthIntentExpireDays { get; set; }
    /// <summary>2-理解&确认有效日期</summary>
    public DateTime? AuthIntentExpireTime { get; set; }
    /// <summary>2-理解&确认失败详情</summary>
    public string? AuthIntentFailReason { get; set; }
    /// <summary>3-签署类型（0-不需要/1-待签署/3-已签署/4-已失效）</summary>
    public int ContractSignStatus { get; set; }
    /// <summary>3-签署完成时间</summary>
    public DateTime? ContractSignCompleteTime { get; set; }
    /// <summary>3-签署有效期时长（单位：天）</summary>
    public int? ContractSignExpireDays { get; set; }
    /// <summary>3-签署有效日期</summary>
    public DateTime? ContractSignExpireTime { get; set; }
    /// <summary>3-签署目标：类型</summary>
    public int? ContractSignTargetType { get; set; }
    /// <summary>3-签署目标：关联</summary>
    public int? ContractSignTargetRelation { get; set; }
    /// <summary>配置内容（JSON）</summary>
    public string? ConfigJson { get; set; }
    /// <summary>是否豁免</summary>
    public bool OpIsExempted { get; set; }
    /// <summary>操作豁免原因</summary>
    public string? OpExemptReason { get; set; }
    /// <summary>操作豁免人</summary>
    public string? OpExemptOperator { get; set; }
    /// <summary>操作豁免时间</summary>
    public DateTime? OpExemptTime { get; set; }
    /// <summary>是否删除</summary>
    public override bool IsDeleted { get; set; }

    /// <summary>
    /// Starts as an empty list, so sign records can be added to a new main row before it is saved
    /// without a null check. EF maps this collection through FxqUserSignRecord.SignMainId as a
    /// required key, so every sign record must point at an existing main row.
    /// </summary>
    public virtual ICollection<FxqUserSignRecord> SignRecords { get; set; } = new List<FxqUserSignRecord>();
}

/// <summary>
/// 方信签 - 用户签署记录表
/// </summary>
public class FxqUserSignRecord : FullAuditedAggregateRoot<Guid>, IMultiTenant
{
    /// <summary>租户编号</summary>
    public Guid? TenantId { get; set; }
    /// <summary>应用程序主键</summary>
    public long AppId { get; set; }
    /// <summary>用户编号</summary>
    public Guid UserId { get; set; }
    /// <summary>签署主记录编号</summary>
    public Guid SignMainId { get; set; }
    /// <summary>流程配置编号</summary>
    public long FlowConfigId { get; set; }
    /// <summary>合同厂家配置编号</summary>
    public long? ProviderConfigId { get; set; }
    /// <summary>任务编号</summary>
    public long? TaskId { get; set; }
    /// <summary>合同模板编号</summary>
    public Guid? ContractSignTemplateId { get; set; }
    /// <summary>合同模板版本</summary>
    public string? ContractSignTemplateVersion { get; set; }
    /// <summary>合同名称</summary>
    public string? ContractSignName { get; set; }
    /// <summary>合同文件URL</summary>
    public string ContractSignFileUrl { get; set; } = string.Empty;
    /// <summary>合同文件名称</summary>
    public string? ContractSignFileName { get; set; }
    /// <summary>合同文件编号</summary>
    public long? ContractSignFileId { get; set; }
    /// <summary>合同内容</summary>
    public string? ContractSignContent { get; set; }
    /// <summary>合同结果</summary>
    public string? ContractSignResult { get; set; }
    /// <summary>合同渠道</summary>
    public int? ContractSignChannel { get; set; }
    /// <summary>合同流水号</summary>
    public string? ContractSignTradeNo { get; set; }
    /// <summary>合同状态</summary>
    public int ContractSignStatus { get; set; }
    /// <summary>签署完成时间</summary>
    public DateTime? ContractSignCompleteTime { get; set; }
    /// <summary>签署有效期时长（单位：天）</summary>
    public int? ContractSignExpireDays { get; set; }
    /// <summary>签署有效日期</summary>
    public DateTime? ContractSignExpireTime { get; set; }
    /// <summary>任务目标类型：用户-个人申请人；企业-企业申请人</summary>
    public int? ContractSignTargetType { get; set; }
    /// <summary>签署关联类型：本人、家庭其他成员</summary>
    public int? ContractSignTargetRelation { get; set; }
    /// <summary>签署目标用户编号</summary>
    public Guid? ContractSignTargetUserId { get; set; }
    /// <summary>签署目标单据编号</summary>
    public Guid? ContractSignTargetRecordId { get; set; }
    /// <summary>签署失败详情</summary>
    public string? ContractSignFailReason { get; set; }
    /// <summary>级别类型（1链接/2视频）</summary>
    public int? LevelType { get; set; }
    /// <summary>级别关联编号</summary>
    public long? LevelId { get; set; }
    /// <summary>是否豁免</summary>
    public bool OpIsExempted { get; set; }
    /// <summary>操作豁免原因</summary>
    public string? OpExemptReason { get; set; }
    /// <summary>操作豁免人</summary>
    public string? OpExemptOperator { get; set; }
    /// <summary>操作豁免时间</summary>
    public DateTime? OpExemptTime { get; set; }
}

/// <summary>
/// 方信签 - 用户实名认证记录
/// </summary>
public class FxqUserAuthRecord : FullAuditedAggregateRoot<Guid>, IMultiTenant
{
    /// <summary>
    /// Set through IMultiTenant, and ABP's tenant filter compares it with the current tenant; a
    /// null value places the row on the host side.
    /// </summary>
    public Guid? TenantId { get; set; }
    /// <summary>
    /// Indexed on its own and together with TenantId, so per-user lookups inside a tenant can use
    /// the composite index.
    /// </summary>
    public Guid UserId { get; set; }
    /// <summary>
    /// 认证类型（CommonCheck/BankCheck/FaceCheck/PassportCheck）
    /// </summary>
    public int AuthType { get; set; }
    /// <summary>
    /// 认证状态（0-Pending/1-Success/2-Failed）
    /// </summary>
    public int AuthStatus { get; set; }

    // 公安验证字段
    public string? CommonName { get; set; }
    /// <summary>
    /// Nullable like the other check fields, so a record can leave empty the field groups that do
    /// not belong to its own AuthType.
    /// </summary>
    public string? CommonIdCardNo { get; set; }
    /// <summary>
    /// Only stored here; nothing in these types checks it against FxqUserSignMain.Mobile.
    /// </summary>
    public string? CommonMobile { get; set; }

    // 银行卡验证字段
    public string? BankBankCardNo { get; set; }

    // 公安人脸验证字段
    public string? FaceCompanyId { get; set; }
    /// <summary>
    /// Kept with the other face-check fields so the same record can be matched again when the face
    /// check answers.
    /// </summary>
    public string? FaceReturnUrl { get; set; }
    /// <summary>
    /// Stored as a string, unlike the numeric ids that the sign records use.
    /// </summary>
    public string? FaceOrderId { get; set; }
    /// <summary>
    /// Kept apart from FaceOrderId; both are nullable and neither has an index.
    /// </summary>
    public string? FaceOrderNo { get; set; }

    // 港澳台通行证/护照验证字段（省略名字和证件号，后面调接口会自动带出）
    public string? PassportNo { get; set; }
    /// <summary>
    /// Filled only for the passport or travel-permit check, together with PassportCertType.
    /// </summary>
    public string? PassportNation { get; set; }
    /// <summary>
    /// Stored as free text, not as an int code.
    /// </summary>
    public string? PassportCertType { get; set; }

    // 请求/响应
    public string? RequestJson { get; set; }
    /// <summary>
    /// Holds the raw answer text, so values that are not copied into other fields can still be read
    /// later.
    /// </summary>
    public string? ResponseJson { get; set; }
    /// <summary>
    /// Nullable; it holds text only when the check has failed.
    /// </summary>
    public string? FailReason { get; set; }
    
    // 操作豁免
    public bool OpIsExempted { get; set; }
    /// <summary>
    /// Used together with OpIsExempted and left null when no exemption was made.
    /// </summary>
    public string? OpExemptReason { get; set; }
    /// <summary>
    /// Stored as a string, not as a user Guid, so it does not link to any user table.
    /// </summary>
    public string? OpExemptOperator { get; set; }
    /// <summary>
    /// Stays null unless an exemption is recorded.
    /// </summary>
    public DateTime? OpExemptTime { get; set; }
}

/// <summary>
/// 方信签 - 企业实名认证记录
/// </summary>
public class FxqEnterpriseAuthRecord : FullAuditedAggregateRoot<Guid>, IMultiTenant
{
    /// <summary>
    /// Set through IMultiTenant; ABP's tenant filter limits queries to the current tenant.
    /// </summary>
    public Guid? TenantId { get; set; }
    /// <summary>
    /// The user who started the enterprise check, not the enterprise itself; it is indexed alone
    /// and together with TenantId.
    /// </summary>
    public Guid UserId { get; set; }
    /// <summary>
    /// 认证类型（EntOperatorCheck/EntBankCheck）
    /// </summary>
    public int AuthType { get; set; }
    /// <summary>
    /// 认证状态（0-Pending/1-Success/2-Failed）
    /// </summary>
    public int AuthStatus { get; set; }

    // 企业信息
    public string? EntName { get; set; }
    /// <summary>
    /// No index or uniqueness rule is set on it, so the same enterprise can have several check
    /// records.
    /// </summary>
    public string? EntCreditCode { get; set; }
    /// <summary>
    /// Stored as free text next to EntLegalCertNo.
    /// </summary>
    public string? EntLegalPerson { get; set; }
    /// <summary>
    /// Nullable, because an AuthType that does not need the legal person's certificate leaves it
    /// empty.
    /// </summary>
    public string? EntLegalCertNo { get; set; }
    /// <summary>
    /// Optional free-text address.
    /// </summary>
    public string? EntAddress { get; set; }
    /// <summary>
    /// Contact number kept for the enterprise check.
    /// </summary>
    public string? Mobile { get; set; }

    // 银行信息
    public string? BankAccountName { get; set; }
    /// <summary>
    /// Optional text filled in for the bank check.
    /// </summary>
    public string? BankName { get; set; }
    /// <summary>
    /// Nullable, so records of the operator check can leave every bank field empty.
    /// </summary>
    public string? BankAccountNo { get; set; }
    /// <summary>
    /// Free-text note stored with the bank details.
    /// </summary>
    public string? BankRemark { get; set; }
    /// <summary>
    /// A nullable decimal, so zero and not set are two different states.
    /// </summary>
    public decimal? TransferAmount { get; set; }

    // 验证
    public string? VerifyCode { get; set; }

    // 请求/响应
    public string? RequestJson { get; set; }
    /// <summary>
    /// Raw answer text for the enterprise check.
    /// </summary>
    public string? ResponseJson { get; set; }
    /// <summary>
    /// Holds text only when the check has failed.
    /// </summary>
    public string? FailReason { get; set; }
    
    // 操作豁免
    public bool OpIsExempted { get; set; }
    /// <summary>
    /// Filled only when OpIsExempted is true.
    /// </summary>
    public string? OpExemptReason { get; set; }
    /// <summary>
    /// Operator name as text, with no link to a user table.
    /// </summary>
    public string? OpExemptOperator { get; set; }
    /// <summary>
    /// Null unless an exemption is recorded.
    /// </summary>
    public DateTime? OpExemptTime { get; set; }
}

/// <summary>
/// 方信签 - 用户意愿认证记录
/// </summary>
public class FxqUserWillRecord : FullAuditedAggregateRoot<Guid>, IMultiTenant
{
    /// <summary>
    /// Set through IMultiTenant for ABP's tenant filter.
    /// </summary>
    public Guid? TenantId { get; set; }
    /// <summary>
    /// Indexed alone; unlike the other auth records, this table has no composite index with
    /// TenantId.
    /// </summary>
    public Guid UserId { get; set; }
    /// <summary>
    /// 指向认证记录（实名或企业认证）的 ID
    /// </summary>
    public Guid AuthRecordId { get; set; }
    /// <summary>
    /// 意愿验证类型（DXYZ/WYYZ）
    /// </summary>
    public int AuthType { get; set; }
    /// <summary>
    /// 验证状态（0-Pending/1-Success/2-Failed）
    /// </summary>
    public int AuthStatus { get; set; }

    // 短信验证字段
    public string? SmsPhone { get; set; }
    /// <summary>
    /// Text of the message sent, kept next to SmsPhone.
    /// </summary>
    public string? SmsContent { get; set; }

    // 人脸验证字段
    public string? FaceName { get; set; }
    /// <summary>
    /// Name used for the face check of the intent step.
    /// </summary>
    public string? FaceIdno { get; set; }
    /// <summary>
    /// Certificate number sent with FaceName.
    /// </summary>
    public string? FaceCompanyId { get; set; }
    /// <summary>
    /// Same field as in the person auth record, stored again here for the intent check.
    /// </summary>
    public string? FaceReturnUrl { get; set; }
    /// <summary>
    /// Nullable string, filled once a face order exists.
    /// </summary>
    public string? FaceOrderId { get; set; }
    /// <summary>
    /// Kept apart from FaceOrderId; neither has an index.
    /// </summary>
    public string? FaceOrderNo { get; set; }

    // 验证码和状态
    public string? VerifyCode { get; set; }
    /// <summary>
    /// A non-nullable int that starts at 0 and is kept apart from AuthStatus.
    /// </summary>
    public int VerifyStatus { get; set; }
    /// <summary>
    /// Null until a verification has been made.
    /// </summary>
    public DateTime? VerifyTime { get; set; }
    /// <summary>
    /// Nullable; nothing in this type sets or checks it.
    /// </summary>
    public DateTime? ExpireTime { get; set; }

    // 请求/响应
    public string? RequestJson { get; set; }
    /// <summary>
    /// Raw answer text for the intent check.
    /// </summary>
    public string? ResponseJson { get; set; }
    /// <summary>
    /// Holds text only when the check has failed.
    /// </summary>
    public string? FailReason { get; set; }
    
    // 操作豁免
    public bool OpIsExempted { get; set; }
    /// <summary>
    /// Filled only when OpIsExempted is true.
    /// </summary>
    public string? OpExemptReason { get; set; }
    /// <summary>
    /// Operator name as text, not a user id.
    /// </summary>
    public string? OpExemptOperator { get; set; }
    /// <summary>
    /// Null unless an exemption is recorded.
    /// </summary>
    public DateTime? OpExemptTime { get; set; }
}

/// <summary>
/// 方信签 - 签章记录
/// </summary>
public class FxqSealRecord : FullAuditedAggregateRoot<Guid>, IMultiTenant
{
    /// <summary>
    /// Set through IMultiTenant; it leads the composite index with UserId.
    /// </summary>
    public Guid? TenantId { get; set; }
    /// <summary>
    /// Nullable here, unlike the other record types, so a seal row can exist without a user.
    /// </summary>
    public Guid? UserId { get; set; }
    /// <summary>印章名称</summary>
    public string SealName { get; set; } = string.Empty;
    /// <summary>印章类型 印章类型-1：个人签名；2：企业签章</summary>
    public int SealType { get; set; }
    /// <summary>上传印章的交易流水号</summary>
    public string TradeNo { get; set; } = string.Empty;
    /// <summary>印章资料URL</summary>
    public string SealUrl { get; set; } = string.Empty;
    /// <summary>印章图片二进制</summary>
    public byte[]? SealImageBytes { get; set; }
    /// <summary>印章状态 0-待签署;1-已签署;3-已失效;4-已拒绝</summary>
    public int Status { get; set; }
    /// <summary>签署失效时间</summary>
    public DateTime? ExpireTime { get; set; }
}

/// <summary>
/// 方信签 - 模板主表
/// </summary>
public class FxqTemplate : FullAuditedAggregateRoot<Guid>, IMultiTenant
{
    /// <summary>
    /// Leads the composite index with BizLine, so template lists are looked up per tenant and
    /// business line.
    /// </summary>
    public Guid? TenantId { get; set; }
    /// <summary>模板名称</summary>
    public string TemplateName { get; set; } = string.Empty;
    /// <summary>meta 类型</summary>
    public int MetaType { get; set; }
    /// <summary>meta 版本</summary>
    public string MetaVersion { get; set; } = "1.0";
    /// <summary>状态</summary>
    public int MetaStatus { get; set; }
    /// <summary>文件URL</summary>
    public string FileUrl { get; set; } = string.Empty;
    /// <summary>文件名</summary>
    public string FileName { get; set; } = string.Empty;
    /// <summary>文件大小(Byte)</summary>
    public long FileSize { get; set; }
    /// <summary>业务线类型</summary>
    public string BizLine { get; set; }
    /// <summary>分类ID</summary>
    public long? CategoryId { get; set; }
    /// <summary>业务签署类型</summary>
    public string SignType { get; set; }
    /// <summary>是否启用</summary>
    public bool IsEnabled { get; set; } = true;
    /// <summary>装饰预览配置</summary>
    public string DecoPreviewConfig { get; set; }
    /// <summary>装饰字体</summary>
    public string DecoFontFamily { get; set; }
    /// <summary>装饰字体颜色</summary>
    public string DecoFontColor { get; set; }
    /// <summary>签署区域配置</summary>
    public string SignRegionConfig { get; set; }
    /// <summary>签署关键词配置</summary>
    public string SignKeywordConfig { get; set; }
    /// <summary>签署配置</summary>
    public string SignConfig { get; set; }
    /// <summary>审核状态 0-待审核 1-通过 2-拒绝</summary>
    public int AuditStatus { get; set; }
    /// <summary>备注</summary>
    public string Remark { get; set; }
}

/// <summary>
/// 方信签 - 模板装饰配置
/// </summary>
public class FxqTemplateDecoration : FullAuditedAggregateRoot<Guid>, IMultiTenant
{
    /// <summary>
    /// Set through IMultiTenant for ABP's tenant filter.
    /// </summary>
    public Guid? TenantId { get; set; }
    /// <summary>关联模板ID</summary>
    public Guid TemplateId { get; set; }
    /// <summary>装饰预览配置(JSON)</summary>
    public string PreviewConfig { get; set; }
    /// <summary>字体</summary>
    public string FontFamily { get; set; }
    /// <summary>字体颜色</summary>
    public string FontColor { get; set; }
    /// <summary>签署区域(JSON)</summary>
    public string SignRegion { get; set; }
    /// <summary>签署关键词(JSON)</summary>
    public string SignKeyword { get; set; }
    /// <summary>签署配置(JSON)</summary>
    public string SignConfig { get; set; }
    /// <summary>装饰配置完整JSON</summary>
    public string DecorationJson { get; set; }
    /// <summary>配置版本号</summary>
    public int Version { get; set; } = 1;
}

namespace Garvedex.AiShop.EContract.FangXinQian.Enums;

/// <summary>方信签异步回调类型</summary>
public enum FangXinQianCallbackType
{
    /// <summary>个人实名认证</summary>
    AuthRealName = 0,

    /// <summary>签署流程完成</summary>
    SignFlowCompleted = 1,

    /// <summary>签署流程撤销</summary>
    SignFlowRevoked = 2
}

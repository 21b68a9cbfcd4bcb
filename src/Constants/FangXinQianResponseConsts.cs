namespace Garvedex.AiShop.EContract.FangXinQian.Constants;

/// <summary>方信签 API 响应常量</summary>
public static class FangXinQianResponseConsts
{
    /// <summary>异步回调成功响应固定字串</summary>
    public const string CallbackSuccess = "success";
}

namespace Garvedex.AiShop.EContract.FangXinQian.Services
{
    /// <summary>
    /// <see cref="FangXinQianSignOrchestrator.IntentAuthAsync"/> 吐出的两步返回值（落给前端的就是这两个字段）。
    /// </summary>
    public class IntentAuthResult
    {
        /// <summary>是否成功</summary>
        public bool Success { get; set; }

        /// <summary>
        /// 自己生成的 orderId（后续 face/v1/h5/result 查询用这个，
        /// 前端拿去轮询即可）。失败时为 null。
        /// </summary>
        public string? OrderId { get; set; }

        /// <summary>
        /// 放心签返回的实名认证承接页 URL（移动端）。
        /// - h5 模式：前端通过 WebView 加载该 URL
        /// - sdk 模式：忽略该字段，前端调原生 SDK，并把 orderId 透传给原生 SDK
        /// 失败时为 null。
        /// </summary>
        public string? FaceH5Url { get; set; }

        /// <summary>失败时的错误描述（成功时为 null）</summary>
        public string? Message { get; set; }
    }
}

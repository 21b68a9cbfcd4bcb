/*
 * Groups FangXinQian's fixed identity values (provider code, display name, supported sign modes
 * and API-sign support) with the auth, sign-flow and callback implementations supplied by
 * dependency injection.
 */
using Garvedex.AiShop.EContract.Abstractions.Contracts.Providers;
using Garvedex.AiShop.EContract.Abstractions.Enums;

namespace Garvedex.AiShop.EContract.FangXinQian.Providers
{
    /// <summary>
    /// 放心签服务商门面 — 委托给 Auth/SignFlow/Callback 三大子 Provider。
    /// </summary>
    public class FangXinQianProvider : IEContractProvider
    {
        public ProviderCode ProviderCode => ProviderCode.FangXinQian;

        public string ProviderName => "放心签";

        /// <summary>
        /// A new array is returned on each access.
        /// </summary>
        public SignMode[] SupportedSignModes => new[] { SignMode.HuaShengSign, SignMode.LiheSign };

        public bool SupportsApiSign => true;

        public IAuthProvider AuthProvider { get; }

        public ISignFlowProvider SignFlowProvider { get; }

        public ICallbackHandler CallbackHandler { get; }

        /// <summary>
        /// Stores the three injected providers as they are, with no null checks; the properties
        /// expose exactly these instances.
        /// </summary>
        public FangXinQianProvider(IAuthProvider authProvider, ISignFlowProvider signFlowProvider,
            ICallbackHandler callbackHandler)
        {
            AuthProvider = authProvider;
            SignFlowProvider = signFlowProvider;
            CallbackHandler = callbackHandler;
        }
    }
}

/*
 * Hands out the injected provider when FangXinQian is requested and rejects any other provider
 * code, returning the same instance each time for a given factory.
 */
using Garvedex.AiShop.EContract.Abstractions.Contracts.Providers;
using Garvedex.AiShop.EContract.Abstractions.Enums;
using Garvedex.AiShop.EContract.Abstractions.Factory;

namespace Garvedex.AiShop.EContract.FangXinQian.Services;

public class FangXinQianProviderFactory : IEContractProviderFactory
{
    private readonly IEContractProvider _fangXinQianProvider;

    public FangXinQianProviderFactory(IEContractProvider fangXinQianProvider)
    {
        _fangXinQianProvider = fangXinQianProvider;
    }

    public Task<IEContractProvider> CreateAsync(ProviderCode provider)
    {
        if (provider == ProviderCode.FangXinQian)
        {
            return Task.FromResult(_fangXinQianProvider);
        }

        // Unsupported codes throw synchronously here rather than returning a faulted task.
        throw new NotSupportedException($"Provider {provider} is not supported by FangXinQian module.");
    }
}

/*
 * Registers the FangXinQian e-contract services with the dependency injection container when the
 * ABP module loads. Options are bound from the configuration section EContract:FangXinQian. The
 * helpers, API client and callback processor are registered as transient, as is every provider
 * interface implementation, so each resolution builds a new instance wired to its own
 * dependencies. Consumers depend only on the abstraction interfaces, and this module supplies the
 * FangXinQian implementations behind them.
 */
using Garvedex.AiShop.EContract.FangXinQian.Services;
using Garvedex.AiShop.EContract.FangXinQian.Providers;
using Garvedex.AiShop.EContract.FangXinQian.Settings;
using Garvedex.AiShop.EContract.Abstractions;
using Garvedex.AiShop.EContract.Abstractions.Contracts.Providers;
using Garvedex.AiShop.EContract.Abstractions.Factory;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.EventBus;
using Volo.Abp.Modularity;
using Volo.Abp.AspNetCore.Mvc;

namespace Garvedex.AiShop.EContract.FangXinQian;

/// <summary>
/// ABP initializes the listed modules before this one, and the abstractions module supplies the
/// provider interfaces registered below.
/// </summary>
[DependsOn(
    typeof(GarvedexAiShopEContractAbstractionsModule),
    typeof(AbpAspNetCoreMvcModule),
    typeof(AbpEventBusModule))]
public class GarvedexAiShopEContractFangXinQianModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        var config = context.Services.GetConfiguration();

        context.Services.Configure<FangXinQianOptions>(config.GetSection("EContract:FangXinQian"));
        context.Services.AddTransient<FangXinQianSignatureHelper>();
        context.Services.AddTransient<FangXinQianTokenManager>();
        context.Services.AddTransient<FangXinQianApiClient>();
        context.Services.AddTransient<IFangXinQianApiClientFactory, FangXinQianApiClientFactory>();
        context.Services.AddTransient<FangXinQianCallbackProcessor>();
        context.Services.AddTransient<IEContractProvider, FangXinQianProvider>();
        context.Services.AddTransient<IAuthProvider, FangXinQianAuthProvider>();
        context.Services.AddTransient<ISignFlowProvider, FangXinQianSignFlowProvider>();
        context.Services.AddTransient<ITemplateProvider, FangXinQianTemplateProvider>();
        context.Services.AddTransient<ISealProvider, FangXinQianSealProvider>();
        context.Services.AddTransient<IEvidenceProvider, FangXinQianEvidenceProvider>();
        context.Services.AddTransient<ICallbackHandler, FangXinQianCallbackHandler>();
        // The factory's constructor takes an IEContractProvider, which this container resolves
        // through the registration made above.
        context.Services.AddTransient<IEContractProviderFactory, FangXinQianProviderFactory>();
    }
}

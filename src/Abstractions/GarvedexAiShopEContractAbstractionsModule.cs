using Volo.Abp.Modularity;

namespace Garvedex.AiShop.EContract.Abstractions;

/// <summary>
/// 电子合同抽象层模块：服务商接口、模型、枚举与事件
/// </summary>
public class GarvedexAiShopEContractAbstractionsModule : AbpModule
{
}

/*
 * Defines a single Create method that gives callers a FangXinQianApiClient.
 */
using Garvedex.AiShop.EContract.FangXinQian.Services;

namespace Garvedex.AiShop.EContract.FangXinQian.Providers;

public interface IFangXinQianApiClientFactory
{
    FangXinQianApiClient Create();
}

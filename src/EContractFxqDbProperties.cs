/*
 * Shared database settings for this module: the connection string name, the table prefix and an
 * optional schema.
 */
namespace Garvedex.AiShop.EContract.FangXinQian;

public static class EContractFxqDbProperties
{
    public const string ConnectionStringName = "Default";

    public static string DbTablePrefix { get; set; } = "EContractFxq_";

    public static string? DbSchema { get; set; } = null;
}

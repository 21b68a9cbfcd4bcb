/*
 * Builds and runs a minimal ASP.NET Core app that hosts the FangXinQian e-contract module through
 * ABP, with its DbContext on SQLite and sign-in taken from request headers. Build registers the
 * ABP module, lets a caller add services, initializes ABP, creates the database schema, then adds
 * authentication, authorization and controller routes, in that order. Main only runs what Build
 * returns.
 */
using Garvedex.AiShop.EContract.FangXinQian.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using SignInStandIn;
using Volo.Abp;
using Volo.Abp.EntityFrameworkCore;
using Volo.Abp.Modularity;

namespace Garvedex.AiShop.EContract.FangXinQian.Example;

/// <summary>
/// 示例宿主：以 ABP 应用方式加载方信签模块，SQLite 存储，请求头登录替身
/// </summary>
[DependsOn(typeof(EContractFangXinQianEntityFrameworkCoreModule))]
public class ExampleHostModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        // Every ABP DbContext configured through AbpDbContextOptions uses SQLite with the
        // connection string ABP resolves for it.
        Configure<AbpDbContextOptions>(options =>
            options.Configure(c => c.DbContextOptions.UseSqlite(c.ConnectionString)));
        context.Services.AddHeaderSignIn();
        context.Services.AddAuthorization();
    }
}

public static class ExampleHost
{
    public static void Main(string[] args) => Build(args).Run();

    /// <summary>建好宿主：启动 ABP 应用、建表、映射控制器</summary>
    public static WebApplication Build(string[] args, Action<IServiceCollection> configureServices = null)
    {
        var builder = WebApplication.CreateBuilder(args);
        var abpApplication = builder.Services.AddApplication<ExampleHostModule>();
        // Runs after the ABP module has registered its services, so registrations added here can
        // add to or replace the module's own.
        configureServices?.Invoke(builder.Services);

        var app = builder.Build();
        // ABP is initialized against the built service provider, so this can only happen after
        // builder.Build().
        abpApplication.Initialize(app.Services);
        using (var db = app.Services.GetRequiredService<IDbContextFactory<EContractFxqDbContext>>().CreateDbContext())
        {
            // EnsureCreated builds the schema from the model only when the database does not exist
            // yet. It applies no migrations and leaves an existing database unchanged.
            db.Database.EnsureCreated();
        }

        // Authentication must run before authorization so that the authorization step sees the
        // signed-in user.
        app.UseAuthentication();
        app.UseAuthorization();
        app.MapControllers();
        return app;
    }
}

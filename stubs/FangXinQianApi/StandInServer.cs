// Stand-in for the FangXinQian e-signature open API (the service itself cannot be reached here).
// Written from this module's own callers (FangXinQianApiClient, FangXinQianTokenManager,
// FangXinQianSignatureHelper, the providers and the orchestrator). State is kept in memory.
namespace FangXinQianApiStandIn;

public static class StandInServer
{
    public static void Main(string[] args) => Build(args).Run();

    /// <summary>
    /// Serves the API under both /auth and /contract (the ends of AuthUrl and ContractUrl), the files
    /// it hands out under /files, and the face check page under /face. Accepts only the AppKey and
    /// AppSecret of its configuration.
    /// </summary>
    public static WebApplication Build(string[] args)
    {
        var app = WebApplication.CreateBuilder(args).Build();
        var api = new StandInApi(app.Configuration["AppKey"] ?? "example-app-key",
            app.Configuration["AppSecret"] ?? "example-app-secret");

        app.MapPost("/{prefix:regex(^(auth|contract)$)}/{**path}",
            (HttpRequest request, string path) => api.HandleAsync(request, "/" + path));
        app.MapGet("/files/{id}", (string id) => api.GetFile(id));
        app.MapGet("/face/{orderId}", (string orderId) => api.OpenFacePage(orderId));
        return app;
    }
}

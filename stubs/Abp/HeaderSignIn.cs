// Stand-in for the platform's sign-in service (not rebuilt): a request that carries the header
// X-User-Id: <guid> (and optionally X-User-Name, X-Tenant-Id) is signed in as that user; a request
// without it is anonymous, so [Authorize] endpoints answer 401.
using System.Security.Claims;
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Volo.Abp.MultiTenancy;

namespace SignInStandIn;

public class HeaderSignInHandler : AuthenticationHandler<AuthenticationSchemeOptions>
{
    public const string SchemeName = "HeaderSignIn";

    public HeaderSignInHandler(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger, UrlEncoder encoder)
        : base(options, logger, encoder)
    {
    }

    protected override Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        if (!Guid.TryParse(Request.Headers["X-User-Id"], out var userId))
        {
            return Task.FromResult(AuthenticateResult.NoResult());
        }

        var claims = new List<Claim> { new(ClaimTypes.NameIdentifier, userId.ToString()) };
        if (Request.Headers.TryGetValue("X-User-Name", out var userName))
            claims.Add(new Claim(ClaimTypes.Name, userName.ToString()));
        if (Request.Headers.TryGetValue("X-Tenant-Id", out var tenantId))
            claims.Add(new Claim(CurrentTenant.ClaimType, tenantId.ToString()));

        var principal = new ClaimsPrincipal(new ClaimsIdentity(claims, SchemeName));
        return Task.FromResult(AuthenticateResult.Success(new AuthenticationTicket(principal, SchemeName)));
    }
}

public static class HeaderSignInExtensions
{
    public static AuthenticationBuilder AddHeaderSignIn(this IServiceCollection services) =>
        services.AddAuthentication(HeaderSignInHandler.SchemeName)
            .AddScheme<AuthenticationSchemeOptions, HeaderSignInHandler>(HeaderSignInHandler.SchemeName, null);
}

// Stand-in for the ABP framework (Volo.Abp.AspNetCore.Mvc, Volo.Abp.Users):
// only what this module's controllers use.
using System.ComponentModel;
using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Volo.Abp.Domain.Entities;
using Volo.Abp.ExceptionHandling;
using Volo.Abp.Modularity;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Users;

namespace Volo.Abp.Users
{
    /// <summary>The signed-in user, read from the request's principal.</summary>
    public class CurrentUser
    {
        private readonly ClaimsPrincipal _principal;

        public CurrentUser(ClaimsPrincipal principal) => _principal = principal;

        public Guid? Id => Guid.TryParse(_principal?.FindFirst(ClaimTypes.NameIdentifier)?.Value, out var id) ? id : null;

        public string UserName => _principal?.FindFirst(ClaimTypes.Name)?.Value;
    }
}

namespace Volo.Abp.MultiTenancy
{
    /// <summary>The current tenant, read from the request's principal ("tenantid" claim).</summary>
    public class CurrentTenant
    {
        public const string ClaimType = "tenantid";
        private readonly ClaimsPrincipal _principal;

        public CurrentTenant(ClaimsPrincipal principal) => _principal = principal;

        public Guid? Id => Guid.TryParse(_principal?.FindFirst(ClaimType)?.Value, out var id) ? id : null;
    }
}

namespace Volo.Abp.AspNetCore.Mvc
{
    /// <summary>
    /// Adds MVC with the controllers of every loaded module, ABP's error replies, permission policies
    /// that any signed-in user meets, and JSON bodies for complex action parameters.
    /// </summary>
    public class AbpAspNetCoreMvcModule : AbpModule
    {
        public override void ConfigureServices(ServiceConfigurationContext context)
        {
            var assemblies = context.Services.GetSingletonInstance<IModuleContainer>().Modules
                .Select(m => m.Assembly).Distinct().ToList();

            context.Services.AddControllers(options =>
                {
                    options.Filters.Add<AbpExceptionFilter>();
                    options.Conventions.Add(new ComplexParameterFromBodyConvention());
                })
                .ConfigureApplicationPartManager(manager =>
                {
                    foreach (var assembly in assemblies.Where(a =>
                                 !manager.ApplicationParts.OfType<AssemblyPart>().Any(p => p.Assembly == a)))
                    {
                        manager.ApplicationParts.Add(new AssemblyPart(assembly));
                    }
                });
            context.Services.AddSingleton<IAuthorizationPolicyProvider, PermissionPolicyProvider>();
        }
    }

    /// <summary>Base controller with the current user and tenant.</summary>
    public abstract class AbpController : Controller
    {
        protected CurrentUser CurrentUser => new(HttpContext?.User);

        protected CurrentTenant CurrentTenant => new(HttpContext?.User);
    }

    /// <summary>
    /// Turns business, user-friendly and not-found exceptions into { error: { code, message } } replies:
    /// 404 for a missing entity, 403 for a business rule, as ABP answers them.
    /// </summary>
    public class AbpExceptionFilter : IExceptionFilter
    {
        public void OnException(ExceptionContext context)
        {
            var statusCode = context.Exception switch
            {
                EntityNotFoundException => 404,
                IBusinessException => 403,
                _ => 0
            };
            if (statusCode == 0) return;

            var code = (context.Exception as IHasErrorCode)?.Code;
            context.Result = new ObjectResult(new { error = new { code, message = context.Exception.Message } })
            {
                StatusCode = statusCode
            };
            context.ExceptionHandled = true;
        }
    }

    /// <summary>Every permission name ([Authorize("Platform.EContract.…")]) is met by a signed-in user.</summary>
    public class PermissionPolicyProvider : DefaultAuthorizationPolicyProvider
    {
        public PermissionPolicyProvider(IOptions<AuthorizationOptions> options) : base(options)
        {
        }

        public override async Task<AuthorizationPolicy> GetPolicyAsync(string policyName) =>
            await base.GetPolicyAsync(policyName)
            ?? new AuthorizationPolicyBuilder().RequireAuthenticatedUser().Build();
    }

    /// <summary>Complex action parameters without a binding attribute are read from the JSON body.</summary>
    public class ComplexParameterFromBodyConvention : IActionModelConvention
    {
        public void Apply(ActionModel action)
        {
            foreach (var parameter in action.Parameters.Where(p => p.BindingInfo?.BindingSource == null
                         && !TypeDescriptor.GetConverter(p.ParameterType).CanConvertFrom(typeof(string))))
            {
                parameter.BindingInfo = BindingInfo.GetBindingInfo(new object[] { new FromBodyAttribute() });
            }
        }
    }
}

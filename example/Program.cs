/*
 * Starts the example web app. Autofac builds the container from scanned IDependency types, EF Core
 * connects to MariaDB, and CSRedis is initialised statically. One middleware turns identity
 * headers into a ClaimsPrincipal before the controllers run.
 */
using Autofac;
using Autofac.Extensions.DependencyInjection;
using CSRedis;
using Microsoft.EntityFrameworkCore;
using PrileVan.Common.Base.Services.Implement;
using PrileVan.Common.Base.Services.Interface;
using PrileVan.Common.Web.Services.Implement;
using PrileVan.Common.Web.Stubs;
using PrileVan.Core.Dependency;
using PrileVan.EntityFrameworkCore;
using System.Security.Claims;
using System.Text.Encodings.Web;
using System.Text.Unicode;

var builder = WebApplication.CreateBuilder(args);
builder.Host.UseServiceProviderFactory(new AutofacServiceProviderFactory());
builder.Host.ConfigureContainer<ContainerBuilder>(container =>
{
    var assemblies = new[] { typeof(AuthBizManager).Assembly, typeof(ERPOperateLogManager).Assembly, typeof(PrileVanDbContext).Assembly };
    container.RegisterAssemblyTypes(assemblies).Where(x => typeof(IDependency).IsAssignableFrom(x)).AsImplementedInterfaces();
    // A second scan is needed for open generics such as OtherRepository<,>; without it,
    // IOtherRepository<ERPOperateLog, long> could not be resolved for ERPOperateLogManager.
    container.RegisterAssemblyOpenGenericTypes(assemblies).Where(x => typeof(IDependency).IsAssignableFrom(x)).AsImplementedInterfaces();
    // IWXMPManager does not derive from IDependency, so the scans skip it and it must be
    // registered here.
    container.RegisterType<WXMPManager>().As<IWXMPManager>();
});
builder.Services.AddControllers().AddJsonOptions(x => x.JsonSerializerOptions.Encoder = JavaScriptEncoder.Create(UnicodeRanges.All));
// The server version is given explicitly, so no connection is opened at startup to detect it.
builder.Services.AddDbContext<PrileVanDbContext>(x => x.UseMySql(builder.Configuration.GetConnectionString("Default"), new MariaDbServerVersion(new Version(10, 11))));
RedisHelper.Initialization(new CSRedisClient(builder.Configuration.GetConnectionString("Redis")));

var app = builder.Build();
// Assigned after Build, once the Autofac root exists; anything reading IocManager.Container before
// this point sees null.
IocManager.Container = app.Services.GetAutofacRoot();
app.Use((context, next) =>
{
    // 两个过滤器都会回读 POST 内容
    context.Request.EnableBuffering();
    // 替身：ERP 的登录不在此重建，用户 Id 与名称取自请求头 X-User-Id、X-User-Name
    if (context.Request.Headers.TryGetValue("X-User-Id", out var userId))
    {
        // Without the X-User-Id header, the default anonymous user stays, and CurrentUser then
        // yields UserId 0 and a null name.
        context.User = new ClaimsPrincipal(new ClaimsIdentity(new[]
        {
            new Claim(ClaimTypes.NameIdentifier, userId.ToString()),
            new Claim(ClaimTypes.Name, context.Request.Headers["X-User-Name"].ToString())
        }, "header"));
    }
    return next();
});
app.MapControllers();
app.Run();

public partial class Program
{
}

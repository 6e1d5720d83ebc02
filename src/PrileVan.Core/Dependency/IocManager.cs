/*
 * Gives static access to the root Autofac scope, which Program assigns once after the app is
 * built.
 */
using Autofac;

namespace PrileVan.Core.Dependency
{
    public static class IocManager
    {
        /// <summary>
        /// 应用程序的根容器
        /// </summary>
        public static ILifetimeScope Container { get; set; }
    }
}

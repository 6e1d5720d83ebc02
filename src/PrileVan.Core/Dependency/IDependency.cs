namespace PrileVan.Core.Dependency
{
    /// <summary>
    /// 实现此接口的类型由容器扫描注册
    /// </summary>
    public interface IDependency
    {
    }
}

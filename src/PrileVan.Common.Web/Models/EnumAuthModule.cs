/*
 * Implicit values 0 through 4 are matched against menu.model in permission queries.
 */
namespace PrileVan.Common.Web.Models
{
    /// <summary>
    /// 授权模块
    /// </summary>
    public enum EnumAuthModule
    {
        平台,
        门店后台,
        ERP小程序,
        书店POS,
        UMP
    }
}

/*
 * Status values start at 1; CheckAuthRequest maps each to a distinct result.
 */
namespace PrileVan.Common.Web.Models
{
    /// <summary>
    /// 授权业务状态
    /// </summary>
    public enum EnumAuthBizStatus
    {
        待授权 = 1,
        已授权 = 2,
        已拒绝 = 3
    }
}

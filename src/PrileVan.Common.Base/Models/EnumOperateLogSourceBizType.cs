/*
 * Business sources of operation-log entries; sale return is stored as 1.
 */
namespace PrileVan.Common.Base.Models
{
    /// <summary>
    /// 操作日志来源业务类型
    /// </summary>
    public enum EnumOperateLogSourceBizType
    {
        销售退货 = 1
    }
}

namespace PrileVan.Common.Base.Models
{
    /// <summary>
    /// 操作日志模块
    /// </summary>
    public enum EnumOperateLogModuleType
    {
        /// <summary>
        /// The value 1 is stored in module_type, so renumbering changes the meaning of existing
        /// rows.
        /// </summary>
        书店POS = 1
    }
}

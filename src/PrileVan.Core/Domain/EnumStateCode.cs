namespace PrileVan.Core.Domain
{
    /// <summary>
    /// 状态码（调用方可另用 -1、1 等自定义码）
    /// </summary>
    public enum EnumStateCode
    {
        /// <summary>
        /// As the zero value this is also the default, so an unset Code reads as 成功.
        /// </summary>
        成功 = 0,
        失败 = 500
    }
}

using System.ComponentModel;

namespace PrileVan.Common.Web.Models
{
    /// <summary>
    /// 授权业务类型
    /// </summary>
    public enum EnumAuthBizType
    {
        /// <summary>
        /// 销售退货
        /// </summary>
        [Description("销售退货")]
        SaleOrderGoodsReturn = 1,
        /// <summary>
        /// 销售手工打折
        /// </summary>
        [Description("销售手工打折")]
        SaleOrderManualDiscount,
        /// <summary>
        /// 销售换货
        /// </summary>
        [Description("销售换货")]
        SaleOrderGoodsExchange,
        /// <summary>
        /// 销售挂单取消
        /// </summary>
        [Description("销售挂单取消")]
        SaleOrderPendingCancel,
        /// <summary>
        /// 未结算销售单取消
        /// </summary>
        [Description("未结算销售单取消")]
        NotSettledSaleOrderCancel,
        /// <summary>
        /// 书店POS下班点核
        /// </summary>
        [Description("书店POS下班点核")]
        POSOffDutyCheckCash,
    }
}

/*
 * Caller identity built by CurrentUser; UserId is 0 when the id claim is missing or not a number.
 */
namespace PrileVan.AspNetCore.Mvc.Models
{
    /// <summary>
    /// 当前登录用户
    /// </summary>
    public class CurrentLoginUserModel
    {
        public long UserId { get; set; }
        public string UserName { get; set; }
    }
}

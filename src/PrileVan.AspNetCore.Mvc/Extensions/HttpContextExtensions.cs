/*
 * Reads the caller's IP address and identity from the current request for the controllers.
 */
using Microsoft.AspNetCore.Http;
using PrileVan.AspNetCore.Mvc.Models;
using System.Linq;
using System.Security.Claims;

namespace PrileVan.AspNetCore.Mvc.Extensions
{
    public static class HttpContextExtensions
    {
        /// <summary>
        /// 客户端IP：X-Forwarded-For 的第一个地址，否则为连接的远端地址
        /// </summary>
        public static string GetClientIp(this HttpContext context)
        {
            string forwarded = context.Request.Headers["X-Forwarded-For"].FirstOrDefault();
            if (!string.IsNullOrWhiteSpace(forwarded))
            {
                return forwarded.Split(',')[0].Trim();
            }
            // Returns null when the connection has no remote address.
            return context.Connection.RemoteIpAddress?.ToString();
        }

        /// <summary>
        /// 从登录身份的 Claims 取当前用户
        /// </summary>
        public static CurrentLoginUserModel CurrentUser(this HttpContext context)
        {
            // A missing or non-numeric claim leaves userId at 0 instead of throwing; a missing
            // name claim gives null.
            long.TryParse(context.User.FindFirstValue(ClaimTypes.NameIdentifier), out long userId);
            return new CurrentLoginUserModel { UserId = userId, UserName = context.User.FindFirstValue(ClaimTypes.Name) };
        }
    }
}

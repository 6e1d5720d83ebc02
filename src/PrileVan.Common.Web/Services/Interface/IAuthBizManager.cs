/*
 * Sets out the authorization-request operations that AuthBizManager implements and
 * AuthCheckAttribute resolves from the Autofac container. A request is created with a returned
 * code and decided by an approver through its numeric id. The requester's later calls are verified
 * by code. Deriving from IDependency marks the service for container registration.
 */
using PrileVan.AspNetCore.Mvc.Models;
using PrileVan.Common.Web.Models;
using PrileVan.Common.Web.Models.Entitys;
using PrileVan.Core.Domain;
using PrileVan.Core.Dependency;

namespace PrileVan.Common.Web.Services.Interface
{
    public interface IAuthBizManager : IDependency
    {
        /// <summary>
        /// 创建授权请求
        /// </summary>
        string CreateAuthRequest(long storeId, CurrentLoginUserModel currentUser, string ip, EnumAuthModule authModule, EnumAuthBizType bizType, string reqContent,string reqBizNo=null);

        /// <summary>
        /// 审核授权请求
        /// </summary>
        CallResult AuditAuthRequest(CurrentLoginUserModel currentLoginUser, long authLogId, EnumAuthBizStatus authStatus, string reason, string ip);

        /// <summary>
        /// 获取授权请求
        /// </summary>
        CallResult<AuthBizLog> GetAuthRequest(long authLogId);

        /// <summary>
        /// 校验授权请求
        /// </summary>
        CallResult<long> CheckAuthRequest(CurrentLoginUserModel currentLoginUser, string key, string ip);

        /// <summary>
        /// 通过AuthCode转换AuthLogId
        /// </summary>
        long? ConvertAuthCodeToId(string key);

        /// <summary>
        /// 更新biz_no
        /// </summary>
        bool UpdateBizNo(long authLogId,string bizNo);
    }
}

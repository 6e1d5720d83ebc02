/*
 * Creates, decides and verifies authorization requests for sensitive operations. Each request is a
 * database row plus two Redis entries kept for 30 minutes: auth_code:{code} holds the row and
 * auth_code:{id} holds the code. CreateAuthRequest writes the row and both entries, approves the
 * request at once when the requester holds the permission, and otherwise notifies permitted users'
 * mini-program accounts through IWXMPManager. An approver then works by id through GetAuthRequest
 * and AuditAuthRequest, while the requester presents the code, which CheckAuthRequest checks
 * against the cached row.
 */
using PrileVan.Common.Base.Services.Interface;
using PrileVan.Common.Web.Models;
using PrileVan.Common.Web.Models.Entitys;
using PrileVan.Common.Web.Services.Interface;
using PrileVan.Core.Domain;
using PrileVan.Core.Extensions;
using PrileVan.EntityFrameworkCore.Repositories;
using PrileVan.EntityFrameworkCore.Sql;
using PrileVan.AspNetCore.Mvc.Models;
using CSRedis;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using PrileVan.Core.Dependency;

namespace PrileVan.Common.Web.Services.Implement
{
    public class AuthBizManager : IAuthBizManager
    {
        private readonly IRepository _repository;
        private readonly IOtherRepository<AuthBizLog, long> _authBizLogOtherRepository;
        private readonly IWXMPManager _wxMpManager;
        private readonly ILogger<AuthBizManager> _logger;

        public AuthBizManager(IRepository repository,
            IOtherRepository<AuthBizLog, long> authBizLogOtherRepository,
            IWXMPManager wxMpManager,
            ILogger<AuthBizManager> logger)
        {
            _repository = repository;
            _authBizLogOtherRepository = authBizLogOtherRepository;
            _wxMpManager = wxMpManager;
            _logger = logger;
        }

        /// <summary>
        /// 获取授权标识
        /// </summary>
        private string GetAuthCode(string key)
        {
            // Both cache entries share this prefix, for example auth_code:42 and auth_code:{32-hex
            // code}.
            return "auth_code:" + key;
        }

        /// <summary>
        /// 获取可授权角色对应的用户Id和openId
        /// </summary>
        private List<Tuple<long, string>> GetCanAuditRoleUserInfoList(long storeId, EnumAuthModule authModule, EnumAuthBizType bizType)
        {
            // The query returns one row per qualifying role link, so a user with two matching
            // roles appears twice. menu.serial_no is matched to the enum name, for example
            // "SaleOrderGoodsReturn".
            var query = _repository.SqlQueryAnonymousType(@"
SELECT usr.id,usr.mp_open_id FROM tb_sys_role_menu_rel menu_rel
JOIN tb_sys_model_menu menu ON menu.id=menu_rel.menu_id
JOIN tb_sys_user_role role_rel ON menu_rel.role_id=role_rel.role_id
JOIN tb_sys_user usr ON usr.id=role_rel.sysuser_id
WHERE usr.store_id=@storeId AND menu.model=@authModule AND menu.serial_no=@action;", new
            {
                id = 0L,
                mp_open_id = ""
            }, new
            {
                storeId,
                authModule = authModule.ToInt(),
                action = bizType.ToString()
            });
            return query.Select(x => new Tuple<long, string>(x.id, x.mp_open_id)).ToList();
        }

        /// <summary>
        /// 创建授权请求
        /// </summary>
        public string CreateAuthRequest(long storeId, CurrentLoginUserModel currentUser, string ip, EnumAuthModule authModule, EnumAuthBizType bizType, string reqContent, string reqBizNo = null)
        {
            // One timestamp is used for the create, update and automatic approval times.
            DateTime nowTime = DateTime.Now;

            AuthBizLog authLog = new AuthBizLog
            {
                store_id = storeId,
                store_name = _repository.ExecuteSqlScalar<string>($"SELECT name FROM tb_sto_store WHERE id = {storeId}"),
                module = authModule,
                biz_type = bizType,
                create_ip = ip,
                create_user_id = currentUser.UserId,
                create_user_name = currentUser.UserName,
                biz_content = reqContent,
                biz_no = reqBizNo,
                create_time = nowTime,
                update_time = nowTime,
                auth_status = EnumAuthBizStatus.待授权
            };

            var canAuditRoleUserInfoList = GetCanAuditRoleUserInfoList(storeId, authModule, bizType);
            //可审核的角色用户是自己，默认为审核
            if (canAuditRoleUserInfoList.Any(x => x.Item1 == currentUser.UserId))
            {
                authLog.auth_status = EnumAuthBizStatus.已授权;
                authLog.auth_user_id = currentUser.UserId;
                authLog.auth_user_name = currentUser.UserName;
                authLog.auth_time = nowTime;
                authLog.auth_ip = ip;
            }

            // authLog.id is read after this insert for the notification link and the cache entry.
            _authBizLogOtherRepository.Insert(authLog, true);

            if (authLog.auth_status == EnumAuthBizStatus.待授权)
            {
                _logger.LogInformation("canAuditRoleUserInfoList:" + JsonConvert.SerializeObject(canAuditRoleUserInfoList));
                //推送通知给相关有权限人
                canAuditRoleUserInfoList
                    .Where(x => !string.IsNullOrWhiteSpace(x.Item2))
                    .Select(x => x.Item2)
                    .Distinct()
                    .ToList()
                    .ForEach(openId =>
                    {
                        _wxMpManager.PushBizChangeTemplateMsg(
                        "请求授权", openId, "请求授权",
                    $"{authLog.store_name}{currentUser.UserName} 请求您对 {authLog.biz_type.ToDescription()} 进行授权",
                        null, "YOUR_MINIPROGRAM_APPID", $"pages/auth/index?id={authLog.id}", false, 600);
                    });
            }

            // The "N" format gives 32 hex digits with no hyphens.
            string key = Guid.NewGuid().ToString("N");
            // For id 42 and code c, auth_code:c holds the whole row and auth_code:42 holds c. The
            // two entries get separate 30-minute lifetimes.
            RedisHelper.Set(GetAuthCode(key), authLog, TimeSpan.FromMinutes(30));

            RedisHelper.Set(GetAuthCode(authLog.id.ToString()), key, TimeSpan.FromMinutes(30));

            return key;
        }

        /// <summary>
        /// 审核授权请求
        /// </summary>
        public CallResult AuditAuthRequest(CurrentLoginUserModel currentLoginUser, long authLogId, EnumAuthBizStatus authStatus, string reason, string ip)
        {
            // The request is looked up through Redis, so once the 30-minute entries expire it can
            // no longer be decided, although the row remains.
            var getAuthReqRs = GetAuthRequest(authLogId);
            if (!getAuthReqRs.Success)
            {
                return CallResult.Fail(getAuthReqRs.Message, getAuthReqRs.Code);
            }

            var authLog = getAuthReqRs.Data;
            if (authLog.auth_status != EnumAuthBizStatus.待授权)
            {
                return CallResult.Fail("授权请求已处理");
            }
            // The approver's store is read from the user table and must equal the request's store.
            long userStoreId = _repository.ExecuteSqlScalar<long>($"SELECT store_id FROM tb_sys_user WHERE id = {currentLoginUser.UserId}");

            if (authLog.store_id != userStoreId)
            {
                return CallResult.Fail("非当前门店账号不可授权");
            }

            //验证是否有权限
            var userModuleActionQty = _repository.ExecuteSqlScalar<int>(@"SELECT COUNT(1) FROM tb_sys_role_menu_rel menu_rel
JOIN tb_sys_model_menu menu ON menu.id=menu_rel.menu_id
JOIN tb_sys_user_role role_rel ON menu_rel.role_id=role_rel.role_id
JOIN tb_sys_user usr ON usr.id=role_rel.sysuser_id
WHERE usr.id=@userId AND menu.model=@authModule AND menu.serial_no=@action", new
            {
                userId = currentLoginUser.UserId,
                authModule = authLog.module.ToInt(),
                action = authLog.biz_type.ToString(),
            });

            // The permission test uses the same role and menu joins as the notification query,
            // restricted to this one user.
            if (userModuleActionQty == 0)
            {
                return CallResult.Fail("当前账号无授权权限");
            }

            // The row is reloaded from the database so the update is applied to the stored entity,
            // not to the cached copy.
            var updateObj = _authBizLogOtherRepository.Get(authLog.id);
            if (updateObj == null)
            {
                return CallResult.Fail("授权请求不存在");
            }
            updateObj.auth_status = authStatus;
            updateObj.auth_user_id = currentLoginUser.UserId;
            updateObj.auth_user_name = currentLoginUser.UserName;
            updateObj.auth_time = DateTime.Now;
            updateObj.reason = reason;
            updateObj.auth_ip = ip;

            _authBizLogOtherRepository.Update(updateObj, true);

            //redis 中的值也需要更新（询问code过期时间较短）
            RedisHelper.Set(GetAuthCode(authLog.key), updateObj, TimeSpan.FromMinutes(30));

            return CallResult.Ok();
        }

        /// <summary>
        /// 获取授权请求
        /// </summary>
        public CallResult<AuthBizLog> GetAuthRequest(long authLogId)
        {
            // Lookup takes two steps: the id gives the code, then the code gives the cached row.
            // Either step missing yields the same failure.
            string key = RedisHelper.Get(GetAuthCode(authLogId.ToString()));
            if (string.IsNullOrWhiteSpace(key))
            {
                return CallResult.Fail<AuthBizLog>("授权请求已过期或不存在");
            }
            var authLog = RedisHelper.Get<AuthBizLog>(GetAuthCode(key));
            if (authLog == null)
            {
                return CallResult.Fail<AuthBizLog>("授权请求已过期或不存在");
            }
            // The cached row never carries its code, so it is restored here for the caller.
            authLog.key = key;
            return CallResult.Ok<AuthBizLog>(authLog);
        }

        /// <summary>
        /// 通过AuthCode转换AuthLogId
        /// </summary>
        public long? ConvertAuthCodeToId(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return null;
            }

            // Only the cache is consulted, so an expired code returns null even though its row
            // still exists.
            var authLog = RedisHelper.Get<AuthBizLog>(GetAuthCode(key));
            if (authLog == null)
            {
                return null;
            }
            return authLog.id;
        }

        /// <summary>
        /// 校验授权请求(待授权返回-1)
        /// </summary>
        public CallResult<long> CheckAuthRequest(CurrentLoginUserModel currentLoginUser, string key, string ip)
        {
            // Checks run in order: presence, cache entry, requester id, requester IP, then status.
            // On success Data is the approver's user id.
            if (string.IsNullOrWhiteSpace(key))
            {
                return CallResult.Fail<long>("授权代码为空");
            }
            var authLog = RedisHelper.Get<AuthBizLog>(GetAuthCode(key));
            if (authLog == null)
            {
                return CallResult.Fail<long>("授权请求已过期");
            }

            if (authLog.create_user_id != currentLoginUser.UserId)
            {
                return CallResult.Fail<long>("非当前用户的授权请求");
            }

            if (authLog.create_ip != ip)
            {
                return CallResult.Fail<long>("发起授权请求IP发生变化");
            }

            if (authLog.auth_status == EnumAuthBizStatus.待授权)
            {
                // Code -1 marks a pending request, so a client can keep polling; a refusal uses
                // code 1.
                return CallResult.Fail<long>("尚未授权，请稍候", (EnumStateCode)(-1));
            }

            if (authLog.auth_status == EnumAuthBizStatus.已拒绝)
            {
                return CallResult.Fail<long>("授权请求已被拒绝", (EnumStateCode)1);
            }

            if (authLog.auth_status == EnumAuthBizStatus.已授权)
            {
                // An approved row with no approver id, or any unlisted status, ends in the final
                // failure.
                if (authLog.auth_user_id.HasValue)
                {
                    return CallResult.Ok<long>(authLog.auth_user_id.Value, "授权请求已授权");
                }
            }

            return CallResult.Fail<long>("授权请求状态异常");
        }

        /// <summary>
        /// 更新biz_no
        /// </summary>
        public bool UpdateBizNo(long authLogId, string bizNo)
        {
            // Only the database row is changed; the cached copy keeps its old biz_no.
            var authLog = _authBizLogOtherRepository.Get(authLogId);
            if (authLog == null)
            {
                return false;
            }

            authLog.biz_no = bizNo;
            authLog.update_time = DateTime.Now;

            _authBizLogOtherRepository.Update(authLog, true);
            return true;
        }
    }
}

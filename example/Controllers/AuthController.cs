/*
 * Exposes the authorization-request workflow under the auth route. A caller creates a request and
 * receives its code, an approver reads and audits it, and the caller checks the code; a sample
 * sale-return action is guarded by AuthCheck and logged by OperateLog. Each action reads the
 * current user from the request's claims and the client IP from HttpContext, passes them to
 * IAuthBizManager and returns its CallResult, except creation, which wraps the result itself.
 */
using Microsoft.AspNetCore.Mvc;
using PrileVan.AspNetCore.Mvc.Extensions;
using PrileVan.Common.Base.Models;
using PrileVan.Common.Web.Filters;
using PrileVan.Common.Web.Models;
using PrileVan.Common.Web.Models.Entitys;
using PrileVan.Common.Web.Services.Interface;
using PrileVan.Core.Domain;

namespace PrileVan.Common.Web.Example.Controllers
{
    [Route("auth")]
    public class AuthController : Controller
    {
        private readonly IAuthBizManager _authBizManager;

        public AuthController(IAuthBizManager authBizManager)
        {
            _authBizManager = authBizManager;
        }

        /// <summary>
        /// 请求授权，返回授权代码
        /// </summary>
        [HttpPost("request")]
        public CallResult<string> CreateAuthRequest(long storeId, EnumAuthModule module, EnumAuthBizType bizType, string content, string bizNo)
        {
            // The manager returns the bare code, so it is wrapped with CallResult.Ok; this
            // response therefore always has Success true, with the code in Data.
            return CallResult.Ok(_authBizManager.CreateAuthRequest(storeId, HttpContext.CurrentUser(), HttpContext.GetClientIp(), module, bizType, content, bizNo));
        }

        [HttpGet("request/{id}")]
        public CallResult<AuthBizLog> GetAuthRequest(long id)
        {
            return _authBizManager.GetAuthRequest(id);
        }

        /// <summary>
        /// 审核（status：2 已授权，3 已拒绝）
        /// </summary>
        [HttpPost("request/{id}/audit")]
        public CallResult AuditAuthRequest(long id, EnumAuthBizStatus status, string reason)
        {
            return _authBizManager.AuditAuthRequest(HttpContext.CurrentUser(), id, status, reason, HttpContext.GetClientIp());
        }

        [HttpGet("check")]
        public CallResult<long> CheckAuthRequest(string code)
        {
            return _authBizManager.CheckAuthRequest(HttpContext.CurrentUser(), code, HttpContext.GetClientIp());
        }

        /// <summary>
        /// 销售退货：金额超过300需授权
        /// </summary>
        [HttpPost("sale-return")]
        [AuthCheck(ContinueFunc = "(req)=>req.total_money>300")]
        [OperateLog(BizType = EnumOperateLogSourceBizType.销售退货, ModuleType = EnumOperateLogModuleType.书店POS)]
        public CallResult SaleReturn([FromBody] SaleReturnModel model)
        {
            // The code arrives in the BL-AUTH-CODE header, the same header the tests send; when no
            // id comes back, as when no code was needed, the action still succeeds without
            // touching any auth log.
            long? authLogId = _authBizManager.ConvertAuthCodeToId(Request.Headers["BL-AUTH-CODE"]);
            if (authLogId.HasValue)
            {
                // Links the used authorization to this order; the tests read the order number back
                // as biz_no on the auth log.
                _authBizManager.UpdateBizNo(authLogId.Value, model.order_no);
            }
            return CallResult.Ok();
        }

        /// <summary>
        /// The JSON keys and the ContinueFunc expression req.total_money refer to these properties
        /// by their exact snake_case names.
        /// </summary>
        public class SaleReturnModel
        {
            public string order_no { get; set; }
            /// <summary>
            /// The threshold is strict: a total of exactly 300 needs no code, while 300.01 does.
            /// </summary>
            public decimal total_money { get; set; }
        }
    }
}

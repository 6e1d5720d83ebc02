/*
 * Guards an MVC action behind a one-use authorization code. The request must carry a BL-AUTH-CODE
 * header whose cached authorization record, checked by IAuthBizManager.CheckAuthRequest, belongs
 * to the current user and IP and is approved. A Redis counter then lets each code pass only once
 * within 30 minutes. An optional JavaScript predicate, run with Jint over a POST's JSON body, can
 * waive the whole check when it returns false. Every refusal sets context.Result to a failed
 * CallResult instead of running the action.
 */
using Autofac;
using PrileVan.AspNetCore.Mvc.Extensions;
using PrileVan.AspNetCore.Mvc.Models;
using PrileVan.Common.Web.Models;
using PrileVan.Common.Web.Services.Interface;
using PrileVan.Core.Dependency;
using PrileVan.Core.Domain;
using CSRedis;
using Jint;
using Jint.Native.Json;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace PrileVan.Common.Web.Filters
{
    public class AuthCheckAttribute : ActionFilterAttribute
    {
        /// <summary>
        /// 表达式
        /// Func(req),如(req)=>req.total_money>300
        /// 如果为false，则不校验
        /// </summary>
        public string ContinueFunc { get; set; }

        /// <summary>
        /// Steps run in a fixed order: the optional predicate waiver, then header presence, then
        /// CheckAuthRequest, then the use counter; only the last step burns the code.
        /// </summary>
        public override async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
        {
            var request = context.HttpContext.Request;

            #region 免检（通过表达式判断）
            // The waiver is only tried for POST requests with ContinueFunc set; other requests
            // always go through the code check.
            if (!string.IsNullOrWhiteSpace(ContinueFunc) && request.Method.ToUpper().Equals("POST"))
            {
                // The reader is never disposed, so the request body stream stays open for later
                // model binding.
                StreamReader reader = new StreamReader(request.Body);
                // Setting Position needs a seekable body, so request buffering must be on before
                // this filter runs.
                request.Body.Position = 0;
                string reqContent = await reader.ReadToEndAsync();
                // Rewinding again lets model binding read the same body after this filter.
                request.Body.Position = 0;
                // Bodies that do not look like JSON skip the predicate and fall through to the
                // code check.
                if (reqContent.StartsWith("[") || reqContent.StartsWith("{"))
                {
                    try
                    {
                        var engine = new Engine();

                        // With "(req)=>req.total_money>300" and the body {"total_money":200},
                        // Evaluate yields the function, Invoke returns false, and the action runs
                        // with no code at all.
                        var func = engine.Evaluate(ContinueFunc);
                        var req = new JsonParser(engine).Parse(reqContent);
                        var result = engine.Invoke(func, req).AsBoolean();
                        if (!result)
                        {
                            await base.OnActionExecutionAsync(context, next);
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any script, parse or conversion error rejects the request and the action
                        // is not run.
                        context.Result = new JsonResult(CallResult.Fail("执行ContinueFunc表达式出错:" + ex.Message));
                        return;
                    }
                }
            }
            #endregion

            // This IP must equal the create_ip stored when the code was issued.
            string ip = context.HttpContext.GetClientIp();

            // The name is matched case-insensitively. With no such header the default pair's empty
            // value turns into a null string, which the next check rejects.
            KeyValuePair<string, Microsoft.Extensions.Primitives.StringValues> header = context.HttpContext.Request.Headers.FirstOrDefault(x => x.Key.ToUpper().Equals("BL-AUTH-CODE"));
            string key = header.Value;
            if (string.IsNullOrEmpty(key))
            {
                context.Result = new JsonResult(CallResult.Fail("授权信息不存在"));
                return;
            }

            CurrentLoginUserModel currentUser = context.HttpContext.CurrentUser();

            // A child Autofac scope is opened per request and disposed when the method returns.
            using var scope = IocManager.Container.BeginLifetimeScope();
            var authBizManager = scope.Resolve<IAuthBizManager>();
            var authRs = authBizManager.CheckAuthRequest(currentUser, key, ip);
            if (!authRs.Success)
            {
                context.Result = new JsonResult(authRs);
                return;
            }

            //禁止多次使用
            string usedQtyKey = $"auth_code_check_qty:{key}";
            // IncrBy returns the count after incrementing. The first use gets 1, passes, and sets
            // a 30-minute expiry; a second use within that window gets 2 and is refused. Refused
            // uses still raise the count.
            long usedQty = RedisHelper.IncrBy(usedQtyKey);

            if (usedQty > 1)
            {//只增加不操作次数
                context.Result = new JsonResult(CallResult.Fail("授权请求已被使用"));
                return;
            }
            else
            {
                //设置保存30分钟
                RedisHelper.Expire(usedQtyKey, TimeSpan.FromMinutes(30));
            }
            await base.OnActionExecutionAsync(context, next);
        }
    }
}

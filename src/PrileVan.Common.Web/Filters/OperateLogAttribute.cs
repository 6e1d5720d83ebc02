/*
 * Records an audit row for each request to an annotated action, in two phases. Before the action
 * it captures the user, client IP, store id header, full URL and request content, inserts an
 * ERPOperateLog and stores it in HttpContext.Items. When a result is about to be written, it takes
 * that same record back out and passes its id and the serialized response to OperateLogComplete.
 * The Items entry is the only state shared between the two phases, so the completion step depends
 * on the action phase having run first.
 */
using Autofac;
using PrileVan.AspNetCore.Mvc.Extensions;
using PrileVan.AspNetCore.Mvc.Models;
using PrileVan.Common.Base.Models;
using PrileVan.Common.Base.Models.Entitys.OperateLog;
using PrileVan.Common.Base.Services.Interface;
using PrileVan.Core.Dependency;
using PrileVan.Core.Domain;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace PrileVan.Common.Web.Filters
{
    public class OperateLogAttribute : ActionFilterAttribute
    {
      

        /// <summary>
        /// This key links the record inserted before the action to the result phase of the same
        /// request.
        /// </summary>
        private const string OPERATE_LOG_KEY = "OperateLog";

        public EnumOperateLogSourceBizType BizType { get; set; }

        public EnumOperateLogModuleType ModuleType { get; set; }

        /// <summary>
        /// The row is inserted before the action runs, so a request is logged even if the action
        /// later fails.
        /// </summary>
        public override async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
        {

            CurrentLoginUserModel currentUser = context.HttpContext.CurrentUser();
            string ip = context.HttpContext.GetClientIp();

            string reqContent = "";
            HttpRequest request = context.HttpContext.Request;

            // POST requests log their body. Every other method logs the path plus query string.
            if (context.HttpContext.Request.Method.ToLower() == "post")
            {

                StreamReader reader = new StreamReader(request.Body);
                // Rewinding needs a seekable body; the second rewind leaves the stream at the
                // start for model binding.
                request.Body.Position = 0;
                reqContent = await reader.ReadToEndAsync();
                request.Body.Position = 0;

            }
            else
            {
                reqContent = new StringBuilder().Append(request.Path).Append(request.QueryString).ToString();
            }

            long storeId = 0;
            // The store id falls back to 0 when the header is absent or has no value; a value that
            // is not numeric makes long.Parse throw.
            if (context.HttpContext.Request.Headers.TryGetValue("BL-SID", out StringValues sidStr) || context.HttpContext.Request.Headers.TryGetValue("BL-SID".ToLower(), out sidStr))
            {
                storeId = long.Parse(sidStr.FirstOrDefault() ?? "0");
            }
            var operLog = new ERPOperateLog
            {
                action_url = new StringBuilder().Append(request.Scheme)
                .Append("://")
                .Append(request.Host)
                .Append(request.PathBase)
                .Append(request.Path)
                .Append(request.QueryString).ToString(),
                source_biz_type = BizType,
                module_type = ModuleType,
                create_time = DateTime.Now,
                emp_id = currentUser.UserId,
                emp_name = currentUser.UserName,
                source_ip = ip,
                request_content = reqContent,
                source_biz_name = BizType.ToString(),
                store_id = storeId,
            };

            using var scope = IocManager.Container.BeginLifetimeScope();
            scope.Resolve<IERPOperateLogManager>().InsertOperateLogs(new List<ERPOperateLog> { operLog });
            // The record is placed in Items so OnResultExecutionAsync can complete the same row.
            context.HttpContext.Items[OPERATE_LOG_KEY] = operLog;

            await base.OnActionExecutionAsync(context, next);
        }

        /// <summary>
        /// Completion only happens for ObjectResult, ContentResult and JsonResult; other result
        /// kinds leave the row without a completion time or response.
        /// </summary>
        public async override Task OnResultExecutionAsync(ResultExecutingContext context, ResultExecutionDelegate next)
        {
            object operLogObj = null;
            var objectResult = context.Result as ObjectResult;
            var contentResult = context.Result as ContentResult;
            var jsonResult = context.Result as JsonResult;

            if (objectResult != null || contentResult != null || jsonResult != null)
            {
                if (context.HttpContext.Items.TryGetValue(OPERATE_LOG_KEY, out operLogObj))
                {
                    var logInfo = operLogObj as ERPOperateLog;
                    if (logInfo != null)
                    {
                        logInfo.complete_time = DateTime.Now;
                        if (objectResult != null)
                        {
                            // ObjectResult and JsonResult values are serialized with Json.NET,
                            // while ContentResult text is stored as it is.
                            logInfo.response_content = JsonConvert.SerializeObject(objectResult.Value);
                        }
                        else if (contentResult != null)
                        {
                            logInfo.response_content = contentResult.Content;
                        }
                        else if (jsonResult != null)
                        {
                            logInfo.response_content = JsonConvert.SerializeObject(jsonResult.Value);
                        }
                        using var scope = IocManager.Container.BeginLifetimeScope();
                        // Only the id and response content are passed on; complete_time is set on
                        // the in-memory record here.
                        scope.Resolve<IERPOperateLogManager>().OperateLogComplete(logInfo.id, logInfo.response_content);
                    }
                }
            }
            await base.OnResultExecutionAsync(context, next);

        }
    }
}

/*
 * Contract for the operation-log service; deriving from IDependency lets the container's scan
 * register ERPOperateLogManager under it.
 */
using PrileVan.Common.Base.Models.Entitys.OperateLog;
using PrileVan.Core.Dependency;
using System.Collections.Generic;

namespace PrileVan.Common.Base.Services.Interface
{
    public interface IERPOperateLogManager : IDependency
    {
        /// <summary>
        /// 写入操作日志
        /// </summary>
        void InsertOperateLogs(List<ERPOperateLog> operateLogs);

        /// <summary>
        /// 操作完成：记录响应内容与完成时间
        /// </summary>
        void OperateLogComplete(long id, string responseContent);
    }
}

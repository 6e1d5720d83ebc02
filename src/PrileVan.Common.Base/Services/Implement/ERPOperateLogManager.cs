/*
 * Records operations in two steps through the generic repository. Rows are inserted when an
 * operation starts; a later call finds one row by id and stores its response and finish time. Both
 * steps save immediately rather than waiting for a shared SaveChanges.
 */
using PrileVan.Common.Base.Models.Entitys.OperateLog;
using PrileVan.Common.Base.Services.Interface;
using PrileVan.EntityFrameworkCore.Repositories;
using System;
using System.Collections.Generic;

namespace PrileVan.Common.Base.Services.Implement
{
    public class ERPOperateLogManager : IERPOperateLogManager
    {
        private readonly IOtherRepository<ERPOperateLog, long> _operateLogRepository;

        public ERPOperateLogManager(IOtherRepository<ERPOperateLog, long> operateLogRepository)
        {
            _operateLogRepository = operateLogRepository;
        }

        /// <summary>
        /// 写入操作日志
        /// </summary>
        public void InsertOperateLogs(List<ERPOperateLog> operateLogs)
        {
            // Each row is saved by its own SaveChanges, so a failure partway keeps the rows
            // already written; an empty list writes nothing.
            operateLogs.ForEach(x => _operateLogRepository.Insert(x, true));
        }

        /// <summary>
        /// 操作完成：记录响应内容与完成时间
        /// </summary>
        public void OperateLogComplete(long id, string responseContent)
        {
            var operateLog = _operateLogRepository.Get(id);
            // An unknown id is ignored without error.
            if (operateLog == null)
            {
                return;
            }
            operateLog.response_content = responseContent;
            // Uses local server time, via DateTime.Now.
            operateLog.complete_time = DateTime.Now;
            _operateLogRepository.Update(operateLog, true);
        }
    }
}

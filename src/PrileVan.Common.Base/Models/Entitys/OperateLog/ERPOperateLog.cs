/*
 * One row of erp_operate_log, holding an operation's request, employee and IP, and later its
 * response. Deriving from EntityBase supplies the id key and causes PrileVanDbContext to map it.
 */
using PrileVan.Core.Entity;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace PrileVan.Common.Base.Models.Entitys.OperateLog
{
    /// <summary>
    /// 操作日志
    /// </summary>
    [Table("erp_operate_log")]
    public class ERPOperateLog : EntityBase
    {
        public string action_url { get; set; }
        public EnumOperateLogSourceBizType source_biz_type { get; set; }
        public string source_biz_name { get; set; }
        public EnumOperateLogModuleType module_type { get; set; }
        public long store_id { get; set; }
        public long emp_id { get; set; }
        public string emp_name { get; set; }
        public string source_ip { get; set; }
        public string request_content { get; set; }
        public string response_content { get; set; }
        public DateTime create_time { get; set; }
        /// <summary>
        /// Stays null until OperateLogComplete stamps it, so a null value marks an operation whose
        /// completion was never recorded.
        /// </summary>
        public DateTime? complete_time { get; set; }
    }
}

/*
 * Maps the erp_auth_biz_log table holding one authorization request each. It records who raised
 * it, from which IP, and for what store, module and business type, and, once decided, who approved
 * or refused it and when. The same object is also cached in Redis, where the unmapped store_name
 * and key travel with it.
 */
using PrileVan.Core.Entity;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace PrileVan.Common.Web.Models.Entitys
{
    [Serializable]
    [Table("erp_auth_biz_log")]
    public class AuthBizLog : EntityBase
    {
        public long store_id { get; set; }
        /// <summary>
        /// Not stored in the table. It is filled when a request is created and carried only in the
        /// Redis copy.
        /// </summary>
        [NotMapped]
        public string store_name { get; set; }
        /// <summary>
        /// Stored as a nullable integer and used to pick the permission menu's model column.
        /// </summary>
        public EnumAuthModule? module { get; set; }
        public EnumAuthBizType biz_type { get; set; }
        /// <summary>
        /// 业务流水号
        /// </summary>
        public string biz_no { get; set; }
        /// <summary>
        /// 业务内容
        /// </summary> 
        public string biz_content { get; set; }
        /// <summary>
        /// 授权状态
        /// </summary> 
        public EnumAuthBizStatus auth_status { get; set; }
        /// <summary>
        /// 拒绝原因
        /// </summary>
        public string reason { get; set; }
        public long create_user_id { get; set; }
        public string create_user_name { get; set; }
        public string create_ip { get; set; }
        /// <summary>
        /// The auth_* fields stay null until a request is decided or approved automatically at
        /// creation.
        /// </summary>
        public long? auth_user_id { get; set; }
        public string auth_user_name { get; set; }
        public DateTime? auth_time { get; set; }
        public string auth_ip { get; set; }
        public DateTime create_time { get; set; }
        public DateTime update_time { get; set; }

        /// <summary>
        /// Not stored in the table. GetAuthRequest fills it with the Redis code, and
        /// AuditAuthRequest uses it to rewrite the cache.
        /// </summary>
        [NotMapped]
        public string key { get; set; }
    }
}

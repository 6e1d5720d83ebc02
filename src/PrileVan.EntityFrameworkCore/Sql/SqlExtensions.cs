/*
 * Runs raw SQL through Dapper on the connection behind a repository's DbContext.
 */
using Dapper;
using Microsoft.EntityFrameworkCore;
using PrileVan.EntityFrameworkCore.Repositories;
using System.Collections.Generic;

namespace PrileVan.EntityFrameworkCore.Sql
{
    /// <summary>
    /// 在仓储的数据库连接上执行 SQL（@name 参数取自匿名对象）
    /// </summary>
    public static class SqlExtensions
    {
        public static T ExecuteSqlScalar<T>(this IRepository repository, string sql, object param = null)
        {
            // Dapper opens a closed connection for the call and closes it afterwards; the
            // properties of param bind to @name placeholders.
            return repository.DbContext.Database.GetDbConnection().ExecuteScalar<T>(sql, param);
        }

        /// <summary>
        /// 查询为匿名类型（列的顺序与类型须与模板一致）
        /// </summary>
        public static IEnumerable<T> SqlQueryAnonymousType<T>(this IRepository repository, string sql, T template, object param)
        {
            // The template only lets the compiler infer T, and its values are never read. Dapper
            // fills anonymous types through their constructor, which is why column order and types
            // must match.
            return repository.DbContext.Database.GetDbConnection().Query<T>(sql, param);
        }
    }
}

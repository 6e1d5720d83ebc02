/*
 * Builds the EF Core model by reflection instead of from DbSet properties.
 */
using Microsoft.EntityFrameworkCore;
using PrileVan.Core.Entity;
using System;
using System.Linq;

namespace PrileVan.EntityFrameworkCore
{
    /// <summary>
    /// 映射已加载程序集中所有 EntityBase 实体的 DbContext
    /// </summary>
    public class PrileVanDbContext : DbContext
    {
        public PrileVanDbContext(DbContextOptions<PrileVanDbContext> options) : base(options)
        {
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // The scan runs when the model is first built, so an entity in an assembly that is not
            // yet loaded at that moment is left out. Dynamic assemblies are skipped because
            // GetExportedTypes throws for them.
            var entityTypes = AppDomain.CurrentDomain.GetAssemblies()
                .Where(x => !x.IsDynamic)
                .SelectMany(x => x.GetExportedTypes())
                .Where(x => x.IsClass && !x.IsAbstract && typeof(EntityBase).IsAssignableFrom(x));
            foreach (var entityType in entityTypes)
            {
                // Table names come from each class's Table attribute, such as erp_operate_log.
                modelBuilder.Entity(entityType);
            }
        }
    }
}

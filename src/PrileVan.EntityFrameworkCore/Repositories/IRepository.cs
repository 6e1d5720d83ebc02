/*
 * IRepository exposes the raw DbContext for SQL helpers, while IOtherRepository offers insert,
 * lookup and update for one entity type. Both derive from IDependency, so the scan registers their
 * implementations.
 */
using Microsoft.EntityFrameworkCore;
using PrileVan.Core.Dependency;

namespace PrileVan.EntityFrameworkCore.Repositories
{
    public interface IRepository : IDependency
    {
        DbContext DbContext { get; }
    }

    public interface IOtherRepository<TEntity, TKey> : IDependency where TEntity : class
    {
        /// <summary>
        /// With autoSave false, the change waits in the context until a later SaveChanges.
        /// </summary>
        TEntity Insert(TEntity entity, bool autoSave = false);

        TEntity Get(TKey id);

        TEntity Update(TEntity entity, bool autoSave = false);
    }
}

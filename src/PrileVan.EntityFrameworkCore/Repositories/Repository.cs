/*
 * EF Core implementations of the repository contracts, both working on the injected
 * PrileVanDbContext. Writes are tracked in that context and reach the database only when autoSave
 * is true or another caller saves the same context.
 */
using Microsoft.EntityFrameworkCore;

namespace PrileVan.EntityFrameworkCore.Repositories
{
    public class Repository : IRepository
    {
        public Repository(PrileVanDbContext dbContext)
        {
            DbContext = dbContext;
        }

        public DbContext DbContext { get; }
    }

    public class OtherRepository<TEntity, TKey> : IOtherRepository<TEntity, TKey> where TEntity : class
    {
        private readonly PrileVanDbContext _dbContext;

        public OtherRepository(PrileVanDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        public TEntity Insert(TEntity entity, bool autoSave = false)
        {
            // With autoSave false nothing reaches the database, and a store-generated id stays
            // unset until a later SaveChanges.
            _dbContext.Add(entity);
            if (autoSave)
            {
                _dbContext.SaveChanges();
            }
            return entity;
        }

        public TEntity Get(TKey id)
        {
            // Find checks tracked entities before querying and returns null for an unknown key;
            // TKey must match the entity's key type, which is long for EntityBase.
            return _dbContext.Find<TEntity>(id);
        }

        public TEntity Update(TEntity entity, bool autoSave = false)
        {
            // Update marks every property as modified, so the whole row is written, not just the
            // changed columns.
            _dbContext.Update(entity);
            if (autoSave)
            {
                _dbContext.SaveChanges();
            }
            return entity;
        }
    }
}

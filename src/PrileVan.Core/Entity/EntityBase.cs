/*
 * Base of every mapped entity: its id is the key, and deriving from it is what makes
 * PrileVanDbContext map a class.
 */
namespace PrileVan.Core.Entity
{
    public abstract class EntityBase
    {
        public long id { get; set; }
    }
}

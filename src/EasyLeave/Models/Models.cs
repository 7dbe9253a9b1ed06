/*
 * Entity Framework context that gives the controllers one DbSet per mapped table.
 */
namespace EasyLeave.Models
{
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;

    public partial class Database1Entities2 : DbContext
    {
        /// <summary>
        /// The name= form makes EF read the connection string with that name from configuration.
        /// </summary>
        public Database1Entities2()
            : base("name=Database1Entities2")
        {
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Blocks code-first model building, so the model must come from the mapping metadata
            // in the connection string.
            throw new UnintentionalCodeFirstException();
        }

        public virtual DbSet<leaf> leaves { get; set; }
        public virtual DbSet<request> requests { get; set; }
        public virtual DbSet<Table> Tables { get; set; }
        public virtual DbSet<user> users { get; set; }
    }
}

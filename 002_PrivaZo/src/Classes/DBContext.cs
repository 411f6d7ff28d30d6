/*
 * Entity Framework context over the app's tables, with one DbSet per entity class. The context
 * takes ownership of the passed connection and disposes it along with itself. modules, chapters
 * and media_types have getters only, so the constructor fills them through Set<T>(). The others
 * have public setters, which DbContext fills itself on creation.
 */
using System.Security.Cryptography;
using System.Data.Entity;
using System.Data.Common;
using PrivaZo.UserControls;

namespace PrivaZo.Classes
{
    public class DBContext : DbContext
    {
        /* MEDIA */
        public DbSet<module> modules { get; }
        public DbSet<media_elements> media_elements { get; set; }
        public DbSet<media_element_versions> media_element_versions { get; set; }
        public DbSet<media_types> media_types { get; }
        public DbSet<teacher_settings> teacher_settings { get; set; }
        public DbSet<presentations> presentations { get; set; }
        public DbSet<presentation_media> presentation_media { get; set; }
        public DbSet<teacher_favorites> teacher_favorites { get; set; }
        public DbSet<teacher_checked> teacher_checked { get; set; }
        public DbSet<teacher_folders> teacher_folders { get; set; }

        public DbSet<chapter> chapters { get; }

        public DBContext(DbConnection connection)
            : base(connection, contextOwnsConnection: true)
        {
            chapters = this.Set<chapter>();
            modules = this.Set<module>();
            media_types = this.Set<media_types>();
        }
    }
}

/*
 * Tests that run PrivaZo's static Globals against a new SQLite cache folder per test. They cover
 * raw SQL through MyDatabase, the entity context, the XML chapter cache written by DBCache, the
 * zipped users file, the queue of files to delete, and the repair of PHP-serialized strings. The
 * base class constructor points Globals at the folder and opens the database; Dispose releases the
 * context and connection before deleting the folder. Every test shares the one static state, so
 * all of them sit in a collection that runs alone. Tests that write files by relative path switch
 * the process's current directory and restore it in a finally.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Xml;
using Conversive.PHPSerializationLibrary;
using PrivaZo.Classes;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Globals and Environment.CurrentDirectory are process-wide, so tests of this collection must
    /// not run beside any others; a parallel test could change cachePath, langID or the working
    /// directory in the middle of a run.
    /// </summary>
    [CollectionDefinition("Globals", DisableParallelization = true)]
    public class GlobalsCollection { }

    /// <summary>
    /// A fresh cache folder whose database is made by the program's own start code from the
    /// shipped schema; Globals point at it.
    /// </summary>
    public abstract class PrivaZoDbTest : IDisposable
    {
        /// <summary>
        /// Guid format "N" gives 32 hex digits without hyphens, so each test gets its own folder.
        /// The path ends in a separator, the form it is handed to Globals.cachePath and, in the
        /// MyDatabase call below, to MyDatabase.
        /// </summary>
        protected readonly string dir = Path.Combine(Path.GetTempPath(), "privazo_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;

        protected PrivaZoDbTest()
        {
            Directory.CreateDirectory(dir);
            // cachePath and langID are set before openDatabase, so the database is opened in this
            // test's folder rather than in one left from an earlier test.
            Globals.cachePath = dir;
            Globals.langID = "de";
            Globals.openDatabase();
        }

        public virtual void Dispose()
        {
            // The context and the connection are released first, and ClearAllPools closes pooled
            // SQLite connections that would still hold the database file. Without this,
            // Directory.Delete would fail on the locked file; an IOException is swallowed, so a
            // leftover folder never fails a test.
            Globals.dbcontext.Dispose();
            Globals.db.conn.Close();
            SQLiteConnection.ClearAllPools();
            try { Directory.Delete(dir, true); } catch (IOException) { }
        }
    }

    [Collection("Globals")]
    public class PrivaZoDataTests : PrivaZoDbTest
    {
        [Fact]
        public void MyDatabase_OnTheShippedSchema_ReadsAndWritesRows()
        {
            MyDatabase db = Globals.db;
            // For statements that return no rows, Execute gives null rather than an empty list.
            Assert.Null(db.Execute("INSERT INTO presentations (id, teacher_id, name, module_id, is_temporary, created_at, updated_at) VALUES (1, 7, 'Vorfahrt', 'MainMedia', 0, datetime('now'), datetime('now'))"));
            Assert.Null(db.Execute("UPDATE presentations SET name='Abbiegen' WHERE id=1"));
            // The select spells ID and Name, yet the rows are read with the keys "id" and "name",
            // and every value comes back as a string ("1", not 1).
            List<Dictionary<string, string>> rows = db.Execute("SELECT ID, Name FROM presentations WHERE teacher_id=7");
            Assert.Equal("Abbiegen", Assert.Single(rows)["name"]);
            Assert.Equal("1", rows[0]["id"]);
            Assert.Null(db.Execute("DELETE FROM presentations WHERE id=1"));
            Assert.Empty(db.Execute("SELECT * FROM presentations"));
            // a select that fails, or a database that can't be opened, is reported to the caller
            Assert.Throws<SQLiteException>(() => db.Execute("SELECT * FROM no_such_table"));
            Assert.Throws<SQLiteException>(() => new MyDatabase(Path.Combine(dir, "missing") + Path.DirectorySeparatorChar));
            // the media types that upload, cards and slide show look up by name
            Assert.Equal(new[] { "file", "html", "image", "pdf", "video" }, db.Execute("SELECT type FROM media_types ORDER BY type").Select(r => r["type"]));
        }

        [Fact]
        public void DBContext_SavesAndQueriesTeacherFolders()
        {
            teacher_folders folder = new teacher_folders { teacher_id = 7, parent_id = 1, folder_name = "Vorfahrt" };
            Globals.dbcontext.teacher_folders.Add(folder);
            Globals.dbcontext.SaveChanges();
            // SaveChanges fills the new id back into the entity; the schema's three seeded root
            // folders take ids 1 to 3.
            Assert.True(folder.id > 3); // 1 to 3 are the root folders folder1 to folder3

            Assert.Equal("Vorfahrt", Globals.db.Execute("SELECT folder_name FROM teacher_folders WHERE id=" + folder.id)[0]["folder_name"]);
            // teacher_id is given as the text '7', yet the LINQ filter on 7 must find this row.
            // SQLite's type affinity stores it as the number 7, so both folders are returned in id
            // order.
            Globals.db.Execute("INSERT INTO teacher_folders (teacher_id, parent_id, folder_name) VALUES ('7', 2, 'Tafel')");
            List<string> names = Globals.dbcontext.teacher_folders.Where(f => f.teacher_id == 7).OrderBy(f => f.id).Select(f => f.folder_name).ToList();
            Assert.Equal(new[] { "Vorfahrt", "Tafel" }, names);
        }

        [Fact]
        public void SaveGlobalChache_WritesTheChapterTreeAndAFilePerSubchapter()
        {
            const string module = "e8078e21-f0a1-4f8c-812e-64af8f5a79c8";
            MyDatabase db = Globals.db;
            db.Execute("INSERT INTO media_types (id, type, caption) VALUES ('t-img', 'image', 'Bild')");
            db.Execute("INSERT INTO modules (id, image, caption) VALUES ('" + module + "', 'auto', 'Auto')");
            // A three-level tree: c1 on top, c2 under c1, c3 under c2. The caption of c2 joins its
            // sort_long to its German title, so '1.1' and 'Vorfahrt' give "1.1. Vorfahrt".
            db.Execute("INSERT INTO chapters (id, module_id, parent_id, title_de, color, sort, sort_long) VALUES " +
                       "('c1', '" + module + "', NULL, 'Grundstoff', '#f00', 1, '1'), " +
                       "('c2', '" + module + "', 'c1', 'Vorfahrt', '#0f0', 1, '1.1'), " +
                       "('c3', '" + module + "', 'c2', 'Kreuzung', '#00f', 1, '1.1.1')");
            // A PHP-serialized array of two items, each holding a file_path; s:14 is the length of
            // "modules/a1.jpg" (7 + 1 + 6 characters).
            string collection = "a:2:{i:0;a:1:{s:9:\"file_path\";s:14:\"modules/a1.jpg\";}i:1;a:1:{s:9:\"file_path\";s:14:\"modules/a2.jpg\";}}";
            // m1 sits in the subchapter c2; m2 sits one level deeper, in c3. m2 has an empty file
            // path but a collection, so its full image has to come from the first collection item.
            db.Execute("INSERT INTO media_elements (id, media_type_id, chapter_id, sort, is_deactivated) VALUES ('m1', 't-img', 'c2', 1, 0), ('m2', 't-img', 'c3', 2, 0)");
            db.Execute("INSERT INTO media_element_versions (media_element_id, major, minor, title_de, preview_image_de, file_path_de, collection_items_de, is_published) VALUES " +
                       "('m1', 1, 0, 'Schild', 'modules/p1.png', 'modules/f1.jpg', '', 1), " +
                       "('m2', 1, 0, 'Serie', 'modules/p2.png', '', '" + collection + "', 1)");

            string cwd = Environment.CurrentDirectory;
            // SaveGlobalChache writes its dbcache folder relative to the current directory. The
            // finally restores the directory even when the call throws, so later tests don't run
            // in a deleted folder.
            Environment.CurrentDirectory = dir;
            try { new DBCache().SaveGlobalChache(); }
            finally { Environment.CurrentDirectory = cwd; }

            XmlDocument global = new XmlDocument();
            global.Load(Path.Combine(dir, "dbcache", "globalcache.xml"));
            XmlElement top = (XmlElement)global.SelectSingleNode("/root/chapter");
            Assert.Equal("c1", top.GetAttribute("chapter_id"));
            // The module's image column 'auto' becomes the top chapter's icon path,
            // /images/licensed/auto.png.
            Assert.Equal("/images/licensed/auto.png", top.GetAttribute("icon"));
            XmlElement sub = (XmlElement)Assert.Single(top.SelectNodes("chapter").Cast<XmlNode>());
            Assert.Equal("1.1. Vorfahrt", sub.GetAttribute("caption"));

            XmlDocument subDoc = new XmlDocument();
            subDoc.Load(Path.Combine(dir, "dbcache", "c2.xml"));
            XmlElement m1 = (XmlElement)subDoc.SelectSingleNode("/root/chapter[@chapter_id='c2']/media_element");
            Assert.Equal("m1", m1.GetAttribute("id"));
            Assert.Equal("modules/f1.jpg", m1.GetAttribute("fullimage"));
            Assert.Equal("0", m1.GetAttribute("isserialized"));
            XmlElement m2 = (XmlElement)subDoc.SelectSingleNode("/root/chapter[@chapter_id='c3']/media_element");
            Assert.Equal("modules/a1.jpg", m2.GetAttribute("fullimage"));
            // isserialized is "1" for m2 because its full image was taken from the collection; m1,
            // which has a plain file path, gets "0".
            Assert.Equal("1", m2.GetAttribute("isserialized"));
            // A third-level chapter gets no file of its own: c3 and its media element are written
            // into c2.xml, the file of the subchapter above it.
            Assert.False(File.Exists(Path.Combine(dir, "dbcache", "c3.xml")));
        }

        [Fact]
        public void SaveGlobalChache_TakesTheNewestVersionInTheCurrentLanguage()
        {
            MyDatabase db = Globals.db;
            db.Execute("INSERT INTO media_types (id, type, caption) VALUES ('t-img', 'image', 'Bild')");
            db.Execute("INSERT INTO modules (id, image, caption) VALUES ('e8078e21-f0a1-4f8c-812e-64af8f5a79c8', 'auto', 'Auto')");
            // Only English titles are set, and the language is switched to English for the run
            // below.
            db.Execute("INSERT INTO chapters (id, module_id, parent_id, title_en, sort, sort_long) VALUES " +
                       "('c1', 'e8078e21-f0a1-4f8c-812e-64af8f5a79c8', NULL, 'Basics', 1, '1'), ('c2', 'e8078e21-f0a1-4f8c-812e-64af8f5a79c8', 'c1', 'Right of way', 1, '1.1')");
            db.Execute("INSERT INTO media_elements (id, media_type_id, chapter_id, sort, is_deactivated) VALUES ('m1', 't-img', 'c2', 1, 0), ('r1', 't-img', 'c2', 2, 0)");
            // versions 1.5 and 2.0 of m1 and of r1, which is related to m1
            db.Execute("INSERT INTO media_element_versions (media_element_id, major, minor, related_primary_id, file_path_de, file_path_en, is_published) VALUES " +
                       "('m1', 1, 5, '', 'old_de.jpg', 'old_en.jpg', 1), ('m1', 2, 0, '', 'm1_de.jpg', 'm1_en.jpg', 1), " +
                       "('r1', 1, 5, 'm1', 'old_de.jpg', 'old_en.jpg', 1), ('r1', 2, 0, 'm1', 'r1_de.jpg', 'r1_en.jpg', 1)");

            string cwd = Environment.CurrentDirectory;
            Environment.CurrentDirectory = dir;
            // langID is restored in the finally to "de", the value the base constructor sets, so a
            // failure here can't leave English behind for the next test.
            Globals.langID = "en";
            try { new DBCache().SaveGlobalChache(); }
            finally { Environment.CurrentDirectory = cwd; Globals.langID = "de"; }

            XmlDocument subDoc = new XmlDocument();
            subDoc.Load(Path.Combine(dir, "dbcache", "c2.xml"));
            XmlElement m1 = (XmlElement)subDoc.SelectSingleNode("/root/chapter/media_element[@id='m1']");
            Assert.Equal("m1_en.jpg", m1.GetAttribute("fullimage"));
            Assert.Equal("1", m1.GetAttribute("isprimary"));
            // The related element r1 is written nested inside its primary m1 rather than as a
            // sibling, and m1 is marked isprimary="1".
            Assert.Equal("r1_en.jpg", ((XmlElement)m1.SelectSingleNode("media_element[@id='r1']")).GetAttribute("fullimage"));
        }

        [Fact]
        public void Zip_WritesTheUsersFileThatUnZipReadsBack()
        {
            string pwn = Path.Combine(dir, "pwn.dat");
            string xml = "<users><user login=\"müller\" pass=\"" + Globals.CreateMD5(Globals.MainPass + "-geheim") + "\"/></users>";
            Globals.Zip(xml, pwn, "pwn.xml");
            // Zipping into a pwn.dat that already exists must still leave exactly one readable
            // pwn.xml entry, equal to the second write.
            Globals.Zip(xml, pwn, "pwn.xml");
            Assert.Equal(xml, Globals.UnZip(pwn, "pwn.xml"));
        }

        [Fact]
        public void DeleteListedFiles_AtTheEnd_DeletesTheQueuedPathsAndFileUris()
        {
            string preview = Path.Combine(dir, "preview.png"), temp = Path.Combine(dir, "temp.jpg");
            File.WriteAllText(preview, "");
            File.WriteAllText(temp, "");
            // own media pass the card image as a file URI, uploads their temp files as paths
            Globals.addFileToDeleteList(new Uri(preview).ToString());
            Globals.addFileToDeleteList(Path.Combine(dir, "gone.png"));
            Globals.addFileToDeleteList(temp);

            Globals.deleteListedFiles();

            Assert.False(File.Exists(preview));
            Assert.False(File.Exists(temp));
        }

        [Fact]
        public void RepairSerializedString_FixesEditedLengthsSoDeserializeSucceeds()
        {
            // Two lengths are wrong. "modules/Straße.jpg" is 18 characters but 19 UTF-8 bytes,
            // since ß takes two, and the repair must write 19. The value a";b is 4 characters long
            // and holds the quote-semicolon pair that normally ends a string, yet it is marked 99.
            string broken = "a:2:{i:0;a:1:{s:9:\"file_path\";s:3:\"modules/Straße.jpg\";}i:1;a:1:{s:9:\"file_path\";s:99:\"a\";b\";}}";
            Serializer serializer = new Serializer();
            // ThrowsAny is used because the exception type the serializer throws on a bad length
            // is not pinned down here.
            Assert.ThrowsAny<Exception>(() => (System.Collections.ArrayList)serializer.Deserialize(broken));

            string repaired = Globals.repairSerializedString(broken);
            Assert.Contains("s:19:\"modules/Straße.jpg\";", repaired);
            System.Collections.ArrayList items = (System.Collections.ArrayList)serializer.Deserialize(repaired);
            // After the repair, the second item's value survives whole, including its embedded
            // quote and semicolon.
            Assert.Equal("a\";b", ((System.Collections.Hashtable)items[1])["file_path"]);
        }
    }
}

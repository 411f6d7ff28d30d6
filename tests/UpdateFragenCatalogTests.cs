/*
 * Tests for the Database wrapper, run against SQLite files in a temporary directory. Each test
 * class instance gets its own directory: the constructor creates it and Dispose deletes it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UpdateFragenCatalog;
using Xunit;

namespace Tests
{
    public class UpdateFragenCatalogTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets a fresh, unique directory.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "ufc_" + Guid.NewGuid().ToString("N"));

        public UpdateFragenCatalogTests() { Directory.CreateDirectory(dir); }

        public void Dispose()
        {
            // Pooled connections can keep the database files open, so the pools are cleared before
            // the directory is removed. A delete that still fails is ignored so it doesn't fail
            // the test.
            System.Data.SQLite.SQLiteConnection.ClearAllPools();
            try { Directory.Delete(dir, true); } catch (IOException) { }
        }

        [Fact]
        public void Select_ReturnsRowsKeyedCaseInsensitively_AndWritesReturnNull()
        {
            Database db = new Database(Path.Combine(dir, "a.db"));
            db.Execute("CREATE TABLE questions (id INTEGER, Text TEXT)");
            Assert.Null(db.Execute("INSERT INTO questions VALUES (1, 'eins')"));
            Assert.Null(db.Execute("UPDATE questions SET Text='one' WHERE id=1"));
            List<Dictionary<string, string>> rows = db.Execute("SELECT * FROM questions");
            Assert.Single(rows);
            // The keys "ID" and "text" differ in case from the columns id and Text, so these
            // lookups only pass if the dictionary ignores case. The integer 1 comes back as the
            // string "1".
            Assert.Equal("1", rows[0]["ID"]);
            Assert.Equal("one", rows[0]["text"]);
            Assert.Null(db.Execute("DELETE FROM questions"));
            Assert.Empty(db.Execute("SELECT * FROM questions"));
            db.CloseConnection();
            // a database that can't be opened is reported to the caller
            Assert.Throws<System.Data.SQLite.SQLiteException>(() => new Database(Path.Combine(dir, "missing", "a.db")));
        }

        [Fact]
        public void AttachedUpdateDatabase_ReplacesTheCatalogueRows()
        {
            string privazo = Path.Combine(dir, "privazo.db"), update = Path.Combine(dir, "update.db");
            Database up = new Database(update);
            up.Execute("CREATE TABLE questions (id INTEGER, modules TEXT)");
            up.Execute("INSERT INTO questions VALUES (7, ';B;'), (8, ';A;')");
            // The update file is closed before the second connection attaches it.
            up.CloseConnection();

            Database db = new Database(privazo);
            db.Execute("CREATE TABLE questions (id INTEGER, modules TEXT)");
            db.Execute("INSERT INTO questions VALUES (1, ';old;')");
            // the statements MainWindow.Window_Loaded sends
            db.Execute(@"attach database '" + update + "' as newdb");
            db.Execute(@"DELETE FROM questions");
            // SELECT * copies by column position, so both tables must list id and modules in the
            // same order.
            db.Execute(@"INSERT INTO questions SELECT * FROM newdb.questions");

            List<Dictionary<string, string>> rows = db.Execute("SELECT id, modules FROM questions ORDER BY id");
            // The DELETE ran before the copy, so row 1 is gone and only 7 and 8 remain.
            Assert.Equal(new[] { "7", "8" }, rows.ConvertAll(r => r["id"]));
            Assert.Equal(";B;", rows[0]["modules"]);
            db.CloseConnection();
        }
    }
}

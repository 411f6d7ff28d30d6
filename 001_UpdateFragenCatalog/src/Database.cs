/*
 * Wraps one SQLite connection and one command object that every statement reuses. A constructor
 * opens the connection and creates the command. Execute runs a SQL string and returns rows as
 * string dictionaries, and CloseConnection disposes both, after which the instance can run nothing
 * more.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Data.SQLite;

namespace UpdateFragenCatalog
{
    public class Database
    {
        private SQLiteConnection _connection;
        private SQLiteCommand _command;
        private SQLiteDataReader _reader;
        public SQLiteConnection conn { get { return _connection; } }

        string ConnectionString = "";

        /// <summary>
        /// Opens with the ConnectionString field exactly as it stands; an Open failure is printed
        /// and rethrown, just as in the path constructor.
        /// </summary>
        public Database()
        {
            _connection = new SQLiteConnection(ConnectionString);
            try
            {
                _connection.Open();
                _command = new SQLiteCommand(_connection);
            }
            catch (SQLiteException e) { Console.WriteLine(e.Message); throw; }
        }

        public Database(string dbPath)
        {
            ConnectionString = "Data Source=" + dbPath + "; MultipleActiveResultSets=true;";

            _connection = new SQLiteConnection(ConnectionString);
            try
            {
                _connection.Open();
                // A SQLiteException of Open (missing folder, unreadable file) is printed and
                // passed on to the caller.
                _command = new SQLiteCommand(_connection);
            }
            catch (SQLiteException e) { Console.WriteLine(e.Message); throw; }
        }

        public List<Dictionary<string, string>> Execute(string QS)
        {
            // Statements are sorted by their first six characters, lowercased, so "Update
            // questions ..." runs as a non-query and returns null. QS must be at least six
            // characters long, or Substring throws ArgumentOutOfRangeException.
            if (QS.Substring(0, 6).ToLower() == "insert" || QS.Substring(0, 6).ToLower() == "update" || QS.Substring(0, 6).ToLower() == "delete")
            {
                _command.CommandText = QS;
                _command.ExecuteNonQuery();
                return null;
            }
            else
            {
                // Every other statement goes through a reader, not only SELECT but also ATTACH,
                // BEGIN TRANSACTION, COMMIT and ROLLBACK; a statement that yields no rows returns
                // an empty list, not null.
                _command.CommandText = QS;

                List<Dictionary<string, string>> rows = new List<Dictionary<string, string>>();
                _reader = _command.ExecuteReader();
                while (_reader.Read())
                {
                    // Keys ignore case, so recUP["KLASSE"] and recUP["klasse"] find the same
                    // column value.
                    Dictionary<string, string> res = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    NameValueCollection vals = _reader.GetValues();
                    for (int i = 0; i < vals.Count; i++)
                    {
                        res.Add(vals.AllKeys[i], vals[i]);
                    }
                    rows.Add(res);
                }
                _reader.Close();
                return rows;
            }
        }

        public void CloseConnection()
        {
            _command.Dispose();
            _connection.Close();
            _connection.Dispose();
        }
    }
}

/*
 * Wraps one SQLite connection to the privazo.db file under a cache directory and runs SQL text
 * through Execute. Each constructor opens the connection at once, logs any open failure to the
 * console and rethrows it. Execute sends INSERT, UPDATE and DELETE statements as non-queries and
 * returns null for them. It reads any other text row by row into a list of dictionaries that map
 * column names to string values, which callers such as the import dialog index by column name.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using PrivaZo.Classes;
using System.Windows;
using System.Collections.Specialized;

namespace PrivaZo.Classes
{
    public class MyDatabase
    {
        //Строка подключения к БД:
        private string ConnectionString = @"Data Source=" + Globals.cachePath + @"db\privazo.db; MultipleActiveResultSets=true;";

        private SQLiteConnection _connection;
        private SQLiteCommand _command;
        private SQLiteDataReader _reader;

        public SQLiteConnection conn
        {
            get { return _connection; }
        }

        public SQLiteDataReader reader
        {
            get { return _reader; }
        }
        //Конструктор
        public MyDatabase()
        {
            // Globals.cachePath is joined directly with db\privazo.db, so it has to end with a
            // path separator. If Open fails, the exception is rethrown and the constructor leaves
            // no usable instance.
            _connection = new SQLiteConnection(ConnectionString);
            //Открываем подключение с помощью метода open и обрабатываем исключения
            try
            {
                _connection.Open();
                _command = new SQLiteCommand(_connection);
            
            }
            catch (SQLiteException ex)
            {
                Console.WriteLine(ex.Message);
                throw;
            }
        }
        //Конструктор
        public MyDatabase(string dbPath)
        {
            // dbPath takes the place of Globals.cachePath and also needs a trailing separator:
            // C:\data\ gives C:\data\db\privazo.db.
            ConnectionString = @"Data Source=" + dbPath + @"db\privazo.db; MultipleActiveResultSets=true;";
            _connection = new SQLiteConnection(ConnectionString);
            //Открываем подключение с помощью метода open и обрабатываем исключения
            try
            {
                _connection.Open();
                _command = new SQLiteCommand(_connection);

            }
            catch (SQLiteException ex)
            {
                Console.WriteLine(ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Empty text returns null, and null text throws at the Length check. The branch is chosen
        /// from the first six characters, ignoring case, so text with leading spaces or any other
        /// statement goes through the reader branch. That branch returns a list, which is empty
        /// when no rows come back.
        /// </summary>
        public List<Dictionary<string, string>> Execute(string QS)
        {
            try
            {
                if (_reader != null) _reader.Close();
            }
            catch
            {
            }
            _command.CommandText = null;
            List<Dictionary<string, string>> dbRows;
            if (QS == "")
                dbRows = null;
            else if ((QS.Length >=6) && (((QS.Substring(0, 6).ToLower() == "insert") || (QS.Substring(0, 6).ToLower() == "update")) || (QS.Substring(0, 6).ToLower() == "delete")))
            {
                // Each call builds a new command on the shared connection, so its statement runs
                // inside whatever transaction is open on that connection.
                using (var command = new SQLiteCommand(QS, _connection))
                {
                    command.CommandText = QS;
                    command.ExecuteNonQuery();
                    dbRows = null;
                }
            }
            else
            {
                try
                {
                    List<Dictionary<string, string>> qr = new List<Dictionary<string, string>>();
                    using (var command = new SQLiteCommand(QS, _connection))
                    {
                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // Keys compare ignoring case, so a column aliased lird can be read
                                // back as row["LIRD"].
                                Dictionary<string, string> dbRow = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                                NameValueCollection rowValues = reader.GetValues();

                                for (int i = 0; i < rowValues.Count; i++)
                                {
                                    // Values are stored as the strings GetValues yields, and
                                    // callers convert them as needed.
                                    dbRow.Add(rowValues.AllKeys[i], rowValues[i]);
                                }
                                qr.Add(dbRow);
                            }
                        }
                    }
                    dbRows = qr;

                }
                catch (Exception ex)
                {
                    // Read errors are logged and rethrown unchanged, so callers see the original
                    // exception.
                    Console.WriteLine(ex.Message);
                    if (_reader != null) _reader.Close();
                    throw;
                }

            }
            return dbRows;

        }
        



    }
}

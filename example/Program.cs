/*
 * Takes server, database, key and value from the command line. It creates the database from
 * config.sql when master does not list it, then opens it through SqlConn and hands that connection
 * to Ini. It writes the key and prints it read back as a string and as an int. Exit code 2 means a
 * wrong argument count and 1 a failed InitDb.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using ZalneNex.Db;

namespace Example
{
    /// <summary>
    /// Keeps one setting in a SQL Server database: Example.exe server database key value.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.WriteLine("usage: Example.exe <server> <database> <key> <value>");
                return 2;
            }
            string server = args[0], db = args[1], key = args[2], value = args[3];
            CreateDatabase(server, db);

            SqlConn sql = new SqlConn();
            if (!sql.InitDb(server, db, "sa", ""))
                return 1;
            Ini.Conn = SqlConn.ThisConnect.Conn;
            Ini.IniDbWriteString(key, value);
            Console.WriteLine("IniDbReadString: {0}", Ini.IniDbReadString(key, ""));
            Console.WriteLine("IniDbReadInt: {0}", Ini.IniDbReadInt(key, -1));
            sql.CloseDb();
            return 0;
        }

        /// <summary>
        /// Creates the database with the settings tables of config.sql where it is missing.
        /// </summary>
        static void CreateDatabase(string server, string db)
        {
            using (SqlConnection conn = new SqlConnection("server=" + server + ";Initial catalog=master;user ID=sa;password=;"))
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = "select count(*) from sysdatabases where name=@name";
                cmd.Parameters.AddWithValue("@name", db);
                if ((int)cmd.ExecuteScalar() > 0)
                    return;
                // Brackets the name and doubles each ], so a]b becomes [a]b]], since create
                // database takes no parameter for the name.
                string name = "[" + db.Replace("]", "]]") + "]";
                cmd.Parameters.Clear();
                cmd.CommandText = "create database " + name;
                cmd.ExecuteNonQuery();
                // The use makes the config.sql script run in the new database rather than in
                // master.
                cmd.CommandText = "use " + name + " " + File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config.sql"));
                cmd.ExecuteNonQuery();
            }
        }
    }
}

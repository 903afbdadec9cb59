/*
 * Each public method opens its own SQLite connection through Open, runs one command built by
 * Command and disposes both, so no connection outlives a call. Open alone decides from the file's
 * existence whether the embedded script runs. Values are always bound as numbered parameters and
 * never pasted into the SQL text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Mono.Data.Sqlite;

namespace CoreLibrary
{
    /// <summary>
    /// Reads and writes the notes and settings in the SQLite database file. A new file gets the
    /// schema and default rows of PostIt.sql.
    /// </summary>
    public class Post_IT_Access
    {
        /// <summary>
        /// Created on the first read of Instance and reused afterwards; the constructor is private,
        /// so Instance is the only way to get one.
        /// </summary>
        private static Post_IT_Access _instance;

        public static Post_IT_Access Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new Post_IT_Access();
                }
                return _instance;
            }
        }

        /// <summary>
        /// The database file: beside the program, or under the user's application data where
        /// CheckOSBit says it is not kept in the startup path.
        /// </summary>
        internal string DatabasePath { get; set; }

        private Post_IT_Access()
        {
            // The folder is fixed once here; later calls never consult CheckOSBit again.
            string folder = CheckOSBit.IsDBNotInStartupPath()
                ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "NoteScraper")
                : Application.StartupPath;
            DatabasePath = Path.Combine(folder, "PostIt.db");
        }

        private SqliteConnection Open()
        {
            // Existence is tested before the connection opens, because opening a SQLite connection
            // to a missing file creates an empty one, after which the script would never run.
            bool isNew = !File.Exists(DatabasePath);
            if (isNew)
                Directory.CreateDirectory(Path.GetDirectoryName(DatabasePath));
            SqliteConnection connection = new SqliteConnection("Data Source=" + DatabasePath);
            connection.Open();
            if (isNew)
            {
                // The whole script runs as a single command, so it may hold several statements,
                // and it runs only for a file that was just created.
                using (Stream stream = typeof(Post_IT_Access).Assembly.GetManifestResourceStream("CoreLibrary.PostIt.sql"))
                using (StreamReader reader = new StreamReader(stream))
                using (SqliteCommand command = new SqliteCommand(reader.ReadToEnd(), connection))
                {
                    command.ExecuteNonQuery();
                }
            }
            return connection;
        }

        private int Execute(string sql, params object[] values)
        {
            using (SqliteConnection connection = Open())
            using (SqliteCommand command = Command(connection, sql, values))
            {
                return command.ExecuteNonQuery();
            }
        }

        private static SqliteCommand Command(SqliteConnection connection, string sql, object[] values)
        {
            SqliteCommand command = new SqliteCommand(sql, connection);
            // Parameters are named by position: values[0] binds @p0 and values[1] binds @p1, so
            // the SQL text must use these names in the order the values are passed.
            for (int i = 0; i < values.Length; i++)
                command.Parameters.AddWithValue("@p" + i, values[i]);
            return command;
        }

        /// <summary>
        /// The setting of that name, or null where there is none.
        /// </summary>
        public BESettings GetSettingsByName(string settingName)
        {
            using (SqliteConnection connection = Open())
            using (SqliteCommand command = Command(connection, "SELECT SettingName, SettingValue FROM Settings WHERE SettingName = @p0", new object[] { settingName }))
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                // Only the first matching row is read, and GetString throws if either column holds
                // NULL.
                if (!reader.Read())
                    return null;
                return new BESettings { SettingName = reader.GetString(0), SettingValue = reader.GetString(1) };
            }
        }

        /// <summary>
        /// Sets the value of an existing setting; false where no setting has that name.
        /// </summary>
        public bool UpdateSettingsValueByName(string settingName, string settingValue)
        {
            // Here settingName binds @p0 and settingValue binds @p1, which is why SET uses @p1;
            // when no row has that name, the affected count is 0 and the result is false.
            return Execute("UPDATE Settings SET SettingValue = @p1 WHERE SettingName = @p0", settingName, settingValue) > 0;
        }

        public List<BEPost> GetAllPosts()
        {
            List<BEPost> posts = new List<BEPost>();
            using (SqliteConnection connection = Open())
            using (SqliteCommand command = Command(connection, "SELECT Post_Id, Post_Text, Post_Group FROM Posts ORDER BY Post_Id", new object[0]))
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                // Rows arrive in Post_Id order; NULL text or group would make GetString throw, and
                // AddPost and the update methods avoid that by storing empty strings instead.
                while (reader.Read())
                    posts.Add(new BEPost(reader.GetInt32(0), reader.GetString(1), reader.GetString(2)));
            }
            return posts;
        }

        /// <summary>
        /// Stores the note and gives it its new Post_Id, by which it is saved afterwards.
        /// </summary>
        public void AddPost(BEPost post)
        {
            using (SqliteConnection connection = Open())
            using (SqliteCommand command = Command(connection, "INSERT INTO Posts (Post_Text, Post_Group) VALUES (@p0, @p1); SELECT last_insert_rowid();",
                new object[] { post.Post_Text ?? "", post.Post_Group ?? "" }))
            {
                // last_insert_rowid is tracked per connection, so it must run on the connection of
                // the INSERT; Convert.ToInt32 narrows its 64-bit value and throws
                // OverflowException past Int32.MaxValue.
                post.Post_Id = Convert.ToInt32(command.ExecuteScalar());
            }
        }

        public void UpdatePostTextById(int postId, string postText)
        {
            // An id with no row changes nothing and raises no error, because the affected count is
            // discarded; the group update and the delete behave the same way.
            Execute("UPDATE Posts SET Post_Text = @p1 WHERE Post_Id = @p0", postId, postText ?? "");
        }

        public void UpdatePostGroupById(int postId, string postGroup)
        {
            Execute("UPDATE Posts SET Post_Group = @p1 WHERE Post_Id = @p0", postId, postGroup ?? "");
        }

        public void DeletePostById(int postId)
        {
            Execute("DELETE FROM Posts WHERE Post_Id = @p0", postId);
        }

        public int GetNotesCount()
        {
            using (SqliteConnection connection = Open())
            using (SqliteCommand command = Command(connection, "SELECT COUNT(*) FROM Posts", new object[0]))
            {
                // COUNT(*) comes back as a 64-bit integer, hence Convert.ToInt32 rather than a
                // cast.
                return Convert.ToInt32(command.ExecuteScalar());
            }
        }
    }
}

using System;
using System.IO;
using CoreLibrary;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests.Settings
{
    /// <summary>
    /// Points the data layer at a new database file in a temporary folder for one test.
    /// </summary>
    public abstract class TestDatabase : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "notescraper-" + Guid.NewGuid().ToString("N"));

        protected TestDatabase()
        {
            Post_IT_Access.Instance.DatabasePath = Path.Combine(folder, "PostIt.db");
        }

        protected static Post_IT_Access Data => Post_IT_Access.Instance;

        public void Dispose()
        {
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }
    }
}

using System.IO;
using SQLite;
using Xamarin.Essentials;

namespace Meltezo.App.Services
{
    /// <summary>
    /// One SQLite database file in the app data folder, shared by the repositories built on it.
    /// </summary>
    public class SQLiteAsyncDatabase
    {
        public SQLiteAsyncConnection Connection { get; }

        public SQLiteAsyncDatabase(string fileName)
        {
            Connection = new SQLiteAsyncConnection(Path.Combine(FileSystem.AppDataDirectory, fileName));
        }
    }
}

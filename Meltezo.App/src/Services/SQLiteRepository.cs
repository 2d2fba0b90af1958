/*
 * Wraps one table on a SQLiteAsyncDatabase's shared connection: the constructor creates the table,
 * then the other members pass the connection's async tasks back to the caller to await.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Meltezo.Common.Extensions;
using SQLite;

namespace Meltezo.App.Services
{
    /// <summary>
    /// The rows of one type in a SQLiteAsyncDatabase; its table is created with the repository.
    /// </summary>
    public class SQLiteRepository<T> where T : new()
    {
        private readonly SQLiteAsyncConnection _connection;

        public SQLiteRepository(SQLiteAsyncDatabase database)
        {
            _connection = database.Connection;
            // Blocks until the table exists, so queries and writes never meet a missing table.
            _connection.CreateTableAsync<T>().RunAsSync();
        }

        /// <summary>
        /// Each read builds a new query over the table.
        /// </summary>
        public AsyncTableQuery<T> Query => _connection.Table<T>();

        public Task Add(T item) => _connection.InsertAsync(item);

        public Task AddRange(IEnumerable<T> items) => _connection.InsertAllAsync(items);

        public Task Delete(T item) => _connection.DeleteAsync(item);

        public Task DeleteAll() => _connection.DeleteAllAsync<T>();
    }
}

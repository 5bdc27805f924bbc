using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;

namespace track.infrastructure.data.Repositories
{
    /// <summary>
    /// Runs SQL through Dapper. Its creator chooses the server by the connection factory it hands
    /// in; each call opens and closes a connection of its own.
    /// </summary>
    public class GenericRepository
    {
        private readonly Func<IDbConnection> _connectionFactory;

        public GenericRepository(Func<IDbConnection> connectionFactory)
        {
            _connectionFactory = connectionFactory;
        }

        public IEnumerable<T> QueryCustom<T>(string sql, object param = null)
        {
            using (var connection = _connectionFactory())
            {
                return connection.Query<T>(sql, param).ToList();
            }
        }

        /// <summary>Returns the number of rows affected.</summary>
        public int ExecuteCustom(string sql, object param = null)
        {
            using (var connection = _connectionFactory())
            {
                return connection.Execute(sql, param);
            }
        }

        public T QueryScalar<T>(string sql)
        {
            using (var connection = _connectionFactory())
            {
                return connection.ExecuteScalar<T>(sql);
            }
        }

        /// <summary>Maps each row to several objects, split at the splitOn columns, and joins them with map.</summary>
        public IEnumerable<T> QueryMultipleObjects<T>(string sql, Type[] types, Func<object[], T> map, object param, string splitOn)
        {
            using (var connection = _connectionFactory())
            {
                return connection.Query(sql, types, map, param, splitOn: splitOn).ToList();
            }
        }
    }
}

/*
 * Gives each caller its own database in a new temp file named with a fresh Guid. The file is
 * opened through SqlServerConnection, and schema.sql, read from the current directory, is run
 * before the repository is returned.
 */
using System;
using System.IO;
using stubs.SqlServerStandIn;
using track.infrastructure.data.Repositories;

namespace track.Tests
{
    /// <summary>A new database on the SQL Server stand-in, with schema.sql loaded.</summary>
    internal static class StandInDatabase
    {
        public static GenericRepository Create()
        {
            var path = Path.Combine(Path.GetTempPath(), "track-test-" + Guid.NewGuid() + ".db");
            var repository = new GenericRepository(() => new SqlServerConnection("Data Source=" + path));
            repository.ExecuteCustom(File.ReadAllText("schema.sql"));
            return repository;
        }
    }
}

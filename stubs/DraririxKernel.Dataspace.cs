// Stand-in for the data space and repository parts of the DraririxKernel kernel library,
// which no package registry serves. CSV parsing is handed on to the runtime's TextFieldParser,
// database access to Dapper and Npgsql.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using Microsoft.VisualBasic.FileIO;
using Npgsql;

namespace DraririxKernel.Dataspace
{
    /// <summary>
    /// One CSV row: field values by name, matched case-insensitively; a missing field or an empty cell reads as null
    /// </summary>
    public class DataPoint
    {
        private readonly Dictionary<string, string> _fields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public object this[string fieldName]
        {
            get { return _fields.TryGetValue(fieldName, out var value) && value != string.Empty ? value : null; }
            internal set { _fields[fieldName] = Convert.ToString(value); }
        }
    }

    public static class DataHelper
    {
        /// <summary>
        /// Reads a CSV file whose header row gives the field names
        /// </summary>
        public static DataPoint[] ReadCsv(string fileName, string delimiter = null)
        {
            var result = new List<DataPoint>();
            using (var parser = new TextFieldParser(fileName))
            {
                parser.SetDelimiters(delimiter ?? ",");
                parser.HasFieldsEnclosedInQuotes = true;
                var names = parser.ReadFields() ?? new string[0];
                while (!parser.EndOfData)
                {
                    var values = parser.ReadFields();
                    var point = new DataPoint();
                    for (var i = 0; i < names.Length && i < values.Length; i++)
                        point[names[i].Trim()] = values[i];
                    result.Add(point);
                }
            }
            return result.ToArray();
        }
    }
}

namespace DraririxKernel.Repositories
{
    public interface IRepository
    {
    }
}

namespace DraririxKernel.Repositories.Dapper
{
    public abstract class DBRepositoryBase : IRepository
    {
        private readonly string _connectionString;

        static DBRepositoryBase()
        {
            // CommandType.StoredProcedure runs SELECT * FROM name(...), as PostgreSQL functions need
            AppContext.SetSwitch("Npgsql.EnableStoredProcedureCompatMode", true);
        }

        protected DBRepositoryBase(string connectionString)
        {
            _connectionString = connectionString;
        }

        protected IDbConnection MainConnection => new NpgsqlConnection(_connectionString);
    }

    public static class DapperHelper
    {
        public static IEnumerable<T> ExecuteQuery<T>(IDbConnection connection, string sql, object param, int? timeout = null)
        {
            return connection.Query<T>(sql, param, commandTimeout: timeout);
        }

        public static IEnumerable<T> ExecuteProcedure<T>(IDbConnection connection, string name, object param, int? timeout = null)
        {
            return connection.Query<T>(name, param, commandTimeout: timeout, commandType: CommandType.StoredProcedure);
        }
    }
}

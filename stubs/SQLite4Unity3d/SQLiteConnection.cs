// Replacement for SQLite4Unity3d handing on to sqlite-net-pcl: the connection, its open flags and table queries.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace SQLite4Unity3d
{
    /// <summary>
    /// Only ReadWrite and Create are declared here; the library's enum also has ReadOnly and the
    /// mutex and cache flags, with these same SQLite values.
    /// </summary>
    [Flags]
    public enum SQLiteOpenFlags
    {
        ReadWrite = 2,
        Create = 4
    }

    public class SQLiteConnection
    {
        private readonly SQLite.SQLiteConnection _connection;
        private readonly HashSet<Type> _mapped = new HashSet<Type>();

        public SQLiteConnection(string databasePath, SQLiteOpenFlags openFlags, bool storeDateTimeAsTicks)
        {
            _connection = new SQLite.SQLiteConnection(databasePath, (SQLite.SQLiteOpenFlags)openFlags, storeDateTimeAsTicks);
        }

        public void CreateTable<T>()
        {
            Map(typeof(T));
            _connection.CreateTable<T>();
        }

        public void DropTable<T>()
        {
            Map(typeof(T));
            _connection.DropTable<T>();
        }

        public TableQuery<T> Table<T>() where T : new()
        {
            Map(typeof(T));
            return new TableQuery<T>(_connection.Table<T>());
        }

        public int InsertOrReplace(object obj)
        {
            Map(obj.GetType());
            return _connection.InsertOrReplace(obj);
        }

        public int Delete<T>(object primaryKey)
        {
            Map(typeof(T));
            return _connection.Delete<T>(primaryKey);
        }

        // sqlite-net keeps one mapping per type name: the first one is made here from the attribute-translating
        // view, then pointed back at the real class, which sqlite-net instantiates and makes generic setters for.
        private void Map(Type type)
        {
            if (_mapped.Add(type))
            {
                var mapping = _connection.GetMapping(new MappedType(type));
                typeof(SQLite.TableMapping).GetProperty(nameof(SQLite.TableMapping.MappedType)).SetValue(mapping, type);
            }
        }
    }

    /// <summary>
    /// Offers only Where, FirstOrDefault and enumeration; the library's TableQuery can also order,
    /// count, skip and take.
    /// </summary>
    public class TableQuery<T> : IEnumerable<T>
    {
        private readonly SQLite.TableQuery<T> _query;

        internal TableQuery(SQLite.TableQuery<T> query)
        {
            _query = query;
        }

        public TableQuery<T> Where(Expression<Func<T, bool>> predExpr)
        {
            return new TableQuery<T>(_query.Where(predExpr));
        }

        public T FirstOrDefault()
        {
            return _query.FirstOrDefault();
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _query.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

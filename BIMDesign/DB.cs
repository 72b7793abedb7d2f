/*
 * Thin SQLite layer: each call opens its own connection to EBDSystem.DbPath, runs one statement
 * with positional parameters and closes it. Rows come back as DataSets that Fill and ToList map
 * onto objects by normalised column name. DBBase builds its SQL from the derived class's name as
 * the table and a key column given by its constructor, so route reads table route keyed by
 * route_code. The record classes are plain public fields that Fill sets from matching columns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Mono.Data.Sqlite;
using milavan.BIMDesign.Core;

namespace milavan.BIMDesign.DB
{
    /// <summary>
    /// SQLite 访问：库文件为 EBDSystem.DbPath，参数依次为 @p0、@p1……
    /// </summary>
    public static class DbHelperSQLite
    {
        private static SqliteCommand Command(SqliteConnection connection, string sql, object[] values)
        {
            var command = new SqliteCommand(sql, connection);
            // Values bind in order to @p0, @p1 and so on, so the SQL must use those names; a null
            // value is sent as SQL NULL.
            for (int i = 0; i < values.Length; i++) command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
            return command;
        }

        private static SqliteConnection Open()
        {
            // FailIfMissing=True makes Open throw when the database file does not exist instead of
            // creating an empty one.
            var connection = new SqliteConnection("Data Source=" + EBDSystem.Instance.DbPath + ";Version=3;FailIfMissing=True");
            connection.Open();
            return connection;
        }

        public static DataSet Query(string sql, params object[] values)
        {
            // The DataSet is filled before the connection is disposed and stays usable afterwards.
            using (var connection = Open())
            using (var adapter = new SqliteDataAdapter(Command(connection, sql, values)))
            {
                var ds = new DataSet();
                adapter.Fill(ds);
                return ds;
            }
        }

        public static int ExecuteSql(string sql, params object[] values)
        {
            using (var connection = Open())
            {
                // Returns the number of rows changed.
                return Command(connection, sql, values).ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 把一行的列值填到对象同名（不计大小写与下划线）的字段或属性上
        /// </summary>
        public static void Fill(object target, DataRow row)
        {
            // E.g. column 'milavan_name' and property 'milavanName' both become 'milavanname'.
            Func<string, string> key = n => n.Replace("_", "").ToLowerInvariant();
            // ToDictionary throws if two columns normalise to the same key, such as 'ab' and
            // 'a_b'.
            var columns = row.Table.Columns.Cast<DataColumn>().ToDictionary(c => key(c.ColumnName));
            // GetMembers with no flags returns public members only, so private fields are not set.
            foreach (var member in target.GetType().GetMembers().Where(m => m is System.Reflection.FieldInfo || m is System.Reflection.PropertyInfo))
            {
                DataColumn column;
                // Unmatched members and NULL cells are skipped, so such a member keeps its prior
                // value (null for a double?, 0 for a double).
                if (!columns.TryGetValue(key(member.Name), out column) || row.IsNull(column)) continue;
                var field = member as System.Reflection.FieldInfo;
                var property = member as System.Reflection.PropertyInfo;
                var type = field != null ? field.FieldType : property.PropertyType;
                // Conversion targets the type inside a Nullable, e.g. a SQLite integer 5 going
                // into a double? becomes 5.0; the invariant culture parses '1.5' the same under
                // any locale. A value that cannot convert throws.
                var value = Convert.ChangeType(row[column], Nullable.GetUnderlyingType(type) ?? type, CultureInfo.InvariantCulture);
                if (field != null) field.SetValue(target, value);
                else if (property.CanWrite) property.SetValue(target, value);
            }
        }

        public static List<T> ToList<T>(DataSet ds) where T : new()
        {
            // Only the first table is read; each row yields a new T.
            return ds.Tables[0].Rows.Cast<DataRow>().Select(r =>
            {
                var item = new T();
                Fill(item, r);
                return item;
            }).ToList();
        }
    }

    /// <summary>
    /// 以类名为表名的数据访问基类
    /// </summary>
    public abstract class DBBase<T> where T : DBBase<T>, new()
    {
        private readonly string keyColumn;

        protected DBBase(string keyColumn = null)
        {
            this.keyColumn = keyColumn;
        }

        public bool Exists(string code)
        {
            // count(*) comes back as a 64-bit integer, hence Convert.ToInt64; any count above zero
            // means present.
            return Convert.ToInt64(DbHelperSQLite.Query("select count(*) from " + typeof(T).Name + " where " + keyColumn + " = @p0", code).Tables[0].Rows[0][0]) > 0;
        }

        /// <summary>
        /// 以该编码的记录填充本对象
        /// </summary>
        public void GetModel(string code)
        {
            var rows = DbHelperSQLite.Query("select * from " + typeof(T).Name + " where " + keyColumn + " = @p0", code).Tables[0].Rows;
            // With no match the object is left as it was; with several, the first row wins.
            if (rows.Count > 0) DbHelperSQLite.Fill(this, rows[0]);
        }

        /// <summary>
        /// 满足条件的记录；条件为空时为全部记录
        /// </summary>
        public DataSet GetList(string strWhere)
        {
            // strWhere is appended as raw SQL text, not bound as a parameter.
            return DbHelperSQLite.Query("select * from " + typeof(T).Name + (string.IsNullOrWhiteSpace(strWhere) ? "" : " where " + strWhere));
        }

        public static List<T> GetList(DataSet ds)
        {
            return DbHelperSQLite.ToList<T>(ds);
        }
    }

    public class route : DBBase<route>
    {
        public string route_code;
        public string route_name;
        public string project_code;

        /// <summary>
        /// Exists and GetModel match on route_code.
        /// </summary>
        public route() : base("route_code")
        {
        }
    }

    public class rail_point : DBBase<rail_point>
    {
        public string project_code;
        public string main_route_codes;

        /// <summary>
        /// rail_point_code is the key column but not a field here, so Fill does not copy it, while
        /// Exists can still test it.
        /// </summary>
        public rail_point() : base("rail_point_code")
        {
        }
    }

    public class signal_cell_set : DBBase<signal_cell_set>
    {
        public string cell_code;
        public string set_no;
        public string set_base;
        public string set_model;
        /// <summary>
        /// Nullable, so a NULL column leaves these null rather than 0.
        /// </summary>
        public double? x;
        public double? y;
        public double? rotation;
    }

    public class signal_cable_section : DBBase<signal_cable_section>
    {
        public string cable_code;
        public string route_name;
        public string box_no_start;
        public string box_no_end;
        public int left_right;
    }

    public class section_eqiupment : DBBase<section_eqiupment>
    {
        public string box_no;
    }
}

/*
 * Runs SQL text on SQL Server through Microsoft.Data.SqlClient, either to read a query's column
 * schema or to return its rows as column-name-to-value dictionaries. Both paths rewrite the SQL
 * with ReplaceGroupMark and then ReplaceArrayMark before anything else reads the text; the schema
 * path passes true and the data path passes false. Each call opens its own connection with a
 * 120-second timeout. Row values pass through the injected IQueryDataConvert, so date columns come
 * back as formatted strings.
 */
using System.Data;
using System.Text.RegularExpressions;
using Microsoft.Data.SqlClient;
using LANDANIX.Module.Dashboard.Model.Enums;
using LANDANIX.Module.Dashboard.Model.Schemas;

namespace LANDANIX.Module.Dashboard.Provider.Sql;

public class SqlDataQuery : DataQueryBase
{
    /// <summary>
    /// Applied to every cell in QueryDataAsync, called with DBServerType.SqlServer and the cell's
    /// store type name.
    /// </summary>
    private readonly IQueryDataConvert _dataConvert;

    public SqlDataQuery(IQueryDataConvert dataConvert, string connectStr) : base(connectStr)
    {
        _dataConvert = dataConvert;
    }

    /// <summary>
    /// 获取sql的列名称
    /// </summary>
    public override async Task<List<ColumnsSchema>> GetSqlColumnSchemasAsync(string sqlCommand,
        Dictionary<string, object> parameters)
    {
        sqlCommand = ReplaceGroupMark(sqlCommand, parameters);
        sqlCommand = ReplaceArrayMark(sqlCommand, parameters, true);

        await using var connect = new SqlConnection(ConnectString);
        await connect.OpenAsync();

        //查找变量 使用正则表达式

        var regex = new Regex(@"@(\w+)");

        // Unlike the MySQL version, names are collected even when parameters is null, so every
        // @name in the text gets a DBNull binding.
        MatchCollection matches = regex.Matches(sqlCommand);

        //去除重复匹配值

        var hashSet = new HashSet<string>();

        foreach (Match match in matches)
        {
            hashSet.Add(match.Groups[1].Value);
        }


        await using var command = connect.CreateCommand();
        command.CommandText = sqlCommand;
        command.CommandTimeout = 120;
        //添加变量
        foreach (var param in hashSet)
        {
            command.Parameters.Add(new SqlParameter(param, DBNull.Value));
        }


        // StoreType takes DataTypeName, the server type name such as datetime2, not the .NET type.
        var dt = (await command.ExecuteReaderAsync()).GetSchemaTable();

        var schemaList = new List<ColumnsSchema>();

        foreach (DataRow dataRow in dt.Rows)
        {
            schemaList.Add(new ColumnsSchema()
            {
                Index = Convert.ToInt16(dataRow["ColumnOrdinal"]),
                Name = Convert.ToString(dataRow["ColumnName"]),
                StoreType = Convert.ToString(dataRow["DataTypeName"])
            });
        }


        return schemaList;
    }

    /// <summary>
    /// 查询数据
    /// </summary>
    public override async Task<ICollection<object>> QueryDataAsync(string sqlCommand,
        Dictionary<string, object> parameters)
    {
        sqlCommand = ReplaceGroupMark(sqlCommand, parameters);
        sqlCommand = ReplaceArrayMark(sqlCommand, parameters, false);
        // Filtered against the fully rewritten text, after both mark replacements.
        parameters = FilterParameters(sqlCommand, parameters);

        await using var connect = new SqlConnection(ConnectString);
        await connect.OpenAsync();

        await using var command = connect.CreateCommand();
        command.CommandText = sqlCommand;
        command.CommandTimeout = 120;

        //添加变量
        if (parameters != default)
        {
            foreach (var param in parameters)
            {
                // Null values go out as DBNull.Value so the server receives SQL NULL.
                command.Parameters.Add(new SqlParameter(param.Key, param.Value ?? DBNull.Value));
            }
        }


        var reader = command.ExecuteReader();

        var dt = reader.GetSchemaTable();

        var schemaList = new List<ColumnsSchema>();

        foreach (DataRow dataRow in dt.Rows)
        {
            schemaList.Add(new ColumnsSchema()
            {
                Index = Convert.ToInt16(dataRow["ColumnOrdinal"]),
                Name = Convert.ToString(dataRow["ColumnName"]),
                StoreType = Convert.ToString(dataRow["DataTypeName"])
            });
        }

        var result = new List<object>();
        while (reader.Read())
        {
            var obj = new Dictionary<string, object>();
            foreach (var schema in schemaList)
            {
                var objValue = reader.GetValue(schema.Index);
                // The store type is read per cell from the reader, not from schemaList. For
                // example, a datetime2 column yields "datetime2", and its value becomes
                // "yyyy-MM-dd HH:mm:ss" text.
                var storeType = reader.GetDataTypeName(schema.Index);

                var convertObj = _dataConvert.Convert(DBServerType.SqlServer, storeType, objValue);

                AddColumnValue(obj, schema.Name, convertObj);
            }

            result.Add(obj);
        }

        return result;
    }
}

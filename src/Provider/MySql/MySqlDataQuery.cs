/*
 * Runs SQL text on MySQL through MySqlConnector, either to read a query's column schema or to
 * return its rows as column-name-to-value dictionaries. Both paths first rewrite the text with
 * ReplaceGroupMark, then open a fresh connection per call with a 120-second command timeout.
 */
using System.Data;
using System.Text.RegularExpressions;
using MySqlConnector;
using LANDANIX.Module.Dashboard.Model.Enums;
using LANDANIX.Module.Dashboard.Model.Schemas;

namespace LANDANIX.Module.Dashboard.Provider.MySql;

public class MySqlDataQuery : DataQueryBase
{
    public MySqlDataQuery(string connectStr) : base(connectStr)
    {
    }

    public override async Task<List<ColumnsSchema>> GetSqlColumnSchemasAsync(string sqlCommand,
        Dictionary<string, object> parameters)
    {
        sqlCommand = ReplaceGroupMark(sqlCommand, parameters);

        await using var connect = new MySqlConnection(ConnectString);
        await connect.OpenAsync();

        //查找变量 使用正则表达式

        var regex = new Regex(@"@(\w+)");

        // Scans the rewritten text; @(\w+) captures the name without the @ sign.
        MatchCollection matches = regex.Matches(sqlCommand);

        //去除重复匹配值

        var hashSet = new HashSet<string>();

        // With null parameters the set stays empty and the command runs with nothing bound.
        if (parameters != default)
        {
            foreach (Match match in matches)
            {
                // The set keeps each name once, so text with @id twice binds one id parameter.
                hashSet.Add(match.Groups[1].Value);
            }
        }


        await using var command = connect.CreateCommand();
        command.CommandText = sqlCommand;
        command.CommandTimeout = 120;
        //添加变量
        foreach (var param in hashSet)
        {
            command.Parameters.Add(new MySqlParameter(param, DBNull.Value));
        }

        // DataType holds a System.Type, so Convert.ToString yields a name such as System.Int32.
        var dt = (await command.ExecuteReaderAsync()).GetSchemaTable();

        var schemaList = new List<ColumnsSchema>();

        foreach (DataRow dataRow in dt.Rows)
        {
            schemaList.Add(new ColumnsSchema()
            {
                Index = Convert.ToInt16(dataRow["ColumnOrdinal"]),
                Name = Convert.ToString(dataRow["ColumnName"]),
                DataType = Convert.ToString(dataRow["DataType"])
            });
        }


        return schemaList;
    }

    public override async Task<ICollection<object>> QueryDataAsync(string sqlCommand,
        Dictionary<string, object> parameters)
    {
        sqlCommand = ReplaceGroupMark(sqlCommand, parameters);
        // Filtering runs after the rewrite so it sees the final SQL text.
        parameters = FilterParameters(sqlCommand, parameters);

        await using var connect = new MySqlConnection(ConnectString);
        await connect.OpenAsync();

        await using var command = connect.CreateCommand();
        command.CommandText = sqlCommand;
        command.CommandTimeout = 120;

        //添加变量
        if (parameters != default)
        {
            foreach (var param in parameters)
            {
                // Null values go out as DBNull.Value, the ADO.NET form of SQL NULL.
                command.Parameters.Add(new MySqlParameter(param.Key, param.Value ?? DBNull.Value));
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
                DataType = Convert.ToString(dataRow["DataType"])
            });
        }

        var result = new List<object>();
        // Each row becomes a dictionary filled in column order through AddColumnValue with raw
        // values; no IQueryDataConvert step is applied here.
        while (reader.Read())
        {
            var obj = new Dictionary<string, object>();
            foreach (var schema in schemaList)
            {
                AddColumnValue(obj, schema.Name, reader.GetValue(schema.Index));
            }

            result.Add(obj);
        }

        return result;
    }
}

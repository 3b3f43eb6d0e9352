/*
 * Provides shared SQL text rewriting for query providers, leaving column-schema discovery and
 * query execution to subclasses. A caller's parameter dictionary drives each step:
 * ReplaceGroupMark swaps $name markers for parameter text, using GetGroupbyString to strip aliases
 * inside group by lists. ReplaceArrayMark expands @name after in into a quoted literal list, and
 * FilterParameters keeps only the parameters the text still references. AddColumnValue lets
 * subclasses build result rows without losing duplicate column names.
 */
using LANDANIX.Module.Dashboard.Model.Schemas;
using System.Text.RegularExpressions;

namespace LANDANIX.Module.Dashboard.Provider
{
    /// <summary>
    /// 数据查询基础类
    /// </summary>
    public abstract class DataQueryBase : IDataQuery
    {
        /// <summary>
        /// Matches a whole string that is one word, or one word in square brackets, such as dept or
        /// [dept]; dept name would not match.
        /// </summary>
        private Regex groupMarkRegex = new("^(\\w+|\\[\\w+\\])$");
        /// <summary>
        /// Each match is one run of non-whitespace characters, so a group by segment is split into
        /// its tokens.
        /// </summary>
        private Regex groupSegmentRegex = new("[^\\s]+");
        /// <summary>
        /// 可表示分组的正则表达式
        /// </summary>
        public Regex GroupMarkValueRegex
        {
            get => groupMarkRegex;
        }
        /// <summary>
        /// 连接字符串
        /// </summary>
        public string ConnectString { get; private set; }
        public DataQueryBase(string connectStr)
        {
            ConnectString = connectStr;
        }
        /// <summary>
        /// 获取sql中的字段名
        /// </summary>
        /// <param name="sqlCommand"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public abstract Task<List<ColumnsSchema>> GetSqlColumnSchemasAsync(string sqlCommand, Dictionary<string, object> parameters);
        /// <summary>
        /// 查询结果
        /// </summary>
        /// <param name="sqlCommand"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public abstract Task<ICollection<dynamic>> QueryDataAsync(string sqlCommand, Dictionary<string, object> parameters);
        /// <summary>
        /// 替换分组符至sql语句
        /// </summary>
        /// <param name="sqlCommand"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public virtual string ReplaceGroupMark(string sqlCommand, Dictionary<string, object> parameters)
        {
            {//替换sql命令中的分组符
                // First pass: a $name that is not inside a group by list is replaced by the raw
                // text of the parameter with that name, and left as is when no such parameter
                // exists. The lookbehind skips markers that follow group by and any
                // comma-separated words, leaving those for the second pass.
                Regex replaceGroupNameRegex = new Regex(@"(?<!group\s+by\s+(\w+\s*,\s*)*)\$(\w+)", RegexOptions.IgnoreCase);
                sqlCommand = replaceGroupNameRegex.Replace(sqlCommand, (match) =>
                {
                    string groupName = match.Groups[2].Value;
                    if (parameters != null && parameters.TryGetValue(groupName, out object value))
                    {
                        return Convert.ToString(value);
                    }
                    return match.Groups[0].Value;
                });
            }
            {//替换sql命令中的group by部分
                // Second pass: a $name at the end of a group by list gets the parameter text with
                // aliases removed. Example: with g = dept as d, select $g from t group by $g
                // becomes select dept as d from t group by dept.
                Regex replaceGroupbyRegex = new Regex(@"(group\s+by\s+(\w+\s*,\s*)*)\$(\w+)", RegexOptions.IgnoreCase);
                sqlCommand = replaceGroupbyRegex.Replace(sqlCommand, (match) =>
                {
                    string prefix = match.Groups[1].Value;
                    string cmdName = match.Groups[3].Value;
                    if (parameters != null && parameters.TryGetValue(cmdName, out object cmd))
                    {
                        string cmdStr = Convert.ToString(cmd);
                        cmdStr = GetGroupbyString(cmdStr);
                        return prefix + cmdStr;
                    }
                    return match.Groups[0].Value;
                });
            }
            return sqlCommand;
        }
        /// <summary>
        /// 替换in数组的可变参数名称
        /// </summary>
        /// <param name="sqlCommand"></param>
        /// <param name="parameters"></param>
        /// <param name="setDefaultValue"></param>
        /// <returns></returns>
        public virtual string ReplaceArrayMark(string sqlCommand, Dictionary<string, object> parameters, bool setDefaultValue = false)
        {
            // Matches @name only when it directly follows a non-word character, then in, then
            // whitespace, so parameters outside an in clause are left for normal binding.
            Regex replaceArrayRegex = new Regex(@"(?<=\Win\s+)@(\w+)", RegexOptions.IgnoreCase);
            sqlCommand = replaceArrayRegex.Replace(sqlCommand, (match) =>
            {
                string arrayName = match.Groups[1].Value;
                if (parameters != null && parameters.TryGetValue(arrayName, out object value))
                {
                    // The value is split on commas and each item is wrapped in single quotes with
                    // embedded quotes doubled; with ids = 1,2,o'k, in @ids becomes in
                    // ('1','2','o''k'). Whitespace around items is kept.
                    string valueStr = Convert.ToString(value) ?? string.Empty;
                    string[] values = valueStr.Split(',');
                    valueStr = string.Join(",", values.Select(x => "'" + x.Replace("'", "''") + "'"));
                    return "(" + valueStr + ")";
                }
                else if (setDefaultValue)
                {
                    // Without a matching parameter, setDefaultValue gives an in list holding only
                    // the empty string; otherwise the marker stays unchanged.
                    return "('')";
                }
                return match.Groups[0].Value;
            });
            return sqlCommand;
        }
        /// <summary>
        /// 筛选查询过滤出参数包含参值
        /// </summary>
        /// <param name="sqlCommand"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public virtual Dictionary<string, object> FilterParameters(string sqlCommand, Dictionary<string, object> parameters)
        {
            // A null dictionary yields null rather than an empty dictionary.
            if (parameters == null)
                return null;
            Dictionary<string, object> needParameters = new Dictionary<string, object>();
            // Every @name in the text is a candidate; names absent from the dictionary are
            // dropped, and TryAdd ignores names that occur more than once.
            Regex regex = new Regex(@"@(\w+)");
            var matches = regex.Matches(sqlCommand);
            foreach (Match match in matches)
            {
                var parameterName = match.Groups[1].Value;
                if (parameters.TryGetValue(parameterName, out object value))
                {
                    needParameters.TryAdd(parameterName, value);
                }
            }
            return needParameters;
        }
        /// <summary>
        /// 添加一列的值，重复的列名加上序号，避免覆盖或异常
        /// </summary>
        protected void AddColumnValue(Dictionary<string, object> row, string columnName, object value)
        {
            var name = columnName;
            // Appends 1, 2 and so on until the name is free: with Id and Id1 already present, a
            // third Id column is stored as Id2.
            for (var i = 1; row.ContainsKey(name); i++)
            {
                name = columnName + i;
            }
            row.Add(name, value);
        }
        /// <summary>
        /// 是否是分组变量
        /// </summary>
        /// <param name="mark"></param>
        /// <returns></returns>
        public bool IsGroupMarkValue(string mark)
        {
            // The mark is trimmed first, so surrounding spaces do not prevent a match.
            return GroupMarkValueRegex.IsMatch(mark.Trim());
        }
        /// <summary>
        /// 优化分组变量
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public string GetGroupbyString(string parameter)
        {
            List<string> groupNames = new List<string>();
            // Each comma-separated segment is reduced to its expression without alias; blank
            // segments are dropped.
            foreach (var group in parameter.Split(','))
            {
                var matches = groupSegmentRegex.Matches(group);
                if (matches.Count == 0)
                {
                    continue;
                }
                if (matches.Count == 1)
                {
                    // A one-token segment is kept untrimmed, with its original spacing.
                    groupNames.Add(group);
                }
                else if (matches.Count == 2)
                {
                    // Two tokens are read as expression and alias, so dept d gives dept.
                    groupNames.Add(matches[0].Value.Trim());
                }
                else if (matches[matches.Count - 2].Value.Trim().ToLower() == "as")
                {
                    // When the second-to-last token is as, the last two tokens are dropped:
                    // year(x) as y gives year(x).
                    groupNames.Add(string.Join(" ", matches.SkipLast(2).Select(m => m.Value)));
                }
                else
                {
                    // Otherwise the last token alone is treated as the alias and dropped, and the
                    // rest are rejoined with single spaces.
                    groupNames.Add(string.Join(" ", matches.SkipLast(1).Select(m => m.Value)));
                }
            }
            return string.Join(",", groupNames);
        }
    }
}

/*
 * Regex screen for statement keywords in SQL text.
 */
using System.Text.RegularExpressions;

namespace LANDANIX.Module.Dashboard.Helper;

public static class StringHelper
{
    /// <summary>
    /// Returns true only when no listed keyword matches, ignoring case. DROP, TRUNCATE, INSERT,
    /// UPDATE and DELETE are exempt when they target a # or @ name, the others only for a
    /// #-prefixed table. For example, "CREATE TABLE #tmp" passes but "UPDATE users" fails.
    /// </summary>
    public static bool IsSafeSql(this string str)
    {
        var badSqlReg = new Regex(@"((?<![\w@#])(DROP|TRUNCATE)\s+(?!(\s*table\s*(\#{1,3}|\@{1,3})\w+)))|((?<![\w@#])(INSERT)\s+(?!(\s*INTO\s*(\@{1,3}|(\#{1,3}))\w+)))|((?<![\w@#])(UPDATE)\s+(?!(\s*(\@{1,3}|\#{1,3})\w+)))|((?<![\w@#])(DELETE)\s+(?!(\s*from\s*(\@{1,3}|\#{1,3})\w+)))|((?<![\w@#])(ALTER|CREATE|EXEC|EXECUTE|MERGE|GRANT|REVOKE|CALL|RENAME)\b(?!(\s*table\s*\#{1,3}\w+)))", RegexOptions.IgnoreCase);
        return badSqlReg.Matches(str).Count == 0;
    }
}

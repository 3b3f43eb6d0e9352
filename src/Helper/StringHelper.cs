using System.Text.RegularExpressions;

namespace LANDANIX.Module.Dashboard.Helper;

public static class StringHelper
{
    public static bool IsSafeSql(this string str)
    {
        var badSqlReg = new Regex(@"((\s|^)(DROP|TRUNCATE)\s+(?!(\s*table\s*(\#{1,3}|\@{1,3})\w+)))|((\s|^)(INSERT)\s+(?!(\s*INTO\s*(\@{1,3}|(\#{1,3}))\w+)))|((\s|^)(UPDATE)\s+(?!(\s*(\@{1,3}|\#{1,3})\w+)))|((\s|^)(DELETE)\s+(?!(\s*from\s*(\@{1,3}|\#{1,3})\w+)))", RegexOptions.IgnoreCase);
        return badSqlReg.Matches(str).Count == 0;
    }
}

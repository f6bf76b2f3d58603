using System.Reflection;
using System.Text.RegularExpressions;

namespace Mobile.Core.Data;

/// <summary>
/// Turns a parameter object into the positional values SQLite binds to the named parameters of
/// the SQL text.
/// </summary>
public static class SqlParams
{
    private static readonly Regex ParameterName = new Regex(@"[@:$]([A-Za-z_][A-Za-z0-9_]*)", RegexOptions.Compiled);

    /// <summary>
    /// SQLite numbers named parameters by their first appearance and gives a repeated name the same
    /// number, so one value is returned per distinct name, in that order. Names are matched to the
    /// object's properties case-insensitively; a name with no property throws.
    /// </summary>
    public static object[] ToSqlParameters(object parameters, string sql)
    {
        var properties = parameters.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
        var names = new List<string>();
        foreach (Match match in ParameterName.Matches(sql))
        {
            var name = match.Groups[1].Value;
            if (!names.Contains(name, StringComparer.OrdinalIgnoreCase))
            {
                names.Add(name);
            }
        }

        return names.Select(name =>
        {
            var property = properties.FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase))
                ?? throw new ArgumentException($"No value for SQL parameter @{name}");
            return property.GetValue(parameters);
        }).ToArray();
    }
}

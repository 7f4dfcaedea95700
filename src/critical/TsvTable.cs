using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

//A table of the game's own data (engines.tsv, blueprints.tsv): tab-separated rows, the first line naming the columns after the members of the rows' type.
public static class TsvTable
{
    public static List<string[]> Rows(string tsv, out string[] header)
    {
        string[] lines = tsv.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        header = lines[0].TrimEnd('\r').Split('\t');

        List<string[]> rows = new List<string[]>();
        for (int i = 1; i < lines.Length; i++)
        {
            rows.Add(lines[i].TrimEnd('\r').Split('\t'));
        }
        return rows;
    }

    public static void Set(object target, string member, string text)              //The field or property of that name, an enum by its name.
    {
        FieldInfo f = target.GetType().GetField(member);
        PropertyInfo p = f == null ? target.GetType().GetProperty(member) : null;
        Type t = f != null ? f.FieldType : p.PropertyType;
        object v = t.IsEnum ? Enum.Parse(t, text) : Convert.ChangeType(text, t, CultureInfo.InvariantCulture);
        if (f != null)
        {
            f.SetValue(target, v);
        }
        else
        {
            p.SetValue(target, v);
        }
    }
}

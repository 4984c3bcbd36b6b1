// Stand-in of MelonLoader's preferences: categories of entries kept in UserData/MelonPreferences.cfg,
// "[Category]" then "Key = value" lines, strings quoted. A category reads its values from the file once, when
// it is created; each entry takes its own when it is created.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace MelonLoader;

public static class MelonPreferences
{
    private static readonly List<MelonPreferences_Category> Categories = new();

    /// <summary>The folder the file lives in; UserData under the working directory unless set (tests set it).</summary>
    public static string UserDataDirectory { get; set; } = "UserData";

    public static string FilePath => Path.Combine(UserDataDirectory, "MelonPreferences.cfg");

    public static MelonPreferences_Category CreateCategory(string identifier, string displayName)
    {
        Categories.RemoveAll(c => c.Identifier == identifier);
        var category = new MelonPreferences_Category(identifier, ReadStored(identifier));
        Categories.Add(category);
        return category;
    }

    /// <summary>Writes every category with all its entries.</summary>
    public static void Save()
    {
        Directory.CreateDirectory(UserDataDirectory);
        var lines = new List<string>();
        foreach (var category in Categories)
        {
            lines.Add($"[{category.Identifier}]");
            lines.AddRange(category.Entries.Select(e => $"{e.Identifier} = {e.Text}"));
            lines.Add("");
        }

        File.WriteAllLines(FilePath, lines);
    }

    /// <summary>The raw texts stored for a category's keys; the first line for a key counts.</summary>
    private static Dictionary<string, string> ReadStored(string category)
    {
        var stored = new Dictionary<string, string>();
        if (!File.Exists(FilePath))
            return stored;

        string? section = null;
        foreach (var raw in File.ReadAllLines(FilePath))
        {
            var line = raw.Trim();
            if (line.StartsWith('[') && line.EndsWith(']'))
                section = line[1..^1];
            else if (section == category && line.Split('=', 2) is [var name, var value])
                stored.TryAdd(name.Trim(), value.Trim());
        }

        return stored;
    }
}

public sealed class MelonPreferences_Category
{
    private readonly Dictionary<string, string> _stored;

    internal MelonPreferences_Category(string identifier, Dictionary<string, string> stored)
    {
        Identifier = identifier;
        _stored = stored;
    }

    public string Identifier { get; }

    internal List<MelonPreferences_Entry> Entries { get; } = new();

    public MelonPreferences_Entry<T> CreateEntry<T>(string identifier, T default_value, string? display_name = null, string? description = null)
    {
        var entry = new MelonPreferences_Entry<T>(identifier, default_value);
        if (_stored.TryGetValue(identifier, out var stored) && entry.TryParse(stored, out var value))
            entry.Value = value;
        Entries.Add(entry);
        return entry;
    }

    public void SaveToFile(bool printmsg = true) => MelonPreferences.Save();
}

public abstract class MelonPreferences_Entry
{
    protected MelonPreferences_Entry(string identifier) => Identifier = identifier;

    public string Identifier { get; }

    /// <summary>The value as the file holds it.</summary>
    internal abstract string Text { get; }
}

public sealed class MelonPreferences_Entry<T> : MelonPreferences_Entry
{
    internal MelonPreferences_Entry(string identifier, T value) : base(identifier) => Value = value;

    public T Value { get; set; }

    internal override string Text => Value switch
    {
        string s => $"\"{s}\"",
        bool b => b ? "true" : "false",
        IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
        _ => Value?.ToString() ?? "",
    };

    internal bool TryParse(string text, out T value)
    {
        try
        {
            object parsed = typeof(T) == typeof(string)
                ? text.Trim('"')
                : Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            value = (T)parsed;
            return true;
        }
        catch (Exception ex) when (ex is FormatException or InvalidCastException or OverflowException)
        {
            value = Value;
            return false;
        }
    }
}

using System.Collections;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace DaldaTia.Infrastructure.Settings;

/// <summary>
/// Base of a settings object and of each of its sections. Settings are plain public properties,
/// so the same JSON shape serves the settings file and the deep copy.
/// </summary>
public abstract class DaldaTiaSettingsBase<T> where T : DaldaTiaSettingsBase<T>
{
    private const string INDENT = "   ";

    /// <summary>
    /// A copy that shares no list or section with this one, so the original can go on changing.
    /// </summary>
    public T DeepClone() => JsonSerializer.Deserialize<T>(JsonSerializer.Serialize((T)this))!;

    /// <summary>
    /// The settings as readable lines, a heading per section; a setting marked with
    /// <see cref="DaldaTiaSettingsAppliesWhenAttribute"/> is left out while its switch is off.
    /// </summary>
    public string ToReadable()
    {
        StringBuilder builder = new StringBuilder();
        AppendReadable(builder, this, string.Empty);
        return builder.ToString().TrimEnd();
    }

    private static void AppendReadable(StringBuilder builder, object settings, string indent)
    {
        Type type = settings.GetType();

        foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
        {
            DaldaTiaSettingsAppliesWhenAttribute? appliesWhen = property.GetCustomAttribute<DaldaTiaSettingsAppliesWhenAttribute>();
            if (appliesWhen != null && type.GetProperty(appliesWhen.PropertyName)?.GetValue(settings) is false)
                continue;

            object? value = property.GetValue(settings);
            string name = ToWords(property.Name);

            switch (value)
            {
                case IDaldaTiaSettings section:
                    builder.Append(indent).AppendLine(name);
                    AppendReadable(builder, section, indent + INDENT);
                    break;
                case IEnumerable list and not string:
                    builder.Append(indent).Append(name).Append(": ").AppendLine(string.Join(", ", list.Cast<object>()));
                    break;
                default:
                    builder.Append(indent).Append(name).Append(": ").AppendLine(value?.ToString());
                    break;
            }
        }
    }

    /// <summary>"IgnoreFilesSmallerThan" reads as "Ignore Files Smaller Than".</summary>
    private static string ToWords(string name) => Regex.Replace(name, "(?<=[a-z])(?=[A-Z])", " ");
}

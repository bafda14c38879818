namespace DaldaTia.Infrastructure.Settings;

/// <summary>
/// Marks a setting that only means something while the named bool setting is on;
/// <see cref="DaldaTiaSettingsBase{T}.ToReadable"/> leaves it out otherwise.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class DaldaTiaSettingsAppliesWhenAttribute(string propertyName) : Attribute
{
    public string PropertyName { get; } = propertyName;
}

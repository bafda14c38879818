namespace DaldaTia.Infrastructure.Constants;

/// <summary>
/// Text pieces shared by tooltips and messages.
/// </summary>
public static class DaldaTiaConstants
{
    /// <summary>Starts a tooltip bullet.</summary>
    public const string BULLET_POINT = "\u2022 ";

    /// <summary>Indents a tooltip line under its bullet, level with the bullet's text.</summary>
    public const string TRIPLE_SPACE = "   ";

    /// <summary>
    /// Ends a tooltip bullet group; each tooltip line is already a line of its own, so this leaves
    /// a blank line before the next bullet.
    /// </summary>
    public static readonly string SINGLE_LINE = Environment.NewLine;

    /// <summary>Separates the paragraphs of a message with a blank line.</summary>
    public static readonly string DOUBLE_LINE = Environment.NewLine + Environment.NewLine;
}

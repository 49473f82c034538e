/*
 * Switches the application between a dark and a light palette by replacing six brushes in the
 * application-wide resources, and records the choice in CurrentTheme. ThemeChanged fires only
 * after the brushes are replaced, so listeners see the new resources. The getter methods read
 * CurrentTheme to produce theme names and hex colours for the web-based editor, diagrams, code
 * highlighting and preview styling.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace MarkMermaid.Services;

public enum AppTheme
{
    Dark,
    Light
}

public static class ThemeManager
{
    /// <summary>
    /// Defaults to Dark, but the brushes are created only when SetTheme is called.
    /// </summary>
    public static AppTheme CurrentTheme { get; private set; } = AppTheme.Dark;

    public static event EventHandler<AppTheme>? ThemeChanged;

    /// <summary>
    /// The element order must match the names in the tuple, because SetTheme reads the colours by
    /// those names.
    /// </summary>
    private static readonly (Color bg, Color surface, Color border, Color text, Color accent, Color accentHover) DarkTheme =
        (
            (Color)ColorConverter.ConvertFromString("#1E1E1E"),
            (Color)ColorConverter.ConvertFromString("#252526"),
            (Color)ColorConverter.ConvertFromString("#3C3C3C"),
            (Color)ColorConverter.ConvertFromString("#D4D4D4"),
            (Color)ColorConverter.ConvertFromString("#438BA8"),
            (Color)ColorConverter.ConvertFromString("#5BA3C0")
        );

    private static readonly (Color bg, Color surface, Color border, Color text, Color accent, Color accentHover) LightTheme =
        (
            (Color)ColorConverter.ConvertFromString("#FFFFFF"),
            (Color)ColorConverter.ConvertFromString("#F3F3F3"),
            (Color)ColorConverter.ConvertFromString("#E0E0E0"),
            (Color)ColorConverter.ConvertFromString("#1E1E1E"),
            (Color)ColorConverter.ConvertFromString("#438BA8"),
            (Color)ColorConverter.ConvertFromString("#367A94")
        );

    public static void SetTheme(AppTheme theme)
    {
        CurrentTheme = theme;

        var colors = theme == AppTheme.Dark ? DarkTheme : LightTheme;

        // Needs a running WPF Application. Replacing each entry, rather than changing an existing
        // brush, updates elements that use DynamicResource; StaticResource lookups keep the old
        // brush.
        var resources = System.Windows.Application.Current.Resources;

        resources["BackgroundBrush"] = new SolidColorBrush(colors.bg);
        resources["SurfaceBrush"] = new SolidColorBrush(colors.surface);
        resources["BorderBrush"] = new SolidColorBrush(colors.border);
        resources["TextBrush"] = new SolidColorBrush(colors.text);
        resources["AccentBrush"] = new SolidColorBrush(colors.accent);
        resources["AccentHoverBrush"] = new SolidColorBrush(colors.accentHover);

        // The sender is null because the class is static.
        ThemeChanged?.Invoke(null, theme);
    }

    public static string GetEditorTheme()
    {
        return CurrentTheme == AppTheme.Dark ? "material-darker" : "default";
    }

    public static string GetMermaidTheme()
    {
        return CurrentTheme == AppTheme.Dark ? "dark" : "default";
    }

    public static string GetHighlightTheme()
    {
        return CurrentTheme == AppTheme.Dark ? "github-dark" : "github";
    }

    /// <summary>
    /// These preview colours repeat the palette background, text and border values; if a palette
    /// changes, they must change with it.
    /// </summary>
    public static string GetPreviewBackgroundColor()
    {
        return CurrentTheme == AppTheme.Dark ? "#1E1E1E" : "#FFFFFF";
    }

    public static string GetPreviewTextColor()
    {
        return CurrentTheme == AppTheme.Dark ? "#D4D4D4" : "#1E1E1E";
    }

    public static string GetPreviewCodeBackground()
    {
        // The code background is not part of either palette tuple.
        return CurrentTheme == AppTheme.Dark ? "#2D2D2D" : "#F5F5F5";
    }

    public static string GetPreviewBorderColor()
    {
        return CurrentTheme == AppTheme.Dark ? "#3C3C3C" : "#E0E0E0";
    }
}

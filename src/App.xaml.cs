/*
 * Starts WPF and opens the main window. The theme brushes exist only once SetTheme has run, and
 * SetTheme needs a running Application, so OnStartup applies the current theme before the window
 * loads.
 */
using System.Windows;
using MarkMermaid.Services;

namespace MarkMermaid;

public partial class App : Application
{
    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        ThemeManager.SetTheme(ThemeManager.CurrentTheme);
    }
}

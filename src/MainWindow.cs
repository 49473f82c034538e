/*
 * Hosts a Markdown editor and a live preview in two WebView2 controls inside a WPF window, with a
 * document view model as the source of truth for the text. The editor page posts "content:" and
 * "scroll:" messages to this window, which stores the text in the view model and renders it in the
 * preview by calling script functions there. The two pages mirror each other's scroll position as
 * a fraction from 0 to 1, and a shared flag stops the two from echoing scrolls back and forth.
 * Script calls are skipped until each page has finished its first navigation. Theme changes update
 * both the native title bar and the script-side themes of both pages.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using MarkMermaid.Services;
using Microsoft.Web.WebView2.Core;

namespace MarkMermaid
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Native entry point used only by ApplyTitleBarTheme to switch the window frame between
        /// dark and light; its return code is ignored.
        /// </summary>
        [DllImport("dwmapi.dll")]
        private static extern int DwmSetWindowAttribute(IntPtr hwnd, int attr, ref int attrValue, int attrSize);

        /// <summary>
        /// DWM attribute id passed to DwmSetWindowAttribute to request a dark title bar.
        /// </summary>
        private const int DWMWA_USE_IMMERSIVE_DARK_MODE = 20;

        /// <summary>
        /// Created once in the constructor and also set as DataContext, so XAML bindings and this
        /// code-behind share the same document state.
        /// </summary>
        private readonly ViewModels.DocumentViewModel _viewModel;
        /// <summary>
        /// Set by EditorNavigationCompleted once editor.html has loaded; every script call into the
        /// editor page checks it first, because the page functions do not exist before then.
        /// </summary>
        private bool _editorInitialized = false;
        /// <summary>
        /// Same as _editorInitialized but for the preview page; UpdatePreview, SyncPreviewScroll
        /// and OnPrintRequested do nothing while it is false.
        /// </summary>
        private bool _previewInitialized = false;
        /// <summary>
        /// Shared by both message handlers: while one pane's scroll is being copied to the other,
        /// scroll messages from either pane are dropped, so the scroll that was just applied is not
        /// sent back to the pane it came from.
        /// </summary>
        private bool _isSyncingScroll = false;

        /// <summary>
        /// Wires the view model, the theme and the window lifecycle; WebView2 setup is left to the
        /// Loaded handler because it is asynchronous.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            // The menu checks start from the current global theme, because the theme lives in
            // ThemeManager and not in this window.
            ThemeDarkMenuItem.IsChecked = ThemeManager.CurrentTheme == AppTheme.Dark;
            ThemeLightMenuItem.IsChecked = ThemeManager.CurrentTheme == AppTheme.Light;
            _viewModel = new ViewModels.DocumentViewModel();
            DataContext = _viewModel;

            // Each view model event maps to one handler here: content and modified-state changes
            // refresh the status text, a loaded document is pushed into both pages, and print
            // requests go to the preview.
            _viewModel.ContentChanged += OnContentChanged;
            _viewModel.DocumentLoaded += OnDocumentLoaded;
            _viewModel.PrintRequested += OnPrintRequested;
            _viewModel.PropertyChanged += (s, e) =>
            {
                // Only IsModified changes refresh the status text; other property changes are
                // ignored here.
                if (e.PropertyName == nameof(ViewModels.DocumentViewModel.IsModified))
                    OnContentChanged(s, EventArgs.Empty);
            };

            // A key binding cannot point at a Click handler, so the shortcut is wrapped in a
            // command that calls the same handler as the menu item.
            NewWindowKeyBinding.Command = new RelayCommand(_ => NewWindow_Click(this, new RoutedEventArgs()));

            // Subscribe to theme changes
            ThemeManager.ThemeChanged += OnThemeChanged;
            // ThemeChanged is reached through the type name, so this window is removed from it
            // when it closes; otherwise a closed window would still receive theme changes and stay
            // reachable from ThemeManager.
            Closed += (s, e) => ThemeManager.ThemeChanged -= OnThemeChanged;

            // Apply native title bar theme once the window handle exists
            SourceInitialized += (s, e) => ApplyTitleBarTheme(ThemeManager.CurrentTheme == AppTheme.Dark);

            // Closing runs MainWindow_Closing, which can cancel the close if the user does not
            // confirm unsaved changes.
            Loaded += MainWindow_Loaded;
            Closing += MainWindow_Closing;
        }

        /// <summary>
        /// Asks DWM to draw the title bar dark (1) or light (0); calls before the window has a
        /// handle do nothing, which is why the constructor waits for SourceInitialized.
        /// </summary>
        private void ApplyTitleBarTheme(bool isDark)
        {
            try
            {
                // WindowInteropHelper reports IntPtr.Zero until the native window exists, and the
                // check below then skips the call.
                var hwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
                if (hwnd != IntPtr.Zero)
                {
                    int useDarkMode = isDark ? 1 : 0;
                    DwmSetWindowAttribute(hwnd, DWMWA_USE_IMMERSIVE_DARK_MODE, ref useDarkMode, sizeof(int));
                }
            }
            catch { }
        }

        /// <summary>
        /// Raised by ThemeManager; updates the native title bar and then both pages' themes.
        /// </summary>
        private void OnThemeChanged(object? sender, AppTheme theme)
        {
            ApplyTitleBarTheme(theme == AppTheme.Dark);
            ApplyThemeToWebViews();
        }

        /// <summary>
        /// Pushes the current theme into whichever pages are ready; a page that has not loaded yet
        /// gets its theme later, from the navigation-completed handlers.
        /// </summary>
        private async void ApplyThemeToWebViews()
        {
            if (_editorInitialized)
            {
                var editorTheme = ThemeManager.GetEditorTheme();
                // The editor theme name from ThemeManager is placed inside single quotes in the
                // script; the built-in editor page switches its body class to dark only for
                // 'material-darker'.
                await EditorWebView.CoreWebView2.ExecuteScriptAsync($"setTheme('{editorTheme}')");
            }
            if (_previewInitialized)
            {
                var isDark = ThemeManager.CurrentTheme == AppTheme.Dark;
                var mermaidTheme = ThemeManager.GetMermaidTheme();
                var highlightTheme = ThemeManager.GetHighlightTheme();
                // The preview's setTheme takes three arguments, for example setTheme(true, 'dark',
                // 'github-dark'): the body class, the diagram theme and the name of the highlight
                // stylesheet to load.
                await PreviewWebView.CoreWebView2.ExecuteScriptAsync($"setTheme({(isDark ? "true" : "false")}, '{mermaidTheme}', '{highlightTheme}')");
                // Trigger preview reload to apply mermaid theme changes
                UpdatePreview(_viewModel.Content);
            }
        }

        /// <summary>
        /// Creates one WebView2 environment and gives it to both controls, so they share a single
        /// user data folder under LocalAppData; the editor is set up and navigated first, then the
        /// preview.
        /// </summary>
        private async void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Use LocalAppData for WebView2 user data folder (Program Files is read-only for non-admin)
                var webView2Folder = System.IO.Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "MISATOR MarkdownEditor",
                    "WebView2");
                // A null browser folder selects the installed WebView2 runtime; the second
                // argument is the user data folder built above.
                var env = await CoreWebView2Environment.CreateAsync(null, webView2Folder);
                // The CoreWebView2 property is usable only after this await, so all settings and
                // event subscriptions come after it.
                await EditorWebView.EnsureCoreWebView2Async(env);
                EditorWebView.CoreWebView2.Settings.IsScriptEnabled = true;
                EditorWebView.CoreWebView2.Settings.AreDefaultContextMenusEnabled = true;
                EditorWebView.CoreWebView2.Settings.IsWebMessageEnabled = true;
                EditorWebView.CoreWebView2.Settings.AreBrowserAcceleratorKeysEnabled = true;
                EditorWebView.CoreWebView2.Settings.AreDevToolsEnabled = true;

                // Both handlers are attached before NavigateToString so the first
                // NavigationCompleted and the first messages from the page cannot be missed.
                EditorWebView.CoreWebView2.WebMessageReceived += EditorWebView_WebMessageReceived;
                EditorWebView.CoreWebView2.NavigationCompleted += EditorNavigationCompleted;

                // The page comes from an embedded resource, then a file on disk, then the built-in
                // HTML below; see GetEmbeddedResource.
                var editorHtml = GetEmbeddedResource("editor.html");
                EditorWebView.CoreWebView2.NavigateToString(editorHtml);

                // The preview reuses the same environment object; a second environment with the
                // same data folder but different options would fail to create.
                await PreviewWebView.EnsureCoreWebView2Async(env);
                PreviewWebView.CoreWebView2.Settings.IsScriptEnabled = true;
                // The preview turns off the default context menu and leaves dev tools and
                // accelerator keys at their defaults, while the editor enables all of them.
                PreviewWebView.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
                PreviewWebView.CoreWebView2.Settings.IsWebMessageEnabled = true;

                PreviewWebView.CoreWebView2.WebMessageReceived += PreviewWebView_WebMessageReceived;
                PreviewWebView.CoreWebView2.NavigationCompleted += PreviewNavigationCompleted;

                var previewHtml = GetEmbeddedResource("preview.html");
                PreviewWebView.CoreWebView2.NavigateToString(previewHtml);
            }
            catch (Exception ex)
            {
                // Any failure during setup, including a missing WebView2 runtime, ends up here;
                // both pages then stay uninitialized and every later script call is skipped.
                MessageBox.Show($"Error initializing WebView2: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Marks the editor ready; whichever of the two pages finishes loading last pushes the
        /// current text and theme into both, so neither call runs against a page that is not
        /// loaded.
        /// </summary>
        private void EditorNavigationCompleted(object? sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            _editorInitialized = true;
            // The editor flag was just set, so this test only waits for the preview.
            if (_editorInitialized && _previewInitialized)
            {
                SetEditorContent(_viewModel.Content);
                ApplyThemeToWebViews();
            }
        }

        /// <summary>
        /// Mirror of EditorNavigationCompleted for the preview page.
        /// </summary>
        private void PreviewNavigationCompleted(object? sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            _previewInitialized = true;
            if (_editorInitialized && _previewInitialized)
            {
                SetEditorContent(_viewModel.Content);
                // Applies the current theme, then updates the preview.
                ApplyThemeToWebViews();
            }
        }

        /// <summary>
        /// Returns the page HTML for a name such as "editor.html", trying three sources in order:
        /// the manifest resource "MarkMermaid.Resources.editor.html", then Resources\editor.html
        /// next to the executable, then the built-in page.
        /// </summary>
        private string GetEmbeddedResource(string resourceName)
        {
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            var resourcePath = $"MarkMermaid.Resources.{resourceName}";

            using var stream = assembly.GetManifestResourceStream(resourcePath);
            // GetManifestResourceStream returns null when no resource of that exact name is
            // embedded, which sends control to the fallbacks.
            if (stream == null)
            {
                // Fallback: try to find the file directly
                var basePath = AppDomain.CurrentDomain.BaseDirectory;
                var filePath = System.IO.Path.Combine(basePath, "Resources", resourceName);
                if (System.IO.File.Exists(filePath))
                    return System.IO.File.ReadAllText(filePath);

                // Any name other than "editor.html" falls back to the preview page.
                return resourceName == "editor.html" ? GetDefaultEditorHtml() : GetDefaultPreviewHtml();
            }
            using var reader = new System.IO.StreamReader(stream);
            return reader.ReadToEnd();
        }

        /// <summary>
        /// Handles the editor page's messages, which start with a text prefix: "content:" carries
        /// the full text and "scroll:" carries the scroll fraction. Any exception, such as a
        /// message that is not a string, is swallowed so one bad message cannot take down the
        /// window.
        /// </summary>
        private async void EditorWebView_WebMessageReceived(object? sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            try
            {
                var message = e.TryGetWebMessageAsString();
                if (message.StartsWith("content:"))
                {
                    // Eight is the length of "content:", so "content:# Title" yields "# Title".
                    var content = message.Substring(8);
                    // The editor works with LF line endings, so the view model text is compared
                    // with CRLF replaced by LF; text that differs only in line endings is not
                    // written back into the view model.
                    if (content != _viewModel.Content.Replace("\r\n", "\n"))
                    {
                        _viewModel.Content = content;
                    }
                    // The preview and the character count are refreshed on every content message,
                    // even when the view model was left unchanged.
                    UpdatePreview(content);
                    UpdateCharCount(content.Length);
                }
                else if (message.StartsWith("scroll:"))
                {
                    // A scroll that this window has just applied to the editor would otherwise be
                    // mirrored straight back to the preview.
                    if (_isSyncingScroll) return;
                    // Seven is the length of "scroll:"; the invariant culture matches the decimal
                    // point JavaScript writes, so "scroll:0.5" parses to 0.5 under any Windows
                    // locale.
                    if (double.TryParse(message.Substring(7), NumberStyles.Float, CultureInfo.InvariantCulture, out double position))
                    {
                        // The flag stays set only while the preview script call is awaited; the
                        // messages this handler receives in that time are dropped.
                        _isSyncingScroll = true;
                        await SyncPreviewScroll(position);
                        _isSyncingScroll = false;
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Handles the preview page's scroll messages only and copies the fraction to the editor,
        /// under the same flag as the editor handler.
        /// </summary>
        private async void PreviewWebView_WebMessageReceived(object? sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            try
            {
                var message = e.TryGetWebMessageAsString();
                if (message.StartsWith("scroll:"))
                {
                    // Drops scroll events that the preview raises while its own scroll is being
                    // set from the editor.
                    if (_isSyncingScroll) return;
                    if (double.TryParse(message.Substring(7), NumberStyles.Float, CultureInfo.InvariantCulture, out double position))
                    {
                        _isSyncingScroll = true;
                        await SyncEditorScroll(position);
                        _isSyncingScroll = false;
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// A JSON string is also a valid JavaScript string literal, so He said "hi" followed by a
        /// newline becomes "He said \"hi\"\n", quotes included, and can be dropped into a script
        /// call as it is.
        /// </summary>
        private static string ToJsString(string value)
        {
            // Escapes the string for a JS literal and also escapes U+2028/U+2029 (line
            // separators) so they can't terminate the JS statement when injected as source.
            return System.Text.Json.JsonSerializer.Serialize(value);
        }

        /// <summary>
        /// Replaces the whole editor text; in the built-in editor page, setContent also clears the
        /// undo history and focuses the editor.
        /// </summary>
        private async void SetEditorContent(string content)
        {
            if (!_editorInitialized) return;

            // Use CoreWebView2.ExecuteScriptAsync for direct communication with WebView2
            await EditorWebView.CoreWebView2.ExecuteScriptAsync($"setContent({ToJsString(content)})");
        }

        /// <summary>
        /// Sends the Markdown to the preview page, which renders it to HTML, turns mermaid code
        /// blocks into diagrams and highlights other code blocks.
        /// </summary>
        private async void UpdatePreview(string content)
        {
            if (!_previewInitialized) return;

            // Use CoreWebView2.ExecuteScriptAsync for direct communication with WebView2
            await PreviewWebView.CoreWebView2.ExecuteScriptAsync($"updatePreview({ToJsString(content)})");
        }

        /// <summary>
        /// Pushes newly loaded text into both panes and the counter; if a page is not ready yet the
        /// call does nothing, and the navigation-completed handlers push the text once both pages
        /// have loaded.
        /// </summary>
        private void OnDocumentLoaded(object? sender, EventArgs e)
        {
            SetEditorContent(_viewModel.Content);
            UpdatePreview(_viewModel.Content);
            UpdateCharCount(_viewModel.Content.Length);
        }

        /// <summary>
        /// The position is a fraction of the scrollable range: with a preview 2700 px tall in a 700
        /// px view, 0.5 scrolls to 1000 px.
        /// </summary>
        private async System.Threading.Tasks.Task SyncPreviewScroll(double position)
        {
            if (!_previewInitialized) return;
            // Use CoreWebView2.ExecuteScriptAsync for direct communication with WebView2
            await PreviewWebView.CoreWebView2.ExecuteScriptAsync($"setScrollPosition({position.ToString(CultureInfo.InvariantCulture)})");
        }

        /// <summary>
        /// Same mapping for the editor: with content 1300 px tall in a 700 px view, 0.5 scrolls to
        /// 300 px.
        /// </summary>
        private async System.Threading.Tasks.Task SyncEditorScroll(double position)
        {
            if (!_editorInitialized) return;
            // Use CoreWebView2.ExecuteScriptAsync for direct communication with WebView2
            await EditorWebView.CoreWebView2.ExecuteScriptAsync($"setScrollPosition({position.ToString(CultureInfo.InvariantCulture)})");
        }

        private void UpdateCharCount(int count)
        {
            // N0 uses the current culture's group separators with no decimals, so 12345 shows as
            // "12,345 characters" under en-US.
            CharCountText.Text = $"{count:N0} characters";
        }

        /// <summary>
        /// Called both by ContentChanged and by IsModified changes, and reads the flag each time
        /// rather than trusting the event.
        /// </summary>
        private void OnContentChanged(object? sender, EventArgs e)
        {
            StatusText.Text = _viewModel.IsModified ? "Modified" : "Ready";
        }

        /// <summary>
        /// Prints from the preview page, so the output is the rendered document rather than the
        /// Markdown source; the built-in preview page carries print-only CSS for that.
        /// </summary>
        private async void OnPrintRequested(object? sender, EventArgs e)
        {
            if (!_previewInitialized) return;

            try
            {
                await PreviewWebView.CoreWebView2.ExecuteScriptAsync("window.print()");
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error printing: {ex.Message}", "Print Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void MainWindow_Closing(object? sender, System.ComponentModel.CancelEventArgs e)
        {
            // The view model decides whether closing may go on (for example after saving or
            // discarding changes); a false result cancels the close.
            e.Cancel = !_viewModel.SaveChangesBefore("closing");
        }

        private void Exit_Click(object? sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The edit commands run script in the editor page only when it has loaded; Undo and Redo
        /// call the editor object's own history.
        /// </summary>
        private async void Undo_Click(object? sender, RoutedEventArgs e)
        {
            if (_editorInitialized)
                await EditorWebView.CoreWebView2.ExecuteScriptAsync("editor.undo()");
        }

        private async void Redo_Click(object? sender, RoutedEventArgs e)
        {
            if (_editorInitialized)
                await EditorWebView.CoreWebView2.ExecuteScriptAsync("editor.redo()");
        }

        /// <summary>
        /// Cut, Copy and Paste use the browser's execCommand on the editor page, acting on whatever
        /// it has focused.
        /// </summary>
        private async void Cut_Click(object? sender, RoutedEventArgs e)
        {
            if (_editorInitialized)
                await EditorWebView.CoreWebView2.ExecuteScriptAsync("document.execCommand('cut')");
        }

        private async void Copy_Click(object? sender, RoutedEventArgs e)
        {
            if (_editorInitialized)
                await EditorWebView.CoreWebView2.ExecuteScriptAsync("document.execCommand('copy')");
        }

        private async void Paste_Click(object? sender, RoutedEventArgs e)
        {
            if (_editorInitialized)
                await EditorWebView.CoreWebView2.ExecuteScriptAsync("document.execCommand('paste')");
        }

        /// <summary>
        /// Select All goes through the editor's own command rather than the browser's, so it
        /// selects the editor text rather than the whole page.
        /// </summary>
        private async void SelectAll_Click(object? sender, RoutedEventArgs e)
        {
            if (_editorInitialized)
                await EditorWebView.CoreWebView2.ExecuteScriptAsync("editor.execCommand('selectAll')");
        }

        /// <summary>
        /// The three view modes set the grid column widths: a zero width hides a pane, and two star
        /// widths split the space evenly.
        /// </summary>
        private void ViewEditor_Click(object? sender, RoutedEventArgs e)
        {
            EditorColumn.Width = new GridLength(1, GridUnitType.Star);
            PreviewColumn.Width = new GridLength(0);
        }

        private void ViewPreview_Click(object? sender, RoutedEventArgs e)
        {
            EditorColumn.Width = new GridLength(0);
            PreviewColumn.Width = new GridLength(1, GridUnitType.Star);
        }

        private void ViewSplit_Click(object? sender, RoutedEventArgs e)
        {
            EditorColumn.Width = new GridLength(1, GridUnitType.Star);
            PreviewColumn.Width = new GridLength(1, GridUnitType.Star);
        }

        private void About_Click(object? sender, RoutedEventArgs e)
        {
            var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version?.ToString(3) ?? "1.0.0";
            MessageBox.Show(
                $"MISATOR MarkdownEditor for Windows\nVersion {version}\n\n" +
                "A Markdown editor with live preview and Mermaid diagram support.\n\n" +
                "© 2026 Raldano Inc.",
                "About MISATOR MarkdownEditor",
                MessageBoxButton.OK,
                MessageBoxImage.Information);
        }

        /// <summary>
        /// Each new window builds its own view model and WebView2 controls, and shares only the
        /// WebView2 data folder and the global theme.
        /// </summary>
        private void NewWindow_Click(object? sender, RoutedEventArgs e)
        {
            var newWindow = new MainWindow();
            newWindow.Show();
        }

        private void Website_Click(object? sender, RoutedEventArgs e)
        {
            try
            {
                // UseShellExecute is needed for an address to open in the default browser; without
                // it Process.Start looks for an executable of that name.
                Process.Start(new ProcessStartInfo("https://raldano.example/MisaTorMarkdownEditor/") { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Could not open website: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// The two theme handlers set the menu checks themselves, so that only one of the two items
        /// is ever checked.
        /// </summary>
        private void ThemeDark_Click(object? sender, RoutedEventArgs e)
        {
            ThemeManager.SetTheme(AppTheme.Dark);
            ThemeDarkMenuItem.IsChecked = true;
            ThemeLightMenuItem.IsChecked = false;
        }

        private void ThemeLight_Click(object? sender, RoutedEventArgs e)
        {
            ThemeManager.SetTheme(AppTheme.Light);
            ThemeDarkMenuItem.IsChecked = false;
            ThemeLightMenuItem.IsChecked = true;
        }

        private string GetDefaultEditorHtml()
        {
            // Built-in editor page used when no editor.html is found: a CodeMirror Markdown editor
            // whose changes are debounced by 150 ms and sent as "content:", and whose scrolls are
            // debounced by 50 ms and sent as "scroll:" with top divided by (height minus client
            // height). It defines setContent, setScrollPosition and setTheme for the C# side to
            // call.
            return @"<!DOCTYPE html>
<html>
<head>
    <meta charset=""UTF-8"">
    <meta name=""viewport"" content=""width=device-width, initial-scale=1.0"">
    <style>
        * { margin: 0; padding: 0; box-sizing: border-box; }
        html, body { height: 100%; overflow: hidden; transition: background 0.2s; }
        body.dark { background: #1E1E1E; }
        body.light { background: #FFFFFF; }
        .CodeMirror {
            height: 100vh !important;
            font-family: 'Cascadia Code', 'Fira Code', 'JetBrains Mono', Consolas, monospace;
            font-size: 14px;
            line-height: 1.5;
        }
    </style>
    <link rel=""stylesheet"" href=""https://cdnjs.cloudflare.com/ajax/libs/codemirror/5.65.16/codemirror.min.css"">
    <link rel=""stylesheet"" href=""https://cdnjs.cloudflare.com/ajax/libs/codemirror/5.65.16/theme/material-darker.min.css"">
    <script src=""https://cdnjs.cloudflare.com/ajax/libs/codemirror/5.65.16/codemirror.min.js""></script>
    <script src=""https://cdnjs.cloudflare.com/ajax/libs/codemirror/5.65.16/mode/markdown/markdown.min.js""></script>
    <script src=""https://cdnjs.cloudflare.com/ajax/libs/codemirror/5.65.16/addon/edit/continuelist.min.js""></script>
</head>
<body class=""dark"">
    <textarea id=""editor""></textarea>
    <script>
        var editor = CodeMirror.fromTextArea(document.getElementById('editor'), {
            mode: 'markdown',
            theme: 'material-darker',
            lineNumbers: true,
            lineWrapping: true,
            autofocus: true,
            inputStyle: 'contenteditable',
            spellcheck: false,
            extraKeys: {
                'Enter': 'newlineAndIndentContinueMarkdownList',
                'Tab': function(cm) { cm.replaceSelection('    ', 'end'); }
            }
        });

        function debounce(func, wait) {
            let timeout;
            return function(...args) {
                clearTimeout(timeout);
                timeout = setTimeout(() => func(...args), wait);
            };
        }

        const sendContent = debounce(function() {
            try { window.chrome.webview.postMessage('content:' + editor.getValue()); } catch(e) {}
        }, 150);

        editor.on('change', sendContent);

        editor.on('scroll', debounce(function() {
            var scrollInfo = editor.getScrollInfo();
            var maxScroll = scrollInfo.height - scrollInfo.clientHeight;
            if (maxScroll > 0) {
                var position = scrollInfo.top / maxScroll;
                try { window.chrome.webview.postMessage('scroll:' + position); } catch(e) {}
            }
        }, 50));

        function setContent(content) {
            editor.setValue(content);
            editor.clearHistory();
            editor.focus();
        }

        function setScrollPosition(position) {
            var scrollInfo = editor.getScrollInfo();
            var maxScroll = scrollInfo.height - scrollInfo.clientHeight;
            editor.scrollTo(null, position * maxScroll);
        }

        function setTheme(themeName) {
            editor.setOption('theme', themeName);
            document.body.className = themeName === 'material-darker' ? 'dark' : 'light';
        }

        function undo() { editor.undo(); }
        function redo() { editor.redo(); }

        // Focus editor on load
        setTimeout(function() { editor.focus(); }, 100);
    </script>
</body>
</html>";
        }

        private string GetDefaultPreviewHtml()
        {
            // Built-in preview page used when no preview.html is found: updatePreview parses
            // Markdown with marked, renders each mermaid code block to SVG in a detached div
            // before swapping it in, then runs highlight.js on the remaining code blocks. setTheme
            // swaps the body class and highlight stylesheet and re-initializes mermaid, which
            // affects only diagrams rendered after it.
            return @"<!DOCTYPE html>
<html>
<head>
    <meta charset=""UTF-8"">
    <style>
        * { margin: 0; padding: 0; box-sizing: border-box; }
        body {
            background: #1E1E1E;
            color: #D4D4D4;
            font-family: -apple-system, BlinkMacSystemFont, 'Segoe UI', Roboto, Oxygen, Ubuntu, sans-serif;
            font-size: 15px;
            line-height: 1.6;
            padding: 20px;
            overflow-y: auto;
        }
        h1, h2, h3, h4, h5, h6 { color: #E0E0E0; margin-top: 1.5em; margin-bottom: 0.5em; }
        h1 { font-size: 2em; border-bottom: 1px solid #3C3C3C; padding-bottom: 0.3em; }
        h2 { font-size: 1.5em; border-bottom: 1px solid #3C3C3C; padding-bottom: 0.3em; }
        a { color: #438BA8; }
        code { background: #2D2D2D; padding: 2px 6px; border-radius: 3px; font-family: 'Cascadia Code', Consolas, monospace; }
        pre { background: #2D2D2D; padding: 16px; border-radius: 6px; overflow-x: auto; margin: 1em 0; }
        pre code { padding: 0; background: none; }
        blockquote { border-left: 4px solid #438BA8; padding-left: 16px; margin: 1em 0; color: #9E9E9E; }
        table { border-collapse: collapse; width: 100%; margin: 1em 0; }
        th, td { border: 1px solid #3C3C3C; padding: 8px 12px; text-align: left; }
        th { background: #2D2D2D; }
        hr { border: none; border-top: 1px solid #3C3C3C; margin: 2em 0; }
        ul, ol { padding-left: 2em; }
        li { margin: 0.3em 0; }
        img { max-width: 100%; }
        .mermaid { background: #2D2D2D; padding: 16px; border-radius: 6px; margin: 1em 0; }
        body.light { background: #FFFFFF; color: #1E1E1E; }
        body.light h1, body.light h2, body.light h3, body.light h4, body.light h5, body.light h6 { color: #1E1E1E; }
        body.light code, body.light pre, body.light th, body.light .mermaid { background: #F5F5F5; }
        body.light pre code { background: none; }
        body.light h1, body.light h2, body.light th, body.light td, body.light hr { border-color: #E0E0E0; }
        @media print {
            body { background: white; color: black; }
            pre, code, .mermaid { background: #f5f5f5; }
            h1, h2, h3, h4, h5, h6 { color: black; }
        }
    </style>
    <link id=""hljs-theme"" rel=""stylesheet"" href=""https://cdnjs.cloudflare.com/ajax/libs/highlight.js/11.9.0/styles/github-dark.min.css"">
    <script src=""https://cdnjs.cloudflare.com/ajax/libs/marked/12.0.1/marked.min.js""></script>
    <script src=""https://cdnjs.cloudflare.com/ajax/libs/highlight.js/11.9.0/highlight.min.js""></script>
    <script src=""https://cdnjs.cloudflare.com/ajax/libs/mermaid/10.9.0/mermaid.min.js""></script>
</head>
<body>
    <div id=""preview""></div>
    <script>
        mermaid.initialize({ startOnLoad: false, theme: 'dark' });

        async function updatePreview(content) {
            const preview = document.getElementById('preview');
            const html = marked.parse(content);

            // Create temp div to process mermaid
            const tempDiv = document.createElement('div');
            tempDiv.innerHTML = html;

            // Find and render mermaid diagrams
            const mermaidBlocks = tempDiv.querySelectorAll('pre code.language-mermaid');
            for (let i = 0; i < mermaidBlocks.length; i++) {
                const code = mermaidBlocks[i].textContent;
                const pre = mermaidBlocks[i].parentElement;
                try {
                    const { svg } = await mermaid.render('mermaid-' + i, code);
                    const div = document.createElement('div');
                    div.className = 'mermaid';
                    div.innerHTML = svg;
                    pre.replaceWith(div);
                } catch (e) {
                    console.error('Mermaid error:', e);
                }
            }

            preview.innerHTML = tempDiv.innerHTML;

            // Apply syntax highlighting
            preview.querySelectorAll('pre code:not(.language-mermaid)').forEach(block => {
                hljs.highlightElement(block);
            });
        }

        window.addEventListener('scroll', function() {
            var position = window.scrollY / (document.body.scrollHeight - window.innerHeight);
            window.chrome.webview.postMessage('scroll:' + position);
        });

        function setScrollPosition(position) {
            var top = position * (document.body.scrollHeight - window.innerHeight);
            window.scrollTo(0, top);
        }

        function setTheme(isDark, mermaidTheme, highlightTheme) {
            document.body.className = isDark ? 'dark' : 'light';
            document.getElementById('hljs-theme').href = 'https://cdnjs.cloudflare.com/ajax/libs/highlight.js/11.9.0/styles/' + highlightTheme + '.min.css';
            mermaid.initialize({ startOnLoad: false, theme: mermaidTheme });
        }
    </script>
</body>
</html>";
        }

        /// <summary>
        /// Minimal command that forwards Execute to the given delegate; used here only for the
        /// new-window key binding.
        /// </summary>
        private class RelayCommand : ICommand
        {
            private readonly Action<object?> _execute;

            public RelayCommand(Action<object?> execute)
            {
                _execute = execute;
            }

            /// <summary>
            /// Never raised, because CanExecute does not change.
            /// </summary>
            public event EventHandler? CanExecuteChanged;

            /// <summary>
            /// Always true, so a control bound to this command is never disabled.
            /// </summary>
            public bool CanExecute(object? parameter)
            {
                return true;
            }

            public void Execute(object? parameter)
            {
                _execute(parameter);
            }
        }
    }
}

/*
 * Holds the state of the open document: its text, file path, title, modified flag and scroll
 * positions. It also exposes commands for new, open, save, save-as, HTML export and print. Any
 * change to Content marks the document modified and raises ContentChanged, so New and Open reset
 * the flag afterwards and then raise DocumentLoaded for listeners to refresh. SaveDocument hands
 * over to SaveDocumentAs when there is no path, and SaveChangesBefore reads IsModified after
 * saving to learn whether the save worked. Editor scroll changes are copied to the preview
 * position under the IsSyncingScroll guard, and Print only raises PrintRequested.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Markdig;
using Markdig.Renderers;
using Markdig.Renderers.Html;
using MarkMermaid.Models;
using MarkMermaid.Services;
using Microsoft.Win32;
using System;
using System.IO;
using System.Net;

namespace MarkMermaid.ViewModels;

public partial class DocumentViewModel : ObservableObject
{
    /// <summary>
    /// Initialising the backing field skips the generated setter, so OnContentChanged does not run
    /// and the sample starts with IsModified false.
    /// </summary>
    [ObservableProperty]
    private string _content = MarkdownDocument.SampleContent;

    /// <summary>
    /// WindowTitle is computed, so changes to Title, and to IsModified below, must also raise a
    /// notification for WindowTitle.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(WindowTitle))]
    private string _title = "Untitled";

    [ObservableProperty]
    private string? _currentFilePath;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(WindowTitle))]
    private bool _isModified;

    [ObservableProperty]
    private double _editorScrollPosition;

    [ObservableProperty]
    private double _previewScrollPosition;

    [ObservableProperty]
    private bool _isSyncingScroll;

    public event EventHandler? ContentChanged;
    public event EventHandler? DocumentLoaded;
    public event EventHandler? ScrollPositionChanged;
    public event EventHandler? PrintRequested;

    /// <summary>
    /// Asks whether to save unsaved edits before New, Open or closing the window discards them;
    /// false means stop, because the user cancelled or the save did not happen.
    /// </summary>
    public bool SaveChangesBefore(string action)
    {
        if (IsModified)
        {
            var result = System.Windows.MessageBox.Show(
                $"Do you want to save changes before {action}?",
                "MISATOR MarkdownEditor",
                System.Windows.MessageBoxButton.YesNoCancel,
                System.Windows.MessageBoxImage.Question);

            if (result == System.Windows.MessageBoxResult.Yes)
            {
                // SaveDocument reports failure only by leaving IsModified true, for example when
                // the save-as dialog is cancelled or the write throws; in that case the caller
                // stops so the unsaved text is kept.
                SaveDocument();
                if (IsModified)
                    return false;
            }
            else if (result == System.Windows.MessageBoxResult.Cancel)
                return false;
        }
        return true;
    }

    [RelayCommand]
    private void NewDocument()
    {
        if (!SaveChangesBefore("creating a new document"))
            return;

        // Assigning Content runs OnContentChanged, which sets IsModified to true, so the flag must
        // be cleared after this line, not before it.
        Content = "";
        Title = "Untitled";
        CurrentFilePath = null;
        IsModified = false;
        DocumentLoaded?.Invoke(this, EventArgs.Empty);
    }

    [RelayCommand]
    private void OpenDocument()
    {
        if (!SaveChangesBefore("opening another document"))
            return;

        var dialog = new OpenFileDialog
        {
            Filter = "Markdown Files (*.md;*.markdown)|*.md;*.markdown|Text Files (*.txt)|*.txt|All Files (*.*)|*.*",
            Title = "Open Markdown File"
        };

        if (dialog.ShowDialog() == true)
        {
            try
            {
                // The file is read in full before any property changes, so a read exception leaves
                // the current document untouched; IsModified is cleared afterwards for the same
                // reason as in NewDocument.
                Content = File.ReadAllText(dialog.FileName);
                CurrentFilePath = dialog.FileName;
                Title = Path.GetFileName(dialog.FileName);
                IsModified = false;
                DocumentLoaded?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show($"Error opening file: {ex.Message}", "Error",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }
    }

    [RelayCommand]
    private void SaveDocument()
    {
        // A document that was never saved has no path, so Save behaves as Save As; cancelling that
        // dialog leaves IsModified set.
        if (string.IsNullOrEmpty(CurrentFilePath))
        {
            SaveDocumentAs();
            return;
        }

        try
        {
            File.WriteAllText(CurrentFilePath, Content);
            IsModified = false;
        }
        catch (Exception ex)
        {
            System.Windows.MessageBox.Show($"Error saving file: {ex.Message}", "Error",
                System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
        }
    }

    [RelayCommand]
    private void SaveDocumentAs()
    {
        var dialog = new SaveFileDialog
        {
            Filter = "Markdown Files (*.md)|*.md|Text Files (*.txt)|*.txt|All Files (*.*)|*.*",
            Title = "Save Markdown File",
            DefaultExt = ".md",
            FileName = Title.EndsWith(".md") ? Title : Title + ".md"
        };

        if (dialog.ShowDialog() == true)
        {
            try
            {
                File.WriteAllText(dialog.FileName, Content);
                // After the write succeeds, the document adopts the chosen path, so later plain
                // saves go to that file.
                CurrentFilePath = dialog.FileName;
                Title = Path.GetFileName(dialog.FileName);
                IsModified = false;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show($"Error saving file: {ex.Message}", "Error",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }
    }

    [RelayCommand]
    private void ExportHtml()
    {
        var dialog = new SaveFileDialog
        {
            Filter = "HTML Files (*.html)|*.html",
            Title = "Export as HTML",
            DefaultExt = ".html",
            FileName = Title.Replace(".md", ".html")
        };

        if (dialog.ShowDialog() == true)
        {
            try
            {
                File.WriteAllText(dialog.FileName, BuildExportHtml());
                System.Windows.MessageBox.Show("HTML export completed!", "Export",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show($"Error exporting file: {ex.Message}", "Error",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }
    }

    /// <summary>
    /// One standalone page of Content in the current theme's colours. The advanced extensions give
    /// tables and turn ```mermaid blocks into div.mermaid, which mermaid renders on load; the
    /// scripts come from the same CDN versions as the preview page.
    /// </summary>
    private string BuildExportHtml()
    {
        var pipeline = new MarkdownPipelineBuilder().UseAdvancedExtensions().Build();
        var body = new StringWriter();
        var renderer = new HtmlRenderer(body);
        pipeline.Setup(renderer);
        // The diagram extension writes mermaid blocks as <pre class="mermaid">; the preview uses a div.
        var codeBlocks = renderer.ObjectRenderers.FindExact<CodeBlockRenderer>()!;
        codeBlocks.BlockMapping.Remove("mermaid");
        codeBlocks.BlocksAsDiv.Add("mermaid");
        renderer.Render(Markdown.Parse(Content, pipeline));
        var bg = ThemeManager.GetPreviewBackgroundColor();
        var text = ThemeManager.GetPreviewTextColor();
        var code = ThemeManager.GetPreviewCodeBackground();
        var border = ThemeManager.GetPreviewBorderColor();
        return $$"""
            <!DOCTYPE html>
            <html>
            <head>
                <meta charset="UTF-8">
                <title>{{WebUtility.HtmlEncode(Title)}}</title>
                <style>
                    body { background: {{bg}}; color: {{text}}; font-family: -apple-system, BlinkMacSystemFont, 'Segoe UI', Roboto, sans-serif; font-size: 15px; line-height: 1.6; padding: 20px; }
                    h1, h2 { border-bottom: 1px solid {{border}}; padding-bottom: 0.3em; }
                    a { color: #438BA8; }
                    code { background: {{code}}; padding: 2px 6px; border-radius: 3px; font-family: 'Cascadia Code', Consolas, monospace; }
                    pre { background: {{code}}; padding: 16px; border-radius: 6px; overflow-x: auto; }
                    pre code { padding: 0; background: none; }
                    blockquote { border-left: 4px solid #438BA8; padding-left: 16px; margin: 1em 0; color: #9E9E9E; }
                    table { border-collapse: collapse; width: 100%; }
                    th, td { border: 1px solid {{border}}; padding: 8px 12px; text-align: left; }
                    th { background: {{code}}; }
                    hr { border: none; border-top: 1px solid {{border}}; }
                    img { max-width: 100%; }
                    .mermaid { background: {{code}}; padding: 16px; border-radius: 6px; }
                </style>
                <link rel="stylesheet" href="https://cdnjs.cloudflare.com/ajax/libs/highlight.js/11.9.0/styles/{{ThemeManager.GetHighlightTheme()}}.min.css">
                <script src="https://cdnjs.cloudflare.com/ajax/libs/highlight.js/11.9.0/highlight.min.js"></script>
                <script src="https://cdnjs.cloudflare.com/ajax/libs/mermaid/10.9.0/mermaid.min.js"></script>
            </head>
            <body>
            {{body}}
            <script>
                mermaid.initialize({ startOnLoad: true, theme: '{{ThemeManager.GetMermaidTheme()}}' });
                hljs.highlightAll();
            </script>
            </body>
            </html>
            """;
    }

    [RelayCommand]
    private void Print()
    {
        // The view does the printing; if nothing is subscribed, nothing happens.
        PrintRequested?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// A modified document gets a leading dot, so "a.md" is shown as "● a.md - …" until it is
    /// saved.
    /// </summary>
    public string WindowTitle => IsModified ? $"● {Title} - MISATOR MarkdownEditor" : $"{Title} - MISATOR MarkdownEditor";

    /// <summary>
    /// Runs only when the value actually changes, including programmatic loads, which is why
    /// loading code resets IsModified afterwards.
    /// </summary>
    partial void OnContentChanged(string value)
    {
        IsModified = true;
        ContentChanged?.Invoke(this, EventArgs.Empty);
    }

    partial void OnEditorScrollPositionChanged(double value)
    {
        if (!IsSyncingScroll)
        {
            // The flag is set before the preview position is written, so a handler that pushes a
            // position back into EditorScrollPosition does not start another sync cycle; preview
            // changes are not copied back to the editor here.
            IsSyncingScroll = true;
            PreviewScrollPosition = value;
            ScrollPositionChanged?.Invoke(this, EventArgs.Empty);
            IsSyncingScroll = false;
        }
    }
}

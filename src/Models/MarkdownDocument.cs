/*
 * Supplies the Markdown text that a new view model shows before any file is opened. It covers
 * headings, inline formatting, nested lists, a fenced C# block, tables, a blockquote, horizontal
 * rules and five fenced mermaid diagrams.
 */
using System;

namespace MarkMermaid.Models;

public static class MarkdownDocument
{
    /// <summary>
    /// In this verbatim literal each doubled quote produces a single quote character, so the C#
    /// sample and the pie labels show normal quotes. Line breaks and leading spaces are part of the
    /// string, which matters for the nested list item and the diagram bodies. The text is also what
    /// the view model compares against when content changes.
    /// </summary>
    public static string SampleContent => @"# Welcome to MISATOR MarkdownEditor

A Markdown editor with **live preview** and **Mermaid diagram** support.

## Features

- Real-time preview
- Mermaid diagram support
- Syntax highlighting for code blocks
- Open and save .md, .markdown and .txt files
- Print, or save as PDF with Microsoft Print to PDF

## Markdown Examples

### Text Formatting

**Bold text**, *italic text*, ~~strikethrough~~, and `inline code`.

### Lists

1. First item
2. Second item
3. Third item

- Unordered item
- Another item
  - Nested item

### Code Block

```csharp
public class Note
{
    public string Content { get; set; }

    public void Render()
    {
        Console.WriteLine(""Hello, Markdown!"");
    }
}
```

### Table

| Feature | What it does |
|---------|--------------|
| Editor | Line numbers, Markdown highlighting, list continuation |
| Preview | GitHub Flavored Markdown, updated as you type |
| Mermaid | Diagrams from `mermaid` code blocks |
| Print | Prints the preview |

### Blockquote

> ""The best way to predict the future is to create it.""
> - Peter Drucker

---

## Mermaid Diagrams

### Flowchart

```mermaid
graph TD
    A[Write Markdown] --> B{Preview}
    B -->|Looks good| C[Export]
    B -->|Need changes| A
    C --> D[Share]
```

### Sequence Diagram

```mermaid
sequenceDiagram
    participant U as User
    participant E as Editor
    participant P as Preview

    U->>E: Type Markdown
    E->>P: Update content
    P->>P: Render HTML
    P->>U: Show preview
```

### Class Diagram

```mermaid
classDiagram
    class Document {
        +String content
        +String title
        +save()
        +load()
    }
    class Editor {
        +Document doc
        +render()
        +highlight()
    }
    class Preview {
        +String html
        +update()
        +print()
    }
    Document <|-- Editor
    Document <|-- Preview
```

### Pie Chart

```mermaid
pie title Development Time
    ""UI Design"" : 25
    ""Core Logic"" : 35
    ""Testing"" : 20
    ""Documentation"" : 20
```

### State Diagram

```mermaid
stateDiagram-v2
    [*] --> Editing
    Editing --> Previewing: Toggle Preview
    Previewing --> Editing: Toggle Editor
    Editing --> Saving: Ctrl+S
    Saving --> Editing: Complete
    Editing --> Printing: Ctrl+P
    Printing --> Editing: Complete
    Editing --> [*]: Close
```

---

## Keyboard Shortcuts

| Action | Shortcut |
|--------|----------|
| New Document | Ctrl + N |
| Open File | Ctrl + O |
| Save | Ctrl + S |
| Print | Ctrl + P |

---

*Made with love by MISATOR*
";
}

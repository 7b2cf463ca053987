/*
 * Renders one help block. When the DataContext changes, it collapses all five block panels and
 * shows the one matching the block's kind, filling in its text. Paragraph, bullet and numbered
 * text go through HelpTextFormatter, while headings and notes are set as plain text.
 */
using System.Windows;
using System.Windows.Controls;
using WindowThis.Services.Help;

namespace WindowThis.Controls;

public partial class HelpBlockControl : UserControl
{
    public HelpBlockControl()
    {
        InitializeComponent();
        // Display refreshes only when the DataContext changes, so later edits to the same
        // HelpBlock's fields do not appear.
        DataContextChanged += (_, _) => UpdateDisplay();
    }

    private void UpdateDisplay()
    {
        // Collapsing everything first ensures only one panel is visible after a kind change.
        HideAll();

        // A null or non-HelpBlock context leaves every panel collapsed.
        if (DataContext is not HelpBlock block) return;

        switch (block.Kind)
        {
            case HelpBlockKind.Paragraph:
                ParagraphBlock.Visibility = Visibility.Visible;
                HelpTextFormatter.Apply(ParagraphBlock, block.Text);
                break;
            case HelpBlockKind.Heading:
                HeadingBlock.Visibility = Visibility.Visible;
                HeadingBlock.Text = block.Text;
                break;
            case HelpBlockKind.Bullet:
                BulletBlock.Visibility = Visibility.Visible;
                HelpTextFormatter.Apply(BulletText, block.Text);
                break;
            case HelpBlockKind.Numbered:
                NumberedBlock.Visibility = Visibility.Visible;
                HelpTextFormatter.Apply(NumberedText, block.Text);
                // A missing number shows an empty step label.
                StepNumber.Text = block.Number?.ToString() ?? "";
                break;
            case HelpBlockKind.Note:
                NoteBlock.Visibility = Visibility.Visible;
                NoteText.Text = block.Text;
                break;
        }
    }

    private void HideAll()
    {
        ParagraphBlock.Visibility = Visibility.Collapsed;
        HeadingBlock.Visibility = Visibility.Collapsed;
        BulletBlock.Visibility = Visibility.Collapsed;
        NumberedBlock.Visibility = Visibility.Collapsed;
        NoteBlock.Visibility = Visibility.Collapsed;
    }
}

/*
 * Lays out the plug-in's dialogs as one column of caption-and-control rows above a bar with OK and
 * Cancel. Subclasses call AddField from their constructors, so a base class's fields come before a
 * derived one's unless the derived one passes first. The two buttons close the dialog with their
 * DialogResult, and Enter and Escape press them.
 */
using System.Drawing;
using System.Windows.Forms;

namespace LorviZa
{
    /// <summary>
    /// Base of the plug-in's dialogs: a column of labelled fields above OK and Cancel.
    /// </summary>
    public class EvveTixDialog : Form
    {
        private readonly TableLayoutPanel fields = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, Padding = new Padding(8) };

        public EvveTixDialog(string title)
        {
            var buttonOK = new Button { Name = "buttonOK", Text = "OK", DialogResult = DialogResult.OK };
            var buttonCancel = new Button { Name = "buttonCancel", Text = "Cancel", DialogResult = DialogResult.Cancel };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 40, FlowDirection = FlowDirection.RightToLeft };
            // The right-to-left flow puts the first control added rightmost, so Cancel sits at the
            // right with OK to its left.
            buttons.Controls.Add(buttonCancel);
            buttons.Controls.Add(buttonOK);
            // The Fill-docked table goes in before the Bottom-docked bar, so the bar claims its
            // strip and the table fills only the rest; the other order lets the table run under
            // the buttons.
            Controls.Add(fields);
            Controls.Add(buttons);

            this.Text = title;
            this.AcceptButton = buttonOK;
            this.CancelButton = buttonCancel;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterParent;
            this.MinimizeBox = false;
            this.MaximizeBox = false;
            this.ClientSize = new Size(420, 300);
        }

        /// <summary>Adds a label and its control, below the others or, when first is set, above them.</summary>
        protected T AddField<T>(string label, T control, bool first = false) where T : Control
        {
            var caption = new Label { Text = label, AutoSize = true };
            control.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            fields.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            fields.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            fields.Controls.Add(caption);
            fields.Controls.Add(control);
            if (first)
            {
                // In the one-column table, child indexes 0 and 1 are the first two rows, so the
                // caption and control move above every field added earlier.
                fields.Controls.SetChildIndex(caption, 0);
                fields.Controls.SetChildIndex(control, 1);
            }
            return control;
        }
    }
}

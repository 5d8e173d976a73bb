// Stand-in for Microsoft's WebView2 WinForms control: not the real control, which needs Windows and the
// Edge runtime. It shows the address it would display, lets the user go to another address (as signing
// in inside the page would) by typing it and pressing Enter, and shows a file dropped on it.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.Web.WebView2.WinForms
{
    public class WebView2 : Control, ISupportInitialize
    {
        private readonly TextBox address = new TextBox { Name = "address", Dock = DockStyle.Top };
        private readonly Label page = new Label { Name = "page", Dock = DockStyle.Fill, AllowDrop = true };
        private Uri source;

        public WebView2()
        {
            Controls.Add(page);
            Controls.Add(address);
            address.KeyDown += (sender, e) =>
            {
                if (e.KeyCode == Keys.Enter && Uri.TryCreate(address.Text, UriKind.Absolute, out Uri uri))
                    Source = uri;
            };
            page.DragEnter += (sender, e) => OnDragEnter(e);
            page.DragDrop += (sender, e) => OnDragDrop(e);
        }

        public bool AllowExternalDrop
        {
            get => AllowDrop;
            set => AllowDrop = value;
        }

        public object CreationProperties { get; set; }

        public Color DefaultBackgroundColor
        {
            get => page.BackColor;
            set => page.BackColor = value;
        }

        public double ZoomFactor
        {
            get => page.Font.Size / Control.DefaultFont.Size;
            set => page.Font = new Font(Control.DefaultFont.FontFamily, (float)(Control.DefaultFont.Size * value));
        }

        public Uri Source
        {
            get => source;
            set
            {
                source = value;
                address.Text = value?.AbsoluteUri;
                page.Text = "Page: " + value;
            }
        }

        public void BeginInit() => SuspendLayout();

        public void EndInit() => ResumeLayout();

        protected override void OnDragEnter(DragEventArgs e)
        {
            e.Effect = AllowExternalDrop && e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
            base.OnDragEnter(e);
        }

        protected override void OnDragDrop(DragEventArgs e)
        {
            page.Text = "Page: " + source + "\r\nDropped file: " + string.Join(", ", (string[])e.Data.GetData(DataFormats.FileDrop));
            base.OnDragDrop(e);
        }
    }
}

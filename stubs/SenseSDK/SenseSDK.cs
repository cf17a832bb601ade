// Stand-in for the StedySoft SenseSDK touch UI library of Windows Mobile: plain WinForms controls,
// written from what WMClient calls, so that the client builds and runs on the desktop under Mono.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

[assembly: InternalsVisibleTo("WMClient.Tests")]

namespace StedySoft.SenseSDK
{
    public enum ItemStatus { Checked, Unchecked }

    public enum SenseMessageBoxButtons { OK, YesNo }

    /// <summary>
    /// Code that imports only StedySoft.SenseSDK names the API classes as SenseAPIs.X; they are the
    /// classes of the namespace StedySoft.SenseSDK.DrawingCE.SenseAPIs under that second name.
    /// </summary>
    public class SenseAPIs
    {
        public class SenseMessageBox : DrawingCE.SenseAPIs.SenseMessageBox { }

        public class SenseFont : DrawingCE.SenseAPIs.SenseFont { }
    }

    /// <summary>Title bar: its Text on a dark strip, repainted when the Text changes.</summary>
    public class SenseHeaderControl : Label
    {
        public SenseHeaderControl()
        {
            BackColor = Color.FromArgb(45, 45, 45);
            ForeColor = Color.White;
            Font = new Font(FontFamily.GenericSansSerif, 10F, FontStyle.Bold);
            TextAlign = ContentAlignment.MiddleLeft;
        }
    }

    public class SenseButtonControl : Button { }

    public class SenseTextboxControl : TextBox { }

    /// <summary>Numeric field that shows its value, not a Text set on it.</summary>
    public class SenseNumericControl : NumericUpDown
    {
        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            UpdateEditText();
        }
    }

    public class SenseCheckboxControl : CheckBox
    {
        public SenseCheckboxControl()
        {
            AutoCheck = false;
        }

        public ItemStatus Status
        {
            get { return Checked ? ItemStatus.Checked : ItemStatus.Unchecked; }
            set { Checked = value == ItemStatus.Checked; }
        }

        // Click is raised while Status still holds the old value; then it flips.
        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            Checked = !Checked;
        }
    }

    /// <summary>Progress bar that takes any value and draws it clamped to 0..100.</summary>
    public class SenseTrackbarControl : Control
    {
        private int value;

        public int Value
        {
            get { return value; }
            set { this.value = value; Invalidate(); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            int w = Math.Max(0, Math.Min(100, value)) * (Width - 2) / 100;
            e.Graphics.DrawRectangle(Pens.Gray, 0, 0, Width - 1, Height - 1);
            e.Graphics.FillRectangle(Brushes.SteelBlue, 1, 1, w, Height - 2);
        }
    }

    /// <summary>An entry of SenseListControl: drawn by the list, not a control of its own.</summary>
    public abstract class SenseListItem
    {
        public delegate void ClickEventHandler(object Sender);

        public event ClickEventHandler OnClick;

        public string Name = "";
        public int Height;
        public bool ShowSeparator;

        internal void Click()
        {
            if (OnClick != null) { OnClick(this); }
        }

        internal abstract void Draw(Graphics g, Rectangle r, Font font);
    }

    public class SensePanelItem : SenseListItem
    {
        public bool ButtonAnimation;
        public Image Thumbnail;
        public string PrimaryText = "";
        public string SecondaryText = "";
        public DrawingCE.SenseAPIs.SenseFont.PanelTextAlignment PrimaryTextAlignment;
        public DrawingCE.SenseAPIs.SenseFont.PanelTextAlignment SecondaryTextAlignment;
        public DrawingCE.SenseAPIs.SenseFont.PanelTextLineHeight PrimaryTextLineHeight;

        public SensePanelItem()
        {
            Height = 40;
        }

        internal override void Draw(Graphics g, Rectangle r, Font font)
        {
            int x = r.X + 2;
            if (Thumbnail != null)
            {
                g.DrawImage(Thumbnail, x, r.Y + 2, r.Height - 4, r.Height - 4);
                x += r.Height;
            }
            Rectangle t = new Rectangle(x, r.Y, r.Right - x, r.Height);
            bool both = !string.IsNullOrEmpty(PrimaryText) && !string.IsNullOrEmpty(SecondaryText);
            Rectangle top = both ? new Rectangle(t.X, t.Y, t.Width, t.Height / 2) : t;
            Rectangle bottom = both ? new Rectangle(t.X, top.Bottom, t.Width, t.Height - top.Height) : t;
            if (!string.IsNullOrEmpty(PrimaryText))
            {
                using (Font bold = new Font(font, FontStyle.Bold))
                    g.DrawString(PrimaryText, bold, Brushes.Black, top, Format(PrimaryTextAlignment));
            }
            if (!string.IsNullOrEmpty(SecondaryText))
            {
                g.DrawString(SecondaryText, font, Brushes.DimGray, bottom, Format(SecondaryTextAlignment));
            }
        }

        private static StringFormat Format(DrawingCE.SenseAPIs.SenseFont.PanelTextAlignment a)
        {
            StringFormat f = new StringFormat();
            f.Alignment = a == DrawingCE.SenseAPIs.SenseFont.PanelTextAlignment.Center ? StringAlignment.Center : StringAlignment.Near;
            f.LineAlignment = StringAlignment.Center;
            return f;
        }
    }

    public class SensePanelButtonItem : SenseListItem
    {
        public string Text = "";

        public SensePanelButtonItem()
        {
            Height = 32;
        }

        internal override void Draw(Graphics g, Rectangle r, Font font)
        {
            Rectangle b = Rectangle.Inflate(r, -4, -3);
            g.FillRectangle(Brushes.Gainsboro, b);
            g.DrawRectangle(Pens.Gray, b);
            StringFormat f = new StringFormat();
            f.Alignment = StringAlignment.Center;
            f.LineAlignment = StringAlignment.Center;
            g.DrawString(Text, font, Brushes.Black, b, f);
        }
    }

    /// <summary>
    /// Scrolling list that draws its items; a click raises the clicked item's OnClick with the item
    /// as sender, then repaints.
    /// </summary>
    public class SenseListControl : ScrollableControl
    {
        internal readonly List<SenseListItem> Items = new List<SenseListItem>();

        // Tuning of the touch scrolling, set by the designer; the desktop list scrolls with a scroll bar.
        public SenseListItem FocusedItem;
        public bool IsSecondaryScrollType;
        public bool ShowScrollIndicator;
        public int MinimumMovement;
        public int ThreadSleep;
        public int TopIndex;
        public float Springback;
        public float Velocity;

        public SenseListControl()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
            AutoScroll = true;
            BackColor = Color.White;
        }

        public void AddItem(SensePanelItem Item)
        {
            Items.Add(Item);
            Relayout();
        }

        public void AddItem(SensePanelButtonItem Item)
        {
            Items.Add(Item);
            Relayout();
        }

        public void RemoveItem(string Name)
        {
            int i = Items.FindIndex(delegate(SenseListItem it) { return it.Name == Name; });
            if (i >= 0) { Items.RemoveAt(i); }
            Relayout();
        }

        public void Clear()
        {
            Items.Clear();
            Relayout();
        }

        private void Relayout()
        {
            int h = 0;
            foreach (SenseListItem it in Items) { h += it.Height; }
            AutoScrollMinSize = new Size(0, h);
            Invalidate();
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            int y = e.Y - AutoScrollPosition.Y;
            foreach (SenseListItem it in Items)
            {
                if (y >= 0 && y < it.Height)
                {
                    it.Click();
                    Invalidate();
                    return;
                }
                y -= it.Height;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            int y = AutoScrollPosition.Y;
            foreach (SenseListItem it in Items)
            {
                Rectangle r = new Rectangle(0, y, ClientSize.Width, it.Height);
                if (r.IntersectsWith(e.ClipRectangle))
                {
                    it.Draw(e.Graphics, r, Font);
                    if (it.ShowSeparator) { e.Graphics.DrawLine(Pens.LightGray, 0, r.Bottom - 1, r.Right, r.Bottom - 1); }
                }
                y += it.Height;
            }
        }
    }
}

namespace StedySoft.SenseSDK.DrawingCE.SenseAPIs
{
    public class SenseMessageBox
    {
        public static DialogResult Show(string Text, string Caption, SenseMessageBoxButtons Buttons)
        {
            return MessageBox.Show(Text, Caption, Buttons == SenseMessageBoxButtons.YesNo ? MessageBoxButtons.YesNo : MessageBoxButtons.OK);
        }
    }

    public class SenseFont
    {
        // Left and Single are what an item has until the caller sets another value.
        public enum PanelTextAlignment { Left, Center }

        public enum PanelTextLineHeight { Single, DoubleSpace, Half }
    }
}

// Stand-in for the SenseSDK panel items (labels, header bands, more items, buttons, text boxes,
// combo boxes, date and time pickers, check boxes and numeric items) of the closed SenseSDK for
// Windows Mobile. Each item draws itself in a SenseListControl, with its label and value and a
// separator line under it when ShowSeparator is set; a disabled item is grey and takes no input.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace StedySoft.SenseSDK
{
    public enum ItemStatus
    {
        On,
        Off
    }

    /// <summary>The common part of the panel items: the item contract, focus, and the drawing frame.</summary>
    public abstract class SensePanelBase : SenseListControl.ISenseListItem
    {
        protected const int Margin = 8;

        protected static readonly Font LabelFont = new Font(FontFamily.GenericSansSerif, 8f);
        protected static readonly Font ValueFont = new Font(FontFamily.GenericSansSerif, 10f);

        private bool enabled = true;
        private bool focused;

        public event SenseListControl.RequestActionHandler RequestAction;
        public event SenseListControl.RequestParentHandler RequestParent;

        protected SensePanelBase()
        {
            Height = 50;
            Name = string.Empty;
            Visible = true;
        }

        /// <summary>The list that shows the item, for editing, menus and dialogs.</summary>
        internal SenseListControl Owner { get; set; }

        public List<SenseListControl.ISenseListItem> Children { get; set; }

        public Rectangle ClientRectangle { get; set; }

        public int Height { get; set; }

        public int Index { get; set; }

        public string Name { get; set; }

        public object Tag { get; set; }

        public bool Visible { get; set; }

        public int Width { get; set; }

        public bool ShowSeparator { get; set; }

        public bool Enabled
        {
            get { return enabled; }
            set
            {
                enabled = value;
                Invalidate();
            }
        }

        protected Brush TextBrush
        {
            get { return enabled ? Brushes.Black : Brushes.Gray; }
        }

        protected Brush LabelBrush
        {
            get { return enabled ? Brushes.DimGray : Brushes.Silver; }
        }

        public void OnGotFocus(int x, int y)
        {
            focused = true;
            Invalidate();
        }

        public void OnLostFocus(int x, int y)
        {
            focused = false;
            Invalidate();
        }

        public void OnHandleCreated()
        {
        }

        public void OnHandleDisposed()
        {
        }

        public void OnMouseDown(int x, int y, ref bool cancel)
        {
        }

        public void OnMouseMove(int x, int y)
        {
        }

        public void OnMouseUp(int x, int y)
        {
        }

        public virtual void OnResize()
        {
        }

        public void OnRender(Graphics g)
        {
            Rectangle r = ClientRectangle;
            if (focused)
            {
                using (Brush brush = new SolidBrush(Color.FromArgb(210, 225, 245)))
                    g.FillRectangle(brush, r);
            }
            Render(g, r);
            if (ShowSeparator)
                g.DrawLine(Pens.LightGray, r.Left, r.Bottom - 1, r.Right, r.Bottom - 1);
        }

        /// <summary>Draws the item's own contents into its rectangle.</summary>
        protected abstract void Render(Graphics g, Rectangle r);

        /// <summary>A tap, or Enter, on the item at a point in list coordinates.</summary>
        internal virtual void Activate(Point point)
        {
        }

        /// <summary>Left (-1) or Right (+1) on the focused item.</summary>
        internal virtual void Step(int step)
        {
        }

        /// <summary>Asks the list to repaint the item.</summary>
        protected void Invalidate()
        {
            if (RequestAction != null)
                RequestAction(this, new SenseListControl.RequestActionEventArgs("INVALIDATE"));
        }

        /// <summary>A small label on the first line and a value on the second.</summary>
        protected void DrawLabelAndValue(Graphics g, Rectangle r, string label, string value, int rightSpace)
        {
            var labelArea = new RectangleF(r.Left + Margin, r.Top + 3, r.Width - 2 * Margin - rightSpace, 16);
            var valueArea = new RectangleF(r.Left + Margin, r.Top + 20, r.Width - 2 * Margin - rightSpace, r.Height - 22);
            using (var format = new StringFormat { Trimming = StringTrimming.EllipsisCharacter })
            {
                g.DrawString(label ?? string.Empty, LabelFont, LabelBrush, labelArea, format);
                g.DrawString(value ?? string.Empty, ValueFont, TextBrush, valueArea, format);
            }
        }

        /// <summary>The value area where a text box item is edited.</summary>
        protected Rectangle ValueArea(Rectangle r)
        {
            return new Rectangle(r.Left + Margin, r.Top + 18, r.Width - 2 * Margin, r.Height - 22);
        }
    }

    /// <summary>A plain item: Name as its label, PrimaryText as its value and SecondaryText beside it.</summary>
    public class SensePanelItem : SensePanelBase
    {
        private string primaryText = string.Empty;
        private string secondaryText = string.Empty;

        public string PrimaryText
        {
            get { return primaryText; }
            set { primaryText = value; Invalidate(); }
        }

        public string SecondaryText
        {
            get { return secondaryText; }
            set { secondaryText = value; Invalidate(); }
        }

        protected override void Render(Graphics g, Rectangle r)
        {
            if (string.IsNullOrEmpty(Name))
                DrawLabelAndValue(g, r, secondaryText, primaryText, 0);
            else
                DrawLabelAndValue(g, r, Name, primaryText + (string.IsNullOrEmpty(secondaryText) ? string.Empty : "  " + secondaryText), 0);
        }
    }

    /// <summary>A header band whose text wraps; it takes no focus.</summary>
    public class SensePanelDividerItem : SensePanelBase
    {
        private readonly string text;

        public SensePanelDividerItem(string name, string text)
        {
            Name = name;
            this.text = text ?? string.Empty;
            Height = 24;
        }

        public override void OnResize()
        {
            using (var bitmap = new Bitmap(1, 1))
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                SizeF size = g.MeasureString(text, LabelFont, Math.Max(1, Width - 2 * Margin));
                Height = Math.Max(24, (int)Math.Ceiling(size.Height) + 8);
            }
        }

        protected override void Render(Graphics g, Rectangle r)
        {
            using (Brush band = new SolidBrush(Color.FromArgb(228, 228, 232)))
                g.FillRectangle(band, r);
            g.DrawString(text, LabelFont, Brushes.Black, new RectangleF(r.Left + Margin, r.Top + 4, r.Width - 2 * Margin, r.Height - 4));
        }
    }

    /// <summary>An item that leads to more: its tap shows the owner's page for it, or its Children.</summary>
    public class SensePanelMoreItem : SensePanelItem
    {
        public SensePanelMoreItem()
        {
            Children = new List<SenseListControl.ISenseListItem>();
        }

        protected override void Render(Graphics g, Rectangle r)
        {
            DrawLabelAndValue(g, new Rectangle(r.Left, r.Top, r.Width - 24, r.Height), SecondaryText, PrimaryText, 0);
            g.DrawString(">", ValueFont, TextBrush, r.Right - 24, r.Top + (r.Height - ValueFont.Height) / 2);
        }
    }

    public class SensePanelButtonItem : SensePanelBase
    {
        private string text = string.Empty;

        public string Text
        {
            get { return text; }
            set { text = value; Invalidate(); }
        }

        protected override void Render(Graphics g, Rectangle r)
        {
            var button = new Rectangle(r.Left + Margin, r.Top + 6, r.Width - 2 * Margin, r.Height - 12);
            g.FillRectangle(Brushes.Gainsboro, button);
            g.DrawRectangle(Pens.Gray, button);
            using (var format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
                g.DrawString(text, ValueFont, TextBrush, button, format);
        }
    }

    /// <summary>A labelled text, edited in place in the list; TextChanged tells of the user's edits.</summary>
    public class SensePanelTextboxItem : SensePanelBase
    {
        private string text = string.Empty;

        public event EventHandler TextChanged;

        public SensePanelTextboxItem()
        {
            MaxLength = 32767;
        }

        public string LabelText { get; set; }

        public int MaxLength { get; set; }

        public bool Multiline { get; set; }

        public char PasswordChar { get; set; }

        public string Text
        {
            get { return text; }
            set
            {
                text = value ?? string.Empty;
                Invalidate();
            }
        }

        /// <summary>The user's edit in the list; it raises TextChanged when the text differs.</summary>
        internal void Edit(string value)
        {
            if (value == text)
                return;
            Text = value;
            if (TextChanged != null)
                TextChanged(this, EventArgs.Empty);
        }

        protected override void Render(Graphics g, Rectangle r)
        {
            string shown = PasswordChar == '\0' ? text : new string(PasswordChar, text.Length);
            DrawLabelAndValue(g, r, LabelText, shown, 0);
        }

        internal override void Activate(Point point)
        {
            if (Owner != null)
                Owner.BeginEdit(this, ValueArea(ClientRectangle));
        }
    }

    /// <summary>A labelled choice among Items; a tap lists them to pick another.</summary>
    public class SensePanelComboItem : SensePanelBase
    {
        public delegate void SelectedValueChangedEventHandler(object Sender, object Value);

        public class Item
        {
            private readonly string text;
            private readonly object value;

            public Item(string text, object value)
            {
                this.text = text;
                this.value = value;
            }

            internal string Text
            {
                get { return text; }
            }

            public object Value
            {
                get { return value; }
            }

            public override string ToString()
            {
                return text;
            }
        }

        private readonly BindingList<Item> items = new BindingList<Item>();
        private int selectedIndex = -1;

        /// <summary>Raised on every change of the selection to an item, by the user or by the program.</summary>
        public event SelectedValueChangedEventHandler OnSelectedValueChanged;

        public SensePanelComboItem()
        {
            items.ListChanged += Items_ListChanged;
        }

        public string LabelText { get; set; }

        public BindingList<Item> Items
        {
            get { return items; }
        }

        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                if (value < -1 || value >= items.Count)
                    throw new ArgumentOutOfRangeException("value");
                if (value == selectedIndex)
                    return;
                selectedIndex = value;
                Invalidate();
                if (value >= 0 && OnSelectedValueChanged != null)
                    OnSelectedValueChanged(this, items[value].Value);
            }
        }

        /// <summary>Selects the first item whose Value equals the given one, or none.</summary>
        public object SelectedValue
        {
            get { return selectedIndex >= 0 ? items[selectedIndex].Value : null; }
            set
            {
                int index = -1;
                for (int i = 0; i < items.Count && index == -1; i++)
                    if (Equals(items[i].Value, value))
                        index = i;
                SelectedIndex = index;
            }
        }

        private void Items_ListChanged(object sender, ListChangedEventArgs e)
        {
            if (selectedIndex >= items.Count || e.ListChangedType == ListChangedType.Reset)
                selectedIndex = -1;
            Invalidate();
        }

        protected override void Render(Graphics g, Rectangle r)
        {
            DrawLabelAndValue(g, r, LabelText, selectedIndex >= 0 ? items[selectedIndex].Text : string.Empty, 20);
            g.DrawString("\u25BE", ValueFont, TextBrush, r.Right - 22, r.Top + 18);
        }

        internal override void Activate(Point point)
        {
            if (Owner == null || items.Count == 0)
                return;
            var menu = new ContextMenu();
            for (int i = 0; i < items.Count; i++)
            {
                int index = i;
                var menuItem = new MenuItem(items[i].Text, delegate { SelectedIndex = index; });
                menuItem.Checked = i == selectedIndex;
                menu.MenuItems.Add(menuItem);
            }
            menu.Show(Owner, new Point(ClientRectangle.Left + Margin, ClientRectangle.Bottom));
        }

        internal override void Step(int step)
        {
            int index = selectedIndex + step;
            if (index >= 0 && index < items.Count)
                SelectedIndex = index;
        }
    }

    /// <summary>A labelled date, time, or both; a tap opens a picker.</summary>
    public class SensePanelDateTimeItem : SensePanelBase
    {
        public enum Style
        {
            Time,
            Date,
            Default
        }

        public delegate void DateTimeChangedEventHandler(object Sender, DateTime DateTime);

        private DateTime dateTime = DateTime.Now;

        /// <summary>Raised when the user picks another value.</summary>
        public event DateTimeChangedEventHandler OnDateTimeChanged;

        public SensePanelDateTimeItem()
        {
            DisplayStyle = Style.Default;
        }

        public string LabelText { get; set; }

        public Style DisplayStyle { get; set; }

        public DateTime DateTime
        {
            get { return dateTime; }
            set { dateTime = value; Invalidate(); }
        }

        protected override void Render(Graphics g, Rectangle r)
        {
            string shown;
            switch (DisplayStyle)
            {
                case Style.Time:
                    shown = dateTime.ToShortTimeString();
                    break;
                case Style.Date:
                    shown = dateTime.ToShortDateString();
                    break;
                default:
                    shown = dateTime.ToShortDateString() + " " + dateTime.ToShortTimeString();
                    break;
            }
            DrawLabelAndValue(g, r, LabelText, shown, 0);
        }

        internal override void Activate(Point point)
        {
            DateTime picked = dateTime;
            if (DateTimeDialog.Pick(LabelText, DisplayStyle, ref picked) == DialogResult.OK && picked != dateTime)
            {
                DateTime = picked;
                if (OnDateTimeChanged != null)
                    OnDateTimeChanged(this, picked);
            }
        }
    }

    /// <summary>A check box with a text; a tap toggles it.</summary>
    public class SensePanelCheckboxItem : SensePanelItem
    {
        public delegate void StatusEventHandler(object Sender, ItemStatus Status);

        private ItemStatus status = ItemStatus.Off;

        /// <summary>Raised when the user toggles the box.</summary>
        public event StatusEventHandler OnStatusChanged;

        public ItemStatus Status
        {
            get { return status; }
            set { status = value; Invalidate(); }
        }

        protected override void Render(Graphics g, Rectangle r)
        {
            DrawLabelAndValue(g, new Rectangle(r.Left, r.Top, r.Width - 32, r.Height), SecondaryText, PrimaryText, 0);
            var box = new Rectangle(r.Right - Margin - 20, r.Top + (r.Height - 20) / 2, 20, 20);
            g.FillRectangle(Brushes.White, box);
            g.DrawRectangle(Enabled ? Pens.Black : Pens.Gray, box);
            if (status == ItemStatus.On)
            {
                using (var pen = new Pen(Enabled ? Color.Black : Color.Gray, 3))
                    g.DrawLines(pen, new[] { new Point(box.Left + 4, box.Top + 10), new Point(box.Left + 8, box.Top + 15), new Point(box.Right - 4, box.Top + 4) });
            }
        }

        internal override void Activate(Point point)
        {
            Status = status == ItemStatus.On ? ItemStatus.Off : ItemStatus.On;
            if (OnStatusChanged != null)
                OnStatusChanged(this, status);
        }
    }

    /// <summary>A number with minus and plus buttons; a tap on the number itself raises OnClick.</summary>
    public class SensePanelNumericItem : SensePanelBase
    {
        public delegate void ClickEventHandler(object Sender);

        public delegate void ValueChangedEventHandler(object Sender, int Value);

        private const int ButtonWidth = 36;

        private int value;
        private int minimum = int.MinValue;
        private int maximum = int.MaxValue;
        private string primaryText = string.Empty;

        public event ClickEventHandler OnClick;

        /// <summary>Raised when the minus or plus button changes the value.</summary>
        public event ValueChangedEventHandler OnValueChanged;

        public string PrimaryText
        {
            get { return primaryText; }
            set { primaryText = value; Invalidate(); }
        }

        public int Value
        {
            get { return value; }
            set { this.value = Math.Max(minimum, Math.Min(maximum, value)); Invalidate(); }
        }

        public int Minimum
        {
            get { return minimum; }
            set { minimum = value; Value = this.value; }
        }

        public int Maximum
        {
            get { return maximum; }
            set { maximum = value; Value = this.value; }
        }

        /// <summary>The device animated its buttons; there is nothing to animate here.</summary>
        public bool ButtonAnimation { get; set; }

        private Rectangle MinusButton
        {
            get { return new Rectangle(ClientRectangle.Right - Margin - 2 * ButtonWidth - 4, ClientRectangle.Top + 8, ButtonWidth, ClientRectangle.Height - 16); }
        }

        private Rectangle PlusButton
        {
            get { return new Rectangle(ClientRectangle.Right - Margin - ButtonWidth, ClientRectangle.Top + 8, ButtonWidth, ClientRectangle.Height - 16); }
        }

        protected override void Render(Graphics g, Rectangle r)
        {
            DrawLabelAndValue(g, r, primaryText, value.ToString(), 2 * ButtonWidth + 8);
            using (var format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
            {
                foreach (var button in new[] { new KeyValuePair<Rectangle, string>(MinusButton, "-"), new KeyValuePair<Rectangle, string>(PlusButton, "+") })
                {
                    g.FillRectangle(Brushes.Gainsboro, button.Key);
                    g.DrawRectangle(Pens.Gray, button.Key);
                    g.DrawString(button.Value, ValueFont, TextBrush, button.Key, format);
                }
            }
        }

        internal override void Activate(Point point)
        {
            if (MinusButton.Contains(point))
                Step(-1);
            else if (PlusButton.Contains(point))
                Step(1);
            else if (OnClick != null)
                OnClick(this);
        }

        internal override void Step(int step)
        {
            int old = value;
            Value = value + step;
            if (value != old && OnValueChanged != null)
                OnValueChanged(this, value);
        }
    }
}

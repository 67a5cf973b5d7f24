// Part of a stand-in for the DotNetBar library, written from this project's use of it.
// Namespace DevComponents.DotNetBar: buttons, labels, the form base class, caption items and the tab control,
// each built on plain System.Windows.Forms.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
    public enum eButtonColor
    {
        Blue,
        BlueWithBackground,
        Office2007WithBackground,
        Orange,
        OrangeWithBackground
    }

    public enum eDotNetBarStyle
    {
        Office2007,
        Office2010,
        StyleManagerControlled
    }

    public enum eCornerType
    {
        Square
    }

    public enum eButtonStyle
    {
        TextOnlyAlways
    }

    public enum eStyleBackgroundImage
    {
        Tile
    }

    /// <summary>Look settings of a control's background; stored only.</summary>
    public class ElementStyle
    {
        public eCornerType CornerType { get; set; }

        public Image BackgroundImage { get; set; }

        public eStyleBackgroundImage BackgroundImagePosition { get; set; }

        public string Class { get; set; }
    }

    public class RoundRectangleShapeDescriptor
    {
        public RoundRectangleShapeDescriptor()
            : this(2)
        {
        }

        public RoundRectangleShapeDescriptor(int cornerSize)
        {
            CornerSize = cornerSize;
        }

        internal int CornerSize { get; }
    }

    /// <summary>A push button that can also show a checked state.</summary>
    public class ButtonX : Button
    {
        private bool isChecked;

        public eButtonColor ColorTable { get; set; }

        public eDotNetBarStyle Style { get; set; }

        public RoundRectangleShapeDescriptor Shape { get; set; }

        public bool FocusCuesEnabled { get; set; } = true;

        public Color TextColor
        {
            get { return ForeColor; }
            set { ForeColor = value; }
        }

        /// <summary>Raised only when <see cref="Checked"/> changes value.</summary>
        public event EventHandler CheckedChanged;

        public bool Checked
        {
            get { return isChecked; }
            set
            {
                if (isChecked == value)
                {
                    return;
                }
                isChecked = value;
                Invalidate();
                CheckedChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        protected override bool ShowFocusCues
        {
            get { return FocusCuesEnabled && base.ShowFocusCues; }
        }

        /// <summary>
        /// Draws a standard WinForms button, then, when checked, a translucent highlight rectangle
        /// over it, while ColorTable, Style and Shape are stored but never read. The library's
        /// ButtonX instead renders its own themed face from those settings.
        /// </summary>
        protected override void OnPaint(PaintEventArgs pevent)
        {
            base.OnPaint(pevent);
            if (!isChecked)
            {
                return;
            }
            Rectangle r = ClientRectangle;
            r.Inflate(-2, -2);
            using (Brush brush = new SolidBrush(Color.FromArgb(60, SystemColors.Highlight)))
            using (Pen pen = new Pen(SystemColors.Highlight, 2))
            {
                pevent.Graphics.FillRectangle(brush, r);
                pevent.Graphics.DrawRectangle(pen, r);
            }
        }
    }

    public class LabelX : Label
    {
        private StringAlignment textAlignment = StringAlignment.Near;
        private StringAlignment textLineAlignment = StringAlignment.Center;

        public LabelX()
        {
            ApplyAlignment();
        }

        public ElementStyle BackgroundStyle { get; } = new ElementStyle();

        public eDotNetBarStyle Style { get; set; }

        /// <summary>
        /// Stored only and never read here, while the library's label uses it to decide whether its
        /// text wraps.
        /// </summary>
        public bool WordWrap { get; set; }

        public StringAlignment TextAlignment
        {
            get { return textAlignment; }
            set
            {
                textAlignment = value;
                ApplyAlignment();
            }
        }

        public StringAlignment TextLineAlignment
        {
            get { return textLineAlignment; }
            set
            {
                textLineAlignment = value;
                ApplyAlignment();
            }
        }

        public bool FontBold
        {
            get { return Font.Bold; }
            set { Font = new Font(Font, value ? Font.Style | FontStyle.Bold : Font.Style & ~FontStyle.Bold); }
        }

        public int PaddingLeft
        {
            get { return Padding.Left; }
            set { Padding = new Padding(value, Padding.Top, Padding.Right, Padding.Bottom); }
        }

        public int PaddingTop
        {
            get { return Padding.Top; }
            set { Padding = new Padding(Padding.Left, value, Padding.Right, Padding.Bottom); }
        }

        public int PaddingRight
        {
            get { return Padding.Right; }
            set { Padding = new Padding(Padding.Left, Padding.Top, value, Padding.Bottom); }
        }

        public int PaddingBottom
        {
            get { return Padding.Bottom; }
            set { Padding = new Padding(Padding.Left, Padding.Top, Padding.Right, value); }
        }

        private void ApplyAlignment()
        {
            // ContentAlignment: one bit per cell, rows (top, middle, bottom) four bits apart.
            TextAlign = (ContentAlignment)(1 << ((int)textAlignment + 4 * (int)textLineAlignment));
        }
    }

    /// <summary>
    /// A plain Form. On load it asks for the caption items and shows them right-aligned in a thin strip at the
    /// top; the window's own title bar shows the title.
    /// </summary>
    public class Office2007Form : Form
    {
        private ToolStrip captionStrip;
        private LabelItem titleLabel;

        /// <summary>
        /// Stored only and never read by this stub, whereas the library's form uses it to turn on
        /// the Windows glass frame.
        /// </summary>
        public bool EnableGlass { get; set; } = true;

        public bool EnableCustomStyle { get; set; }

        protected virtual LabelItem CreateTitleLabel()
        {
            return new LabelItem { Name = "TitleLabel", Text = Text };
        }

        protected virtual void CreateAdditionalCaptionItems(GenericItemContainer captionContainer)
        {
        }

        protected override void OnLoad(EventArgs e)
        {
            if (titleLabel == null)
            {
                BuildCaption();
            }
            base.OnLoad(e);
        }

        private void BuildCaption()
        {
            titleLabel = CreateTitleLabel();
            var container = new GenericItemContainer();
            CreateAdditionalCaptionItems(container);
            if (container.SubItems.Count == 0)
            {
                return;
            }

            captionStrip = new ToolStrip
            {
                Dock = DockStyle.Top,
                GripStyle = ToolStripGripStyle.Hidden,
                CanOverflow = false
            };
            // Right-aligned items are laid out from the right edge, so add them last first.
            for (int i = container.SubItems.Count - 1; i >= 0; i--)
            {
                captionStrip.Items.Add(CreateCaptionButton(container.SubItems[i]));
            }
            Controls.Add(captionStrip);
            // The control at the back of the z-order docks first, so the strip takes the very top.
            Controls.SetChildIndex(captionStrip, Controls.Count - 1);
        }

        private static ToolStripButton CreateCaptionButton(BaseItem item)
        {
            var button = new ToolStripButton
            {
                Alignment = ToolStripItemAlignment.Right,
                DisplayStyle = ToolStripItemDisplayStyle.Text,
                Name = item.Name
            };
            EventHandler sync = (sender, e) =>
            {
                button.Text = item.Text;
                button.ToolTipText = item.Tooltip;
                button.Visible = item.Visible;
            };
            sync(item, EventArgs.Empty);
            item.Changed += sync;
            button.Click += (sender, e) => item.PerformClick();
            return button;
        }
    }

    public class BaseItem
    {
        private string text;
        private string tooltip;
        private bool visible = true;

        public BaseItem()
        {
            SubItems = new ItemCollection();
        }

        public string Name { get; set; }

        public object Tag { get; set; }

        public bool Stretch { get; set; }

        public ItemCollection SubItems { get; }

        public string Text
        {
            get { return text; }
            set
            {
                text = value;
                OnChanged();
            }
        }

        public string Tooltip
        {
            get { return tooltip; }
            set
            {
                tooltip = value;
                OnChanged();
            }
        }

        public bool Visible
        {
            get { return visible; }
            set
            {
                visible = value;
                OnChanged();
            }
        }

        public event EventHandler Click;

        internal event EventHandler Changed;

        internal void PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
        }

        private void OnChanged()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }

        public class ItemCollection : Collection<BaseItem>
        {
            internal event EventHandler Changed;

            public void AddRange(BaseItem[] items)
            {
                foreach (BaseItem item in items)
                {
                    Add(item);
                }
            }

            protected override void InsertItem(int index, BaseItem item)
            {
                base.InsertItem(index, item);
                Changed?.Invoke(this, EventArgs.Empty);
            }

            protected override void RemoveItem(int index)
            {
                base.RemoveItem(index);
                Changed?.Invoke(this, EventArgs.Empty);
            }

            protected override void SetItem(int index, BaseItem item)
            {
                base.SetItem(index, item);
                Changed?.Invoke(this, EventArgs.Empty);
            }

            protected override void ClearItems()
            {
                base.ClearItems();
                Changed?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public class ButtonItem : BaseItem
    {
        public eButtonStyle ButtonStyle { get; set; }

        public eButtonColor ColorTable { get; set; }
    }

    public class LabelItem : BaseItem
    {
    }

    public class GenericItemContainer : BaseItem
    {
    }

    public class SuperTabItem : BaseItem
    {
        public Control AttachedControl { get; set; }
    }

    public class SuperTabControlPanel : Panel
    {
        public SuperTabItem TabItem { get; set; }
    }

    /// <summary>
    /// Holds tab items whose attached panels are child controls; only the selected tab's panel is shown.
    /// It draws no tab strip of its own.
    /// </summary>
    public class SuperTabControl : Control, ISupportInitialize
    {
        private SuperTabItem selectedTab;

        public SuperTabControl()
        {
            Tabs = new BaseItem.ItemCollection();
            Tabs.Changed += (sender, e) => OnTabsChanged();
        }

        public BaseItem.ItemCollection Tabs { get; }

        public bool TabsVisible { get; set; } = true;

        public bool ReorderTabsEnabled { get; set; } = true;

        public Control TabStrip { get; } = new Control { Visible = false };

        public SuperTabControlBox ControlBox { get; } = new SuperTabControlBox();

        public SuperTabItem SelectedTab
        {
            get { return selectedTab; }
            set
            {
                selectedTab = value;
                UpdatePanels();
            }
        }

        public int SelectedTabIndex
        {
            get { return selectedTab == null ? -1 : Tabs.IndexOf(selectedTab); }
            set { SelectedTab = value >= 0 && value < Tabs.Count ? Tabs[value] as SuperTabItem : null; }
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        private void OnTabsChanged()
        {
            if (selectedTab != null && !Tabs.Contains(selectedTab))
            {
                selectedTab = null;
            }
            if (selectedTab == null && Tabs.Count > 0)
            {
                selectedTab = Tabs[0] as SuperTabItem;
            }
            UpdatePanels();
        }

        private void UpdatePanels()
        {
            foreach (BaseItem item in Tabs)
            {
                Control panel = (item as SuperTabItem)?.AttachedControl;
                if (panel == null)
                {
                    continue;
                }
                if (item == selectedTab)
                {
                    panel.Dock = DockStyle.Fill;
                    panel.Visible = true;
                    panel.BringToFront();
                }
                else
                {
                    panel.Visible = false;
                }
            }
        }

        public class SuperTabControlBox : BaseItem
        {
            public BaseItem CloseBox { get; } = new BaseItem();

            public BaseItem MenuBox { get; } = new BaseItem();
        }
    }
}

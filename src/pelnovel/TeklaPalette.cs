/*
 * A context menu that offers a fixed 15-entry color palette and writes the chosen palette index
 * into one of up to twenty linked text boxes. Assigning Dialog hooks that form's Load event, and
 * on load each linked box gets an arrow label, a color swatch label and a TextChanged handler.
 * Clicking an arrow makes that box the target, sizes the menu to it, hides entry 0 if black is off
 * for that box, and opens the menu below it. Choosing an item puts its index in the box text and,
 * when the dialog is a FormBase, passes it to SetAttributeValue; the text change then recolors the
 * swatch.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Tekla.Structures.Dialog;

namespace pelnovel
{
    public class TeklaPalette : ContextMenuStrip
    {
        /// <summary>
        /// Width in pixels of both the arrow label and the swatch label, and also the arrow's
        /// distance from the box's right edge.
        /// </summary>
        private const int _colorButtonWidth = 20;

        /// <summary>
        /// Used only to paint the menu item images; the array index is the value written into the
        /// box. GetColorFromTeklaColorPallet repeats entries 1 to 14 in its switch, so a color
        /// change here must also be made there.
        /// </summary>
        private readonly Color[] _teklaColorPalette = new[]
        {
            Color.FromArgb(0, 0, 0),            // 0
            Color.FromArgb(157, 157, 169),      // 1
            Color.FromArgb(231, 83, 92),        // 2
            Color.FromArgb(91, 151, 35),        // 3
            Color.FromArgb(30, 67, 131),        // 4
            Color.FromArgb(33, 202, 156),       // 5
            Color.FromArgb(255, 229, 0),        // 6
            Color.FromArgb(146, 56, 177),       // 7
            Color.FromArgb(181, 103, 51),       // 8
            Color.FromArgb(192, 41, 141),       // 9
            Color.FromArgb(174, 199, 102),      // 10
            Color.FromArgb(12, 138, 207),       // 11
            Color.FromArgb(175, 129, 192),      // 12
            Color.FromArgb(244, 177, 0),        // 13
            Color.FromArgb(61, 0, 163)          // 14
        };

        /// <summary>
        /// Form whose Load event starts setup and which SetValue checks for FormBase; stays null
        /// until the Dialog property is assigned.
        /// </summary>
        private Form _dialog;
        /// <summary>
        /// Box whose arrow was clicked most recently. It is null until the first arrow click, so a
        /// menu click before then changes nothing.
        /// </summary>
        private TextBox _textBoxSelect;
        private bool _showColor;
        /// <summary>
        /// Fixed at twenty slots, filled through UsedTextBox01 to UsedTextBox20. Slot i pairs with
        /// _isBlackUsed[i], and null slots are skipped on load.
        /// </summary>
        private TextBox[] _connectedTextBoxes;
        /// <summary>
        /// Per-slot flag saying whether index 0 (black) may be picked for the box in the same slot.
        /// </summary>
        private bool[] _isBlackUsed;

        /// <summary>
        /// Both arrays hold twenty entries to match the twenty property pairs. Every black flag
        /// starts true, so black stays allowed for any slot the designer leaves unset.
        /// </summary>
        public TeklaPalette()
        {
            _connectedTextBoxes = new TextBox[20];
            _isBlackUsed = new bool[20];
            _showColor = true;
            for (int i = 0; i < _isBlackUsed.Length; i++)
            {
                _isBlackUsed[i] = true;
            }
            // Each item's Tag holds its palette index, and that index is the value written on
            // click.
            for (int i = 0; i < _teklaColorPalette.Length; i++)
            {
                Items.Add(CreatePaletteItem(i));
            }
        }

        #region Properties
        /// <summary>
        /// The Load handler is attached only when a non-null form is assigned, and all setup waits
        /// for that Load event, so the form has to be assigned before it loads.
        /// </summary>
        [DefaultValue("")]
        [Category("pelnovel")]
        [Description("Set used text box.")]
        public Form Dialog
        {
            get => _dialog;
            set
            {
                _dialog = value;
                if (value != null)
                {
                    _dialog.Load += _Dialog_Load;
                }
            }
        }

        /// <summary>
        /// When false, UpdateShownColor hides the swatch. Changing it does not redraw existing
        /// swatches until their box text changes again.
        /// </summary>
        [DefaultValue(true)]
        [Category("pelnovel")]
        [Description("Show current color.")]
        public bool ShowColor
        {
            get => _showColor;
            set => _showColor = value;
        }

        /// <summary>
        /// Each UsedTextBoxNN and UsedBlackNN pair reads and writes slot NN minus one, so
        /// UsedTextBox01 and UsedBlack01 both use slot 0.
        /// </summary>
        [DefaultValue("")]
        [Category("pelnovel")]
        [Description("Set used text box.")]
        public TextBox UsedTextBox01 { get => _connectedTextBoxes[0]; set => _connectedTextBoxes[0] = value; }
        [DefaultValue(true)]
        [Category("pelnovel")]
        [Description("Set using of black color.")]
        public bool UsedBlack01 { get => _isBlackUsed[0]; set => _isBlackUsed[0] = value; }
        [DefaultValue("")]
        [Category("pelnovel")]
        [Description("Set used text box.")]
        public TextBox UsedTextBox02 { get => _connectedTextBoxes[1]; set => _connectedTextBoxes[1] = value; }
        [DefaultValue(true)]
        [Category("pelnovel")]
        [Description("Set using of black color.")]
        public bool UsedBlack02 { get => _isBlackUsed[1]; set => _isBlackUsed[1] = value; }
        [DefaultValue("")]
        [Category("pelnovel")]
        [Description("Set used text box.")]
        public TextBox UsedTextBox03 { get => _connectedTextBoxes[2]; set => _connectedTextBoxes[2] = value; }
        [DefaultValue(true)]
        [Category("pelnovel")]
        [Description("Set using of black color.")]
        public bool UsedBlack03 { get => _isBlackUsed[2]; set => _isBlackUsed[2] = value; }
        [DefaultValue("")]
        [Category("pelnovel")]
        [Description("Set used text box.")]
        public TextBox UsedTextBox04 { get => _connectedTextBoxes[3]; set => _connectedTextBoxes[3] = value; }
        [DefaultValue(true)]
        [Category("pelnovel")]
        [Description("Set using of black color.")]
        public bool UsedBlack04 { get => _isBlackUsed[3]; set => _isBlackUsed[3] = value; }
        [DefaultValue("")]
        [Category("pelnovel")]
        [Description("Set used text box.")]
        public TextBox UsedTextBox05 { get => _connectedTextBoxes[4]; set => _connectedTextBoxes[4] = value; }
        [DefaultValue(true)]
        [Category("pelnovel")]
        [Description("Set using of black color.")]
        public bool UsedBlack05 { get => _isBlackUsed[4]; set => _isBlackUsed[4] = value; }
        [DefaultValue("")]
        [Category("pelnovel")]
        [Description("Set used text box.")]
        public TextBox UsedTextBox06 { get => _connectedTextBoxes[5]; set => _connectedTextBoxes[5] = value; }
        [DefaultValue(true)]
        [Category("pelnovel")]
        [Description("Set using of black color.")]
        public bool UsedBlack06 { get => _isBlackUsed[5]; set => _isBlackUsed[5] = value; }
        [DefaultValue("")]
        [Category("pelnovel")]
        [Description("Set used text box.")]
        public TextBox UsedTextBox07 { get => _connectedTextBoxes[6]; set => _connectedTextBoxes[6] = value; }
        [DefaultValue(true)]
        [Category("pelnovel")]
        [Description("Set using of black color.")]
        public bool UsedBlack07 { get => _isBlackUsed[6]; set => _isBlackUsed[6] = value; }
        [DefaultValue("")]
        [Category("pelnovel")]
        [Description("Set used text box.")]
        public TextBox UsedTextBox08 { get => _connectedTextBoxes[7]; set => _connectedTextBoxes[7] = value; }
        [DefaultValue(true)]
        [Category("pelnovel")]
        [Description("Set using of black color.")]
        public bool UsedBlack08 { get => _isBlackUsed[7]; set => _isBlackUsed[7] = value; }
        [DefaultValue("")]
        [Category("pelnovel")]
        [Description("Set used text box.")]
        public TextBox UsedTextBox09 { get => _connectedTextBoxes[8]; set => _connectedTextBoxes[8] = value; }
        [DefaultValue(true)]
        [Category("pelnovel")]
        [Description("Set using of black color.")]
        public bool UsedBlack09 { get => _isBlackUsed[8]; set => _isBlackUsed[8] = value; }
        [DefaultValue("")]
        [Category("pelnovel")]
        [Description("Set used text box.")]
        public TextBox UsedTextBox10 { get => _connectedTextBoxes[9]; set => _connectedTextBoxes[9] = value; }
        [DefaultValue(true)]
        [Category("pelnovel")]
        [Description("Set using of black color.")]
        public bool UsedBlack10 { get => _isBlackUsed[9]; set => _isBlackUsed[9] = value; }
        [DefaultValue("")]
        [Category("pelnovel")]
        [Description("Set used text box.")]
        public TextBox UsedTextBox11 { get => _connectedTextBoxes[10]; set => _connectedTextBoxes[10] = value; }
        [DefaultValue(true)]
        [Category("pelnovel")]
        [Description("Set using of black color.")]
        public bool UsedBlack11 { get => _isBlackUsed[10]; set => _isBlackUsed[10] = value; }
        [DefaultValue("")]
        [Category("pelnovel")]
        [Description("Set used text box.")]
        public TextBox UsedTextBox12 { get => _connectedTextBoxes[11]; set => _connectedTextBoxes[11] = value; }
        [DefaultValue(true)]
        [Category("pelnovel")]
        [Description("Set using of black color.")]
        public bool UsedBlack12 { get => _isBlackUsed[11]; set => _isBlackUsed[11] = value; }
        [DefaultValue("")]
        [Category("pelnovel")]
        [Description("Set used text box.")]
        public TextBox UsedTextBox13 { get => _connectedTextBoxes[12]; set => _connectedTextBoxes[12] = value; }
        [DefaultValue(true)]
        [Category("pelnovel")]
        [Description("Set using of black color.")]
        public bool UsedBlack13 { get => _isBlackUsed[12]; set => _isBlackUsed[12] = value; }
        [DefaultValue("")]
        [Category("pelnovel")]
        [Description("Set used text box.")]
        public TextBox UsedTextBox14 { get => _connectedTextBoxes[13]; set => _connectedTextBoxes[13] = value; }
        [DefaultValue(true)]
        [Category("pelnovel")]
        [Description("Set using of black color.")]
        public bool UsedBlack14 { get => _isBlackUsed[13]; set => _isBlackUsed[13] = value; }
        [DefaultValue("")]
        [Category("pelnovel")]
        [Description("Set used text box.")]
        public TextBox UsedTextBox15 { get => _connectedTextBoxes[14]; set => _connectedTextBoxes[14] = value; }
        [DefaultValue(true)]
        [Category("pelnovel")]
        [Description("Set using of black color.")]
        public bool UsedBlack15 { get => _isBlackUsed[14]; set => _isBlackUsed[14] = value; }
        [DefaultValue("")]
        [Category("pelnovel")]
        [Description("Set used text box.")]
        public TextBox UsedTextBox16 { get => _connectedTextBoxes[15]; set => _connectedTextBoxes[15] = value; }
        [DefaultValue(true)]
        [Category("pelnovel")]
        [Description("Set using of black color.")]
        public bool UsedBlack16 { get => _isBlackUsed[15]; set => _isBlackUsed[15] = value; }
        [DefaultValue("")]
        [Category("pelnovel")]
        [Description("Set used text box.")]
        public TextBox UsedTextBox17 { get => _connectedTextBoxes[16]; set => _connectedTextBoxes[16] = value; }
        [DefaultValue(true)]
        [Category("pelnovel")]
        [Description("Set using of black color.")]
        public bool UsedBlack17 { get => _isBlackUsed[16]; set => _isBlackUsed[16] = value; }
        [DefaultValue("")]
        [Category("pelnovel")]
        [Description("Set used text box.")]
        public TextBox UsedTextBox18 { get => _connectedTextBoxes[17]; set => _connectedTextBoxes[17] = value; }
        [DefaultValue(true)]
        [Category("pelnovel")]
        [Description("Set using of black color.")]
        public bool UsedBlack18 { get => _isBlackUsed[17]; set => _isBlackUsed[17] = value; }
        [DefaultValue("")]
        [Category("pelnovel")]
        [Description("Set used text box.")]
        public TextBox UsedTextBox19 { get => _connectedTextBoxes[18]; set => _connectedTextBoxes[18] = value; }
        [DefaultValue(true)]
        [Category("pelnovel")]
        [Description("Set using of black color.")]
        public bool UsedBlack19 { get => _isBlackUsed[18]; set => _isBlackUsed[18] = value; }
        [DefaultValue("")]
        [Category("pelnovel")]
        [Description("Set used text box.")]
        public TextBox UsedTextBox20 { get => _connectedTextBoxes[19]; set => _connectedTextBoxes[19] = value; }
        [DefaultValue(true)]
        [Category("pelnovel")]
        [Description("Set using of black color.")]
        public bool UsedBlack20 { get => _isBlackUsed[19]; set => _isBlackUsed[19] = value; }
        #endregion
        #region Methods
        /// <summary>
        /// Maps a palette index to its color without an instance. Zero and negative values give
        /// black, and values from 1 upward wrap over the 14 non-black colors.
        /// </summary>
        public static Color GetColorFromTeklaColorPallet(int colorID)
        {
            if (colorID < 0)
            {
                return Color.Black;
            }
            if (colorID == 0)
            {
                return Color.Black;
            }
            // Folds indexes above 14 back into the range. For example, 15 gives (15 - 1) % 14 = 0,
            // the same grey as 1, and 28 gives 27 % 14 = 13, the same as 14.
            colorID = (colorID - 1) % 14;
            switch (colorID)
            {
                case 0:
                    return Color.FromArgb(157, 157, 169);
                case 1:
                    return Color.FromArgb(231, 83, 92);
                case 2:
                    return Color.FromArgb(91, 151, 35);
                case 3:
                    return Color.FromArgb(30, 67, 131);
                case 4:
                    return Color.FromArgb(33, 202, 156);
                case 5:
                    return Color.FromArgb(255, 229, 0);
                case 6:
                    return Color.FromArgb(146, 56, 177);
                case 7:
                    return Color.FromArgb(181, 103, 51);
                case 8:
                    return Color.FromArgb(192, 41, 141);
                case 9:
                    return Color.FromArgb(174, 199, 102);
                case 10:
                    return Color.FromArgb(12, 138, 207);
                case 11:
                    return Color.FromArgb(175, 129, 192);
                case 12:
                    return Color.FromArgb(244, 177, 0);
                case 13:
                    return Color.FromArgb(61, 0, 163);
                default:
                    return Color.Black;
            }
        }

        /// <summary>
        /// Builds one menu entry: a 25 by 25 bitmap filled with the palette color, the index as its
        /// text, and the index as an int in Tag, which the click handler writes back.
        /// </summary>
        private ToolStripMenuItem CreatePaletteItem(int color)
        {
            var image = new Bitmap(25, 25);
            using (var graphics = Graphics.FromImage(image))
            using (var brush = new SolidBrush(_teklaColorPalette[color]))
            {
                graphics.FillRectangle(brush, 0, 0, 25, 25);
            }

            // AutoSize is turned off so the widths that ResizePaletteControl assigns are kept.
            var item = new ToolStripMenuItem(color.ToString(), image)
            {
                Tag = color,
                AutoSize = false,
                Name = $"cmsClearColorForButton{color}"
            };
            item.Click += CmsItem_Click;
            return item;
        }

        private void CmsItem_Click(object sender, EventArgs e)
        {
            // Only menu items built by CreatePaletteItem are wired to this handler, so the sender
            // always carries an int Tag.
            ToolStripMenuItem item = sender as ToolStripMenuItem;
            // Text is set first so TextChanged can refresh the swatch, and then the same string
            // goes to the dialog through SetValue.
            if(_textBoxSelect != null)
            {
                _textBoxSelect.Text = item.Tag.ToString();
                SetValue(_textBoxSelect, item.Tag.ToString());
            }
        }

        /// <summary>
        /// Sends the value to the dialog only when it is a FormBase. For any other form, or none,
        /// only the box text changes.
        /// </summary>
        private void SetValue(TextBox control, string value)
        {
            if (_dialog is FormBase fb)
            {
                fb.SetAttributeValue(control, value);
            }
        }

        /// <summary>
        /// Puts two labels inside the box as its child controls. Normally the arrow sits at the
        /// right edge and the swatch just to its left: a 100 px box puts the arrow at x = 80 and
        /// the swatch at x = 60. With right-aligned text the arrow moves to x = 0 and addShift
        /// places the swatch at x = 20.
        /// </summary>
        private void CreatePaletteControls(TextBox box)
        {
            int horizontalOffset = box.Width - _colorButtonWidth;
            int addShift = -1;
            if (box.TextAlign == HorizontalAlignment.Right)
            {
                horizontalOffset = 0;
                addShift = 1;
            }
            // The label is 4 px shorter than the box so it fits inside the text box border. Its
            // click opens the menu for this box.
            var arrowButton = new Label
            {
                Parent = box,
                Name = box.Name + "_Button",
                TextAlign = ContentAlignment.MiddleCenter,
                Font = new Font("Microsoft Sans Serif", 8, FontStyle.Bold),
                Text = "˅",
                BackColor = SystemColors.ButtonFace,
                Size = new Size(_colorButtonWidth, box.Height - 4),
                Location = new Point(horizontalOffset, 0),
                Cursor = Cursors.Default
            };
            arrowButton.MouseClick += ArrowButton_MouseClick;

            // Starts hidden; UpdateShownColor shows it once the box holds a usable number.
            // UpdateShownColor finds it again by the "_Color" name suffix.
            var colorButton = new Label
            {
                Parent = box,
                Name = box.Name + "_Color",
                Text = string.Empty,
                BackColor = SystemColors.Window,
                Size = new Size(_colorButtonWidth, box.Height - 4),
                Location = new Point(horizontalOffset + arrowButton.Width * addShift, 0),
                Cursor = Cursors.Default,
                BorderStyle = BorderStyle.FixedSingle,
                Visible = false
            };
            // Every later edit of the box, whether typed or set from the menu, refreshes its
            // swatch through this handler.
            box.TextChanged += Box_TextChanged;
        }

        private void Box_TextChanged(object sender, EventArgs e)
        {
            if (sender is TextBox box)
            {
                UpdateShownColor(box);
            }
        }
        /// <summary>
        /// Sets the swatch from the box text. If the box has no swatch label, meaning setup has not
        /// run, nothing happens.
        /// </summary>
        private void UpdateShownColor(TextBox box)
        {

            // The search runs only inside this box's own child controls, so the name only has to
            // be unique within the box.
            Control[] toChangeColor = box.Controls.Find(box.Name + "_Color", true);
            if (toChangeColor.Length > 0)
            {
                if (_showColor)
                {
                    if (int.TryParse(box.Text, out int val))
                    {
                        // Black is not allowed here, so 0 is replaced with 1 and sent to the
                        // dialog. Changing Text raises TextChanged again, and that second pass
                        // paints the swatch for 1, so this pass returns without touching it.
                        if (!IsBlackColorAvailable(box) && val == 0)
                        {
                            val = 1;
                            box.Text = val.ToString();
                            SetValue(box, val.ToString());
                            return;
                        }
                        // Values above 14 still show a color through the wraparound in
                        // GetColorFromTeklaColorPallet; negative values hide the swatch.
                        if (val >= 0)
                        {
                            toChangeColor[0].Visible = true;
                            toChangeColor[0].BackColor = GetColorFromTeklaColorPallet(val);
                            return;
                        }
                        else
                        {
                            toChangeColor[0].Visible = false;
                            return;
                        }
                    }
                }
                // Reached when ShowColor is false or the text is not an int, for example an empty
                // string, a decimal, or a number too large for int.
                toChangeColor[0].Visible = false;
            }
        }

        /// <summary>
        /// Makes the menu as wide as the box, but at least 85 px. Each item gets that width minus
        /// 1, and the menu height is 4 plus the sum of all item heights.
        /// </summary>
        private void ResizePaletteControl(TextBox box)
        {
            // Keeps the ContextMenuStrip from recomputing its own size over the Size set below.
            AutoSize = false;
            // height starts at 4 to leave room for the menu border around the stacked items.
            int height = 4;
            // For example, a 60 px box gives an 85 px menu with 84 px items, and a 120 px box
            // gives a 120 px menu with 119 px items.
            int width = 85 < box.Width ? box.Width : 85;

            foreach (ToolStripItem item in Items)
            {
                item.Size = new Size(width - 1, item.Height);
                height += item.Height;
            }
            Size = new Size(width, height);
        }

        /// <summary>
        /// Runs when an arrow label is clicked; its Parent is the text box it was created in.
        /// </summary>
        private void ArrowButton_MouseClick(object sender, MouseEventArgs e)
        {
            TextBox tb = (((Label)sender).Parent as TextBox);
            if (tb != null)
            {
                // The target is recorded before the menu opens, so a later item click writes into
                // this box and no other.
                _textBoxSelect = tb;
                ResizePaletteControl(tb);
                ((ToolStripMenuItem)Items[0]).Visible = IsBlackColorAvailable(tb);
                // The offset is relative to the box, so the menu opens just under its bottom edge
                // and 2 px to the left.
                Show(tb, new Point(-2, tb.Size.Height - 2));
            }
        }

        /// <summary>
        /// Looks the box up among the linked slots. A box in no slot gets true, and if a box sits
        /// in several slots the last matching slot decides.
        /// </summary>
        private bool IsBlackColorAvailable(TextBox box)
        {
            bool isBlackUsed = true;
            for (int i = 0; i < _connectedTextBoxes.Length; i++)
            {
                if (_connectedTextBoxes[i] == box)
                {
                    isBlackUsed = _isBlackUsed[i];
                }
            }
            return isBlackUsed;
        }
        /// <summary>
        /// Runs once the dialog's Load event fires, after the designer has filled the slot
        /// properties.
        /// </summary>
        private void _Dialog_Load(object sender, EventArgs e)
        {
            for (int i = 0; i < _connectedTextBoxes.Length; i++)
            {
                if (_connectedTextBoxes[i] != null)
                {
                    CreatePaletteControls(_connectedTextBoxes[i]);
                    // Blank boxes keep the swatch hidden as created. Boxes with text get the
                    // swatch painted now, because no TextChanged has fired for their starting
                    // value.
                    if (!string.IsNullOrWhiteSpace(_connectedTextBoxes[i].Text))
                    {
                        UpdateShownColor(_connectedTextBoxes[i]);
                    }
                }
            }
        }
        #endregion
    }
}

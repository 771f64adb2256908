/*
 * The palette is attached to a dialog with two text boxes, one allowed black and one barred from
 * it by UsedBlack02 = false. The tests check colour picking, the handling of black, the swatch
 * shown in each box and the mapping from palette numbers to colours. Swatch and arrow are found as
 * child controls named after their box plus "_Color" and "_Button". OnMouseClick is protected on
 * Control, so ClickArrow invokes it through reflection.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using pelnovel;
using Tekla.Structures.Dialog;
using Xunit;

public class TeklaPaletteTests : IDisposable
{
    private readonly FormBase _dialog = new FormBase();
    private readonly TextBox _free = new TextBox { Name = "free", Width = 100 };
    private readonly TextBox _noBlack = new TextBox { Name = "noBlack", Width = 100, Top = 30 };
    private readonly TeklaPalette _palette = new TeklaPalette();

    public TeklaPaletteTests()
    {
        _dialog.Controls.Add(_free);
        _dialog.Controls.Add(_noBlack);
        _palette.Dialog = _dialog;
        _palette.UsedTextBox01 = _free;
        _palette.UsedTextBox02 = _noBlack;
        _palette.UsedBlack02 = false;
    }

    public void Dispose()
    {
        _palette.Dispose();
        _dialog.Dispose();
    }

    private void Load(string free, string noBlack)
    {
        // The texts are set before Show, and the barred box's zero is expected to have become 1
        // once the dialog shows.
        _free.Text = free;
        _noBlack.Text = noBlack;
        _dialog.Show();
    }

    private static Control Swatch(TextBox box) => box.Controls[box.Name + "_Color"];

    private static void ClickArrow(TextBox box) =>
        typeof(Control).GetMethod("OnMouseClick", BindingFlags.Instance | BindingFlags.NonPublic)
            .Invoke(box.Controls[box.Name + "_Button"], new object[] { new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0) });

    [Fact]
    public void PickingAColour_WritesItsNumberToTheBoxAndTheDialog()
    {
        Load("", "");
        ClickArrow(_free);
        // The arrow click opens this box's menu, and item 6 is the colour numbered 6.
        _palette.Items[6].PerformClick();

        Assert.Equal("6", _free.Text);
        Assert.Equal("6", _dialog.GetAttributeValue<string>(_free));
        Assert.True(Swatch(_free).Visible);
        Assert.Equal(Color.FromArgb(255, 229, 0).ToArgb(), Swatch(_free).BackColor.ToArgb());
        // Picking for one box leaves the other box's dialog attribute unset.
        Assert.Null(_dialog.GetAttributeValue<string>(_noBlack));
    }

    [Fact]
    public void ABoxBarredFromBlack_TurnsZeroToOneAndHidesBlack()
    {
        Load("0", "0");

        Assert.Equal("0", _free.Text);
        Assert.Equal("1", _noBlack.Text);
        Assert.Equal("1", _dialog.GetAttributeValue<string>(_noBlack));
        ClickArrow(_noBlack);
        // Black is hidden only while the barred box's menu is open. Opening the free box's menu
        // makes it available again.
        Assert.False(_palette.Items[0].Available);
        ClickArrow(_free);
        Assert.True(_palette.Items[0].Available);
    }

    [Fact]
    public void ANegativeOrNonNumberText_HidesTheSwatch()
    {
        Load("3", "");
        Assert.True(Swatch(_free).Visible);

        _free.Text = "-2";
        Assert.False(Swatch(_free).Visible);
        // Going back to 3 first shows that "red" hides the swatch again from a valid value, not
        // just after -2.
        _free.Text = "3";
        _free.Text = "red";
        Assert.False(Swatch(_free).Visible);
    }

    [Fact]
    public void PaletteNumbers_AreBlackUpToZeroAndWrapAbove14()
    {
        // The method is static, so no dialog is needed. Zero and negatives both give black, while
        // 15 and 28 are checked against fixed colours.
        Assert.Equal(Color.Black.ToArgb(), TeklaPalette.GetColorFromTeklaColorPallet(0).ToArgb());
        Assert.Equal(Color.Black.ToArgb(), TeklaPalette.GetColorFromTeklaColorPallet(-3).ToArgb());
        Assert.Equal(Color.FromArgb(157, 157, 169).ToArgb(), TeklaPalette.GetColorFromTeklaColorPallet(15).ToArgb());
        Assert.Equal(Color.FromArgb(61, 0, 163).ToArgb(), TeklaPalette.GetColorFromTeklaColorPallet(28).ToArgb());
    }
}

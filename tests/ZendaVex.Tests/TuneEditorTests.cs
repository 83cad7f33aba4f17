/*
 * Checks the tune editor forms and the numeric text box, each on a Ui STA thread. The first test
 * fills a Tunes object, hands one entry each of _diinputs, _iouputs and _doutputs to
 * Form_DInpCtrl, Form_IOutCtrl and Form_DOutCtrl, checks the controls after TotalUpdate, edits
 * them and calls TotalGet, then checks on the test thread that the edits landed in tunes. The
 * second test feeds MyNumericTextBox one key at a time through its protected OnKeyPress.
 */
using System.Windows.Forms;
using Xunit;

namespace ZendaVex.Tests
{
    public class TuneEditorTests
    {
        [Fact]
        public void EditorsShowTunesAndWriteEditsBack()
        {
            PeltaTo.Tunes tunes = new PeltaTo.Tunes();
            tunes._diinputs[1]._type = 1;
            tunes._diinputs[1]._level = 1;
            tunes._diinputs[1]._weight = 0.5f;
            tunes._diinputs[1]._tantibounce = 20;
            tunes._iouputs[0]._gmin = 1.5f;
            tunes._iouputs[0]._gmax = 12f;
            tunes._doutputs[0].Mode = 2;
            tunes._doutputs[0].UstavkaMin = 0.25f;
            tunes._doutputs[0].UstavkaMax = 2f;
            new Ui().Run(() =>
            {
                Form_DInpCtrl dinp = new Form_DInpCtrl();
                Form_IOutCtrl iout = new Form_IOutCtrl();
                Form_DOutCtrl dout = new Form_DOutCtrl();
                // The asserts after Run expect TotalGet to write into these same entries of tunes.
                dinp.Tunes = tunes._diinputs[1];
                iout.Tunes = tunes._iouputs[0];
                dout.Tunes = tunes._doutputs[0];
                // TotalUpdate fills the controls from the entries: mode text from StrDIType[1],
                // debounce 20 and Gmax 12 shown without decimals, output mode text from
                // StrMode[2].
                dinp.TotalUpdate();
                iout.TotalUpdate();
                dout.TotalUpdate();
                Assert.Equal(PeltaTo.DIInput.StrDIType[1], Ui.Field<ComboBox>(dinp, "comboMode").Text);
                Assert.Equal("20", Ui.Field<TextBox>(dinp, "textTBounce").Text);
                Assert.Equal("12", Ui.Field<TextBox>(iout, "textGmax").Text);
                Assert.Equal(PeltaTo.DOutput.StrMode[2], Ui.Field<ComboBox>(dout, "comboMode").Text);

                Ui.Field<ComboBox>(dinp, "comboLevel").SelectedIndex = 0;
                Ui.Field<TextBox>(dinp, "textTBounce").Text = "35";
                Ui.Field<TextBox>(iout, "textGmin").Text = "-2.5";
                Ui.Field<ComboBox>(dout, "comboMode").SelectedIndex = 1;
                Ui.Field<TextBox>(dout, "textUstavkaMax").Text = "3.75";
                // This first TotalGet writes level 0, debounce 35, Gmin -2.5, mode 1 and
                // UstavkaMax 3.75.
                dinp.TotalGet();
                iout.TotalGet();
                dout.TotalGet();
                // A debounce time beyond 0..65535 is refused, and nothing else of that input is written.
                Ui.Field<ComboBox>(dinp, "comboLevel").SelectedIndex = 1;
                Ui.Field<TextBox>(dinp, "textTBounce").Text = "70000";
                // So _level stays 0 and _tantibounce stays 35 instead of taking 1 and 70000.
                dinp.TotalGet();
            });
            Assert.Equal(0, tunes._diinputs[1]._level);
            Assert.Equal(35, tunes._diinputs[1]._tantibounce);
            Assert.Equal(-2.5f, tunes._iouputs[0]._gmin);
            Assert.Equal(1, tunes._doutputs[0].Mode);
            Assert.Equal(3.75f, tunes._doutputs[0].UstavkaMax);
            // UstavkaMin was never edited, so 0.25 shows TotalGet kept the shown value.
            Assert.Equal(0.25f, tunes._doutputs[0].UstavkaMin);
        }
    
        private static bool Typed(CommonNamespace.MyNumericTextBox box, char c)
        {
            // Typed returns true when the box lets the key through, that is when OnKeyPress leaves
            // Handled false.
            KeyPressEventArgs e = new KeyPressEventArgs(c);
            Ui.Call(box, "OnKeyPress", e);
            return !e.Handled;
        }

        [Fact]
        public void NumericBoxesTakeDigitsOnePointAndLeadingMinus()
        {
            new Ui().Run(() =>
            {
                CommonNamespace.MyNumericTextBox box = new CommonNamespace.MyNumericTextBox();
                box.AllowFloat = true;
                box.AllowNagative = false;
                // With floats allowed and negatives off, a digit and backspace pass while a letter
                // and minus are refused.
                Assert.True(Typed(box, '7'));
                Assert.True(Typed(box, '\b'));
                Assert.False(Typed(box, 'a'));
                Assert.False(Typed(box, '-'));
                box.Text = "1.5";
                box.SelectionStart = 3;
                // "1.5" already has a point, so a second is refused with the caret at the end, but
                // accepted once all text is selected, since typing would replace it.
                Assert.False(Typed(box, '.'));
                box.SelectAll();
                Assert.True(Typed(box, '.'));
                box.AllowFloat = false;
                box.AllowNagative = true;
                box.Text = "12";
                box.SelectionStart = 0;
                // With negatives on, minus is taken at the start, a point is refused once floats
                // are off, and minus is refused away from position 0.
                Assert.True(Typed(box, '-'));
                Assert.False(Typed(box, '.'));
                box.SelectionStart = 1;
                Assert.False(Typed(box, '-'));
            });
        }
    }
}

/*
 * Round-trips a set of WinForms controls and a named data value through an XML settings file with
 * AppPersistence. A helper builds identical control sets. One set is edited and saved, then a
 * second, freshly built set is loaded from the same path and checked value by value.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace SYREVIK.Tests
{
    public class PersistenceTests
    {
        /// <summary>
        /// Returns the object list that AppPersistence is built from and hands out each control
        /// through out parameters so the test can set or read it; each call makes new instances, so
        /// nothing carries over from an earlier set.
        /// </summary>
        static object[] Controls(out TextBox text, out CheckBox check, out ComboBox combo, out ComboBox unselected, out TextBar bar, out NamedData data, out Label left, out Label right)
        {
            text = new TextBox { Name = "text" };
            check = new CheckBox { Name = "check" };
            combo = new ComboBox { Name = "combo" };
            combo.Items.AddRange(new object[] { "a", "b", "c" });
            unselected = new ComboBox { Name = "unselected" };
            unselected.Items.AddRange(new object[] { "x", "y" });
            // Maximum is set to 100 so the value 42 set later falls inside the bar's range.
            bar = new TextBar { Name = "bar", Maximum = 100 };
            data = new NamedData("data", new int[] { 0 });
            // Both labels share one parent panel, so their two FormData entries bind the same
            // member name, Text, and differ only in the control they wrap.
            var panel = new Panel { Name = "panel" };
            left = new Label { Name = "left" };
            right = new Label { Name = "right" };
            panel.Controls.Add(left);
            panel.Controls.Add(right);
            return new object[] { text, check, combo, unselected, bar, data, new FormData(left, "Text"), new FormData(right, "Text") };
        }

        [Fact]
        public void SavedControlsAndDataLoadIntoFreshOnes()
        {
            string path = Path.Combine(Helpers.TempDir(), "settings.xml");
            TextBox text; CheckBox check; ComboBox combo, unselected; TextBar bar; NamedData data; Label left, right;
            var saved = new AppPersistence(path, Controls(out text, out check, out combo, out unselected, out bar, out data, out left, out right));
            // Non-ASCII text checks that the settings file keeps such characters intact.
            text.Text = "こんにちは";
            check.Checked = true;
            combo.SelectedIndex = 1;
            bar.Value = 42;
            data.Value = new int[] { 3, 1, 4 };
            left.Text = "L";
            right.Text = "R";
            // Every value is changed after construction and before save, so save writes the edited
            // state.
            saved.save();

            // This second, fresh set starts from defaults, so every matching value below must have
            // come from the file.
            var loaded = new AppPersistence(path, Controls(out text, out check, out combo, out unselected, out bar, out data, out left, out right));
            // Selecting y before load gives a non-default selection, so the assertion can show
            // that load left it as it was.
            unselected.SelectedIndex = 1;
            loaded.load();

            Assert.Equal("こんにちは", text.Text);
            Assert.True(check.Checked);
            Assert.Equal("b", combo.SelectedItem);
            Assert.Equal(42, bar.Value);
            Assert.Equal(new int[] { 3, 1, 4 }, data.Get<int[]>());
            // Two sibling members of the same name keep their own values.
            Assert.Equal("L", left.Text);
            Assert.Equal("R", right.Text);
            // The ComboBox saved with no selection stored null, which matches no item.
            Assert.Equal("y", unselected.SelectedItem);
        }
    }
}

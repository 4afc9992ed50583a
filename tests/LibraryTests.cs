/*
 * Tests smaller library pieces one at a time. MyEditor is tested as a PropertyGrid editor that
 * defers to a registered ICustomEditor. The tests also cover TransparentPanel's blended painting,
 * PropertyDictionaryWrapper reading and writing a caller's dictionary, and binary round trips of
 * the serialized macro types. The three DataGridView editing controls are driven directly, with no
 * grid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using KeyboardOverdrive.Common.Controls;
using KeyboardOverdrive.Controls;
using KeyboardOverdrive.Macros.Serialized;
using Xunit;

namespace Tests
{
    public class LibraryTests
    {
        /// <summary>
        /// Object for the PropertyGrid: Script is edited with MyEditor, and Fixed has the same
        /// editor but is read-only.
        /// </summary>
        public class Macro
        {
            [Editor(typeof(MyEditor), typeof(UITypeEditor))]
            public string Script { get; set; }

            [Editor(typeof(MyEditor), typeof(UITypeEditor)), ReadOnly(true)]
            public string Fixed { get; set; }
        }

        /// <summary>
        /// Registered by constructing a MyEditor with it, this editor upper-cases the text, so its
        /// use shows in the result.
        /// </summary>
        private class UpperCaseEditor : ICustomEditor
        {
            public string EditScript(object value)
            {
                return ((string)value).ToUpper();
            }
        }

        [Fact]
        public void MyEditorEditsAPropertyGridValueThroughTheRegisteredEditor()
        {
            using (Form form = new Form())
            {
                PropertyGrid properties = new PropertyGrid { SelectedObject = new Macro { Script = "run", Fixed = "kept" } };
                form.Controls.Add(properties);
                form.Show();
                // SelectedGridItem is one property row, and its Parent is the category that holds
                // both rows.
                GridItem[] items = properties.SelectedGridItem.Parent.GridItems.Cast<GridItem>().ToArray();
                // Property grid items serve as the ITypeDescriptorContext that GetEditStyle and
                // EditValue take.
                ITypeDescriptorContext script = (ITypeDescriptorContext)items.Single(i => i.Label == "Script");
                ITypeDescriptorContext fixedValue = (ITypeDescriptorContext)items.Single(i => i.Label == "Fixed");
                UITypeEditor editor = (UITypeEditor)script.PropertyDescriptor.GetEditor(typeof(UITypeEditor));

                Assert.IsType<MyEditor>(editor);
                Assert.Equal(UITypeEditorEditStyle.Modal, editor.GetEditStyle(script));
                // ReadOnly(true) turns the style to None, and so does a null context.
                Assert.Equal(UITypeEditorEditStyle.None, editor.GetEditStyle(fixedValue));
                Assert.Equal(UITypeEditorEditStyle.None, editor.GetEditStyle(null));
                // Before any ICustomEditor is registered, EditValue returns the value unchanged.
                Assert.Equal("run", editor.EditValue(script, script, "run"));

                // Constructing a new MyEditor changes what the editor already taken from the
                // attribute does, so the registration is shared across instances and stays in
                // place for later tests in the process.
                new MyEditor(new UpperCaseEditor());

                Assert.Equal("RUN", editor.EditValue(script, script, "run"));
            }
        }

        [Fact]
        public void TransparentPanelPaintsItsColourWithAlfaOverWhatLiesBeneath()
        {
            // Blue at Alfa 128 over red should blend to about half of each: 255 × 128 / 255 ≈ 128
            // blue and about 127 red, hence the 120–135 ranges and green 0.
            using (TransparentPanel panel = new TransparentPanel { BackColor = Color.Blue, Alfa = 128, Size = new Size(4, 4) })
            using (Bitmap beneath = new Bitmap(4, 4))
            using (Graphics graphics = Graphics.FromImage(beneath))
            {
                graphics.Clear(Color.Red);
                // OnPaint is protected, so it is called through reflection and paints straight
                // into the bitmap's Graphics rather than onto a screen.
                typeof(TransparentPanel).GetMethod("OnPaint", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(panel, new object[] { new PaintEventArgs(graphics, panel.ClientRectangle) });

                Color pixel = beneath.GetPixel(2, 2);
                Assert.InRange(pixel.R, 120, 135);
                Assert.Equal(0, pixel.G);
                Assert.InRange(pixel.B, 120, 135);
            }
        }

        [Fact]
        public void PropertyDictionaryWrapperReadsAndWritesTheCallersDictionary()
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string> { { "name", "macro" }, { "on", "True" }, { "off", "false" }, { "bad", "yes" } };
            PropertyDictionaryWrapper wrapper = new PropertyDictionaryWrapper(dictionary);

            Assert.Equal("macro", wrapper.GetValue("name"));
            Assert.Null(wrapper.GetValue("missing"));
            Assert.Equal("default", wrapper.GetValue("missing", "default"));
            // "True" and "false" both parse, so case does not matter; "yes" throws FormatException
            // instead of falling back to the default.
            Assert.True(wrapper.GetBooleanValue("on", false));
            Assert.False(wrapper.GetBooleanValue("off", true));
            // Only a missing key falls back to the given default.
            Assert.True(wrapper.GetBooleanValue("missing", true));
            Assert.Throws<FormatException>(() => wrapper.GetBooleanValue("bad", true));

            wrapper.SetValue("name", "other");
            wrapper.SetValue("added", "new");
            // Writes land in the caller's own dictionary, both for an existing key and for a new
            // one.
            Assert.Equal("other", dictionary["name"]);
            Assert.Equal("new", dictionary["added"]);
        }

        /// <summary>
        /// Serializes to memory with BinaryFormatter and reads the result back, which needs the
        /// types to be marked serializable.
        /// </summary>
        private static T RoundTrip<T>(T value)
        {
            BinaryFormatter formatter = new BinaryFormatter();
            using (MemoryStream stream = new MemoryStream())
            {
                formatter.Serialize(stream, value);
                stream.Position = 0;
                return (T)formatter.Deserialize(stream);
            }
        }

        [Fact]
        public void SerializedMacroTypesSurviveABinaryRoundTrip()
        {
            InputRemapping remapping = RoundTrip(new InputRemapping("Keyboard", "A", "Controller", "Button 1", true, true, new Dictionary<string, string> { { "speed", "2" } }));
            // Every field comes back as given, including an entry of the Properties dictionary.
            Assert.Equal(new object[] { "Keyboard", "A", "Controller", "Button 1", true, true, "2" },
                new object[] { remapping.FromDevice, remapping.FromInput, remapping.ToDevice, remapping.ToInput, remapping.IsAnalog, remapping.IsEnabled, remapping.Properties["speed"] });

            ProgramScope scope = RoundTrip(new ProgramScope("notepad.exe", "Untitled*", true, true));
            Assert.Equal(new object[] { "notepad.exe", "Untitled*", true, true }, new object[] { scope.Name, scope.Title, scope.IsMatchName, scope.UseWildcardMatch });
            // The three-argument constructor leaves UseWildcardMatch false.
            scope = RoundTrip(new ProgramScope("game.exe", "Game", false));
            Assert.Equal(new object[] { "game.exe", "Game", false, false }, new object[] { scope.Name, scope.Title, scope.IsMatchName, scope.UseWildcardMatch });
        }

        [Fact]
        public void TheDateTimeEditorShowsTheCellsTextAndGivesThePickedDateAndTime()
        {
            using (DataGridViewDateTimeControl editor = new DataGridViewDateTimeControl())
            {
                // DateTime.ToString and TryParse both use the current culture, so the text
                // round-trips whatever culture the test runs in.
                DateTime start = new DateTime(2026, 12, 13, 14, 30, 0);
                editor.EditingControlFormattedValue = start.ToString();
                Assert.Equal(start.ToString(), editor.GetEditingControlFormattedValue(DataGridViewDataErrorContexts.Commit));

                // The calendar supplies the date and the picker only its time of day, so the
                // picker's own date is dropped from the result.
                editor.Controls.OfType<MonthCalendar>().Single().SetDate(new DateTime(2027, 1, 2));
                editor.Controls.OfType<DateTimePicker>().Single().Value = new DateTime(2000, 1, 1, 8, 5, 0);

                Assert.Equal(new DateTime(2027, 1, 2, 8, 5, 0).ToString(), editor.GetEditingControlFormattedValue(DataGridViewDataErrorContexts.Commit));
                Assert.True(editor.EditingControlValueChanged);
            }
        }

        [Fact]
        public void TheMaskedEditorTakesTheColumnsMaskAndGivesTheEditedText()
        {
            DataGridViewMaskedEditColumn column = new DataGridViewMaskedEditColumn { Mask = "00:00", PromptChar = '#', ValidatingType = typeof(int) };
            using (DataGridViewMaskedEditControl editor = new DataGridViewMaskedEditControl())
            {
                // The column's settings are copied by hand here, since no grid cell does it.
                editor.ValidatingType = column.ValidatingType;
                editor.Mask = column.Mask;
                editor.PromptChar = column.PromptChar;
                editor.EditingControlFormattedValue = "12:34";
                Assert.Equal("12:34", editor.GetEditingControlFormattedValue(DataGridViewDataErrorContexts.Commit));

                // Mask 00:00 puts two digits on each side of the fixed colon, so 5678 reads back
                // as 56:78, literal included.
                editor.Text = "5678";

                Assert.Equal("56:78", editor.GetEditingControlFormattedValue(DataGridViewDataErrorContexts.Commit));
                Assert.True(editor.EditingControlValueChanged);
            }
        }

        [Fact]
        public void TheMultilineEditorTakesALineBreak()
        {
            using (DataGridViewMultilineTextBoxControl editor = new DataGridViewMultilineTextBoxControl())
            {
                editor.EditingControlFormattedValue = "first";
                // The editor keeps Shift+Enter even when the grid wants it, so a line break can be
                // typed.
                Assert.True(editor.EditingControlWantsInputKey(Keys.Enter | Keys.Shift, true));

                editor.AppendText(Environment.NewLine + "second");

                Assert.Equal("first" + Environment.NewLine + "second", editor.GetEditingControlFormattedValue(DataGridViewDataErrorContexts.Commit));
                // Lines splits the text at the line break into two entries.
                Assert.Equal(2, editor.Lines.Length);
            }
        }
    }
}

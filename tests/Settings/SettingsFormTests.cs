/*
 * Checks the settings window's load, OK, cancel and key-filter handlers by calling its private
 * handlers through reflection and reading its private text boxes. Message boxes shown by OK block
 * the call, so PressOk runs a WinForms timer that records and closes each one; the timer still
 * fires because the modal box pumps messages. Each test gets a new form and, through TestDatabase,
 * a new database whose defaults are Group 1 to Group 4 and 30 minutes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using NoteScraper_Settings;
using ValsaTra.Library.Utility;
using Xunit;

namespace Tests.Settings
{
    /// <summary>
    /// Drives the settings window through its own handlers, against a new database file.
    /// </summary>
    public class SettingsFormTests : TestDatabase
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own form.
        /// </summary>
        private readonly frmSettings form = new frmSettings();

        /// <summary>
        /// The controls are private fields, so they are fetched by name.
        /// </summary>
        private TextBox Box(string name) =>
            (TextBox)typeof(frmSettings).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);

        /// <summary>
        /// Each handler is invoked with the form as its sender.
        /// </summary>
        private void Call(string handler, EventArgs e) =>
            typeof(frmSettings).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { form, e });

        /// <summary>
        /// Presses OK and gives the texts of the message boxes it showed, closing each from a timer.
        /// </summary>
        private List<string> PressOk()
        {
            var shown = new List<string>();
            // Setting DialogResult ends the box's modal loop, which lets btnOk_Click carry on to
            // its next box or return. The timer is disposed once OK returns.
            using (var timer = new Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    // Every open form other than the settings window counts as a message box;
                    // ToList copies the list first because closing boxes changes OpenForms.
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f != form).ToList())
                    {
                        shown.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box));
                        box.DialogResult = DialogResult.OK;
                    }
                };
                timer.Start();
                Call("btnOk_Click", EventArgs.Empty);
            }
            return shown;
        }

        private string Stored(string name) => Data.GetSettingsByName(name).SettingValue;

        [Fact]
        public void TheWindowShowsTheStoredLabelsAndMinutes()
        {
            // Group 3 and the interval are changed before Load, so their boxes show the new values
            // while the other boxes show stored defaults.
            Data.UpdateSettingsValueByName(Groups.group_3.ToString(), "Home");
            Data.UpdateSettingsValueByName(Constants.RELOAD_INTERVAL, "90");
            Call("frmSettings_Load", EventArgs.Empty);
            Assert.Equal(new[] { "Group 1", "Group 2", "Home", "Group 4", "90" },
                new[] { "txtGroup1", "txtGroup2", "txtGroup3", "txtGroup4", "txtRecallMins" }.Select(n => Box(n).Text));
        }

        /// <summary>
        /// Empty or blank minutes get the prompt message; zero, anything over 720 and text with a
        /// non-digit get the range message.
        /// </summary>
        [Theory]
        [InlineData("", "Enter the minutes to reload")]
        [InlineData("  ", "Enter the minutes to reload")]
        [InlineData("0", "Please enter valid minutes to reload (max 720 minutes)")]
        [InlineData("721", "Please enter valid minutes to reload (max 720 minutes)")]
        [InlineData("1x", "Please enter valid minutes to reload (max 720 minutes)")]
        public void OkRefusesMissingOrOutOfRangeMinutesAndSavesNothing(string minutes, string message)
        {
            Call("frmSettings_Load", EventArgs.Empty);
            Box("txtGroup1").Text = "Changed";
            Box("txtRecallMins").Text = minutes;
            // Exactly one message is shown, and nothing is saved, not even the changed label.
            Assert.Equal(new[] { message }, PressOk());
            Assert.Equal("Group 1", Stored(Groups.group_1.ToString()));
            Assert.Equal("30", Stored(Constants.RELOAD_INTERVAL));
        }

        /// <summary>
        /// 1 and 720 are the two ends of the accepted range.
        /// </summary>
        [Theory]
        [InlineData("1")]
        [InlineData("720")]
        public void OkSavesTheLabelsAndMinutesKeepsBlankLabelsAndReloads(string minutes)
        {
            Call("frmSettings_Load", EventArgs.Empty);
            Box("txtGroup2").Text = "Work";
            Box("txtGroup4").Text = "   ";
            Box("txtRecallMins").Text = minutes;
            Assert.Equal(new[] { "Settings saved successfully" }, PressOk());
            Assert.Equal("Work", Stored(Groups.group_2.ToString()));
            Assert.Equal("Group 4", Stored(Groups.group_4.ToString()));
            Assert.Equal(minutes, Stored(Constants.RELOAD_INTERVAL));
            // A blank label is not saved, and the window reloads after saving, so the box shows
            // the stored Group 4 again.
            Assert.Equal("Group 4", Box("txtGroup4").Text);
        }

        [Fact]
        public void TheMinutesBoxTakesDigitsAndBackspaceOnly()
        {
            // Digits and backspace pass, leaving Handled false. Letters, the characters just
            // before '0' and after '9', a minus and a space are dropped.
            foreach (char c in "09\b")
            {
                var press = new KeyPressEventArgs(c);
                Call("txtRecallMins_KeyPress", press);
                Assert.False(press.Handled, "kept: " + (int)c);
            }
            foreach (char c in "a/:- ")
            {
                var press = new KeyPressEventArgs(c);
                Call("txtRecallMins_KeyPress", press);
                Assert.True(press.Handled, "dropped: " + c);
            }
        }

        [Fact]
        public void CancelClosesTheWindowWithoutSaving()
        {
            // The form is shown so that closing it disposes it; the minutes typed afterwards are
            // not saved.
            form.Show();
            Box("txtRecallMins").Text = "45";
            Call("btnClose_Click", EventArgs.Empty);
            Assert.True(form.IsDisposed);
            Assert.Equal("30", Stored(Constants.RELOAD_INTERVAL));
        }
    }
}

/*
 * Lets the user edit four group names and an auto-display reload interval, stored as named
 * settings through the shared Post_IT_Access instance. On load, BindControls reads each setting by
 * name and fills its text box. OK validates the interval, writes each non-blank group name and the
 * interval, and on success re-runs BindControls so the boxes show what is stored. A KeyPress
 * filter keeps typed input in the minutes box to digits and backspace, alongside its
 * three-character limit.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using CoreLibrary;
using ValsaTra.Library.Utility;

namespace NoteScraper_Settings
{
    public partial class frmSettings : Form
    {
        /// <summary>
        /// Character codes compared against e.KeyChar: backspace, '0' and '9'.
        /// </summary>
        const int BACKSPACE_KEY_VAL = 8;
        const int ZERO_KEY_VAL = 48;
        const int NINE_KEY_VAL = 57;

        int keyEntered;//character code of the last key pressed in the minutes box

        /// <summary>
        /// Constructor
        /// </summary>
        public frmSettings()
        {
            InitializeComponent();
            keyEntered = 0;
        }

        /// <summary>
        /// Paints the group box
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void gbSettings_Paint(object sender, PaintEventArgs e)
        {
            // Draws a separator inside the group box between the last group row, which ends at y
            // 167, and the auto-display title at y 199.
            e.Graphics.DrawLine(Pens.SlateGray, new PointF(20.0F, 183.5F), new PointF(216F, 183.5F));
        }

        /// <summary>
        /// Loads the form
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void frmSettings_Load(object sender, EventArgs e)
        {
            BindControls();
        }

        /// <summary>
        /// Sets the text box values
        /// </summary>
        private void BindControls()
        {
            Post_IT_Access postItAccess = Post_IT_Access.Instance;
            BESettings settings;
            // Group settings are keyed by the Groups enum member names; a null result leaves that
            // text box unchanged.
            settings = postItAccess.GetSettingsByName(Groups.group_1.ToString());
            if (settings != null)
                txtGroup1.Text = settings.SettingValue;
            settings = postItAccess.GetSettingsByName(Groups.group_2.ToString());
            if (settings != null)
                txtGroup2.Text = settings.SettingValue;
            settings = postItAccess.GetSettingsByName(Groups.group_3.ToString());
            if (settings != null)
                txtGroup3.Text = settings.SettingValue;
            settings = postItAccess.GetSettingsByName(Groups.group_4.ToString());
            if (settings != null)
                txtGroup4.Text = settings.SettingValue;
            settings = postItAccess.GetSettingsByName(Constants.RELOAD_INTERVAL);
            if (settings != null)
                txtRecallMins.Text = settings.SettingValue;
            //Selects on the first text box group by default.
            txtGroup1.Select();
            // Focus is set after all boxes are filled so the cursor starts in the first group
            // name.
            txtGroup1.Focus();
        }

        /// <summary>
        /// Cancel the form
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Validates the control values and updates the settings with the data entered on this form.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOk_Click(object sender, EventArgs e)
        {
            bool updated;
            int reloadMinutes;
            Post_IT_Access postItAccess = Post_IT_Access.Instance;

            // Blank or whitespace-only input is caught first so it gets its own message instead of
            // the range message.
            if (string.IsNullOrEmpty(txtRecallMins.Text.Trim()))
            {
                MessageBox.Show("Enter the minutes to reload", "Note_Scraper", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }

            // Accepts whole numbers from 1 to 720: "0" and "721" are rejected, "720" passes.
            // Nothing is saved when either check fails.
            if (!int.TryParse(txtRecallMins.Text.Trim(), out reloadMinutes) || reloadMinutes <= 0 || reloadMinutes > 720)
            {
                MessageBox.Show("Please enter valid minutes to reload (max 720 minutes)", "Note_Scraper", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }

            // A blank group name is skipped, so the value already stored for that group is kept.
            if (!(string.IsNullOrEmpty(txtGroup1.Text.Trim())))
            {
                updated= postItAccess.UpdateSettingsValueByName(Groups.group_1.ToString(),txtGroup1.Text);
            }

            if (!string.IsNullOrEmpty(txtGroup2.Text.Trim()))
            {              
                updated =postItAccess.UpdateSettingsValueByName(Groups.group_2.ToString(), txtGroup2.Text);
            }           

            if (!string.IsNullOrEmpty(txtGroup3.Text.Trim()))
            {
                updated=postItAccess.UpdateSettingsValueByName(Groups.group_3.ToString(), txtGroup3.Text);
            }

            if (!string.IsNullOrEmpty(txtGroup4.Text.Trim()))
            {               
                updated =postItAccess.UpdateSettingsValueByName(Groups.group_4.ToString(), txtGroup4.Text);
            }

            // The interval is always written, and only the result of this write decides whether
            // the success message shows.
            updated = postItAccess.UpdateSettingsValueByName(Constants.RELOAD_INTERVAL, txtRecallMins.Text);
            if (updated)
            {
                MessageBox.Show("Settings saved successfully", "Note_Scraper", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                // Reloading from storage makes the boxes match the saved values.
                this.BindControls();
            }
        }

        /// <summary>
        /// Handles the key strokes to allow only valid input
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtRecallMins_KeyPress(object sender, KeyPressEventArgs e)
        {
            // The key's character code decides acceptance: '5' is 53, inside 48 to 57, so it is
            // typed; 'a' is 97, so it is dropped.
            keyEntered = Convert.ToInt32(e.KeyChar);
            if (keyEntered != BACKSPACE_KEY_VAL)
            {
                if (keyEntered < ZERO_KEY_VAL || keyEntered > NINE_KEY_VAL)
                {
                    // Marking the event handled stops the character from reaching the text box.
                    e.Handled = true;
                }
            }
        }       
    }
}

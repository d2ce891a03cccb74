using System;
using System.Configuration;
using System.Drawing;
using System.Windows.Forms;

namespace welviZo
{
    /// <summary>
    /// Options: the program's appSettings, one box a setting. OK saves the changed values to the
    /// program's config file; Cancel leaves them.
    /// </summary>
    public class frmConfig : Form
    {
        private readonly Configuration m_config;
        private readonly DataGridView gridSettings = new DataGridView();

        public frmConfig()
        {
            Text = "Options";
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(560, 330);

            ExeConfigurationFileMap map = new ExeConfigurationFileMap();
            map.ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            m_config = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);

            gridSettings.Location = new Point(12, 12);
            gridSettings.Size = new Size(536, 270);
            gridSettings.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            gridSettings.AllowUserToAddRows = false;
            gridSettings.AllowUserToDeleteRows = false;
            gridSettings.RowHeadersVisible = false;
            gridSettings.Columns.Add("Setting", "Setting");
            gridSettings.Columns.Add("Value", "Value");
            gridSettings.Columns[0].ReadOnly = true;
            gridSettings.Columns[0].Width = 160;
            gridSettings.Columns[1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            foreach (KeyValueConfigurationElement setting in m_config.AppSettings.Settings)
                gridSettings.Rows.Add(setting.Key, setting.Value);

            Button cmdOK = new Button();
            cmdOK.Text = "OK";
            cmdOK.Location = new Point(392, 292);
            cmdOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            cmdOK.Click += cmdOK_Click;

            Button cmdCancel = new Button();
            cmdCancel.Text = "Cancel";
            cmdCancel.DialogResult = DialogResult.Cancel;
            cmdCancel.Location = new Point(473, 292);
            cmdCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

            Controls.Add(gridSettings);
            Controls.Add(cmdOK);
            Controls.Add(cmdCancel);
            AcceptButton = cmdOK;
            CancelButton = cmdCancel;
        }

        private void cmdOK_Click(object sender, EventArgs e)
        {
            try
            {
                gridSettings.EndEdit();
                bool changed = false;
                foreach (DataGridViewRow row in gridSettings.Rows)
                {
                    KeyValueConfigurationElement setting = m_config.AppSettings.Settings[(string)row.Cells[0].Value];
                    string value = Convert.ToString(row.Cells[1].Value);
                    if (setting.Value != value)
                    {
                        setting.Value = value;
                        changed = true;
                    }
                }
                if (changed)
                {
                    m_config.Save(ConfigurationSaveMode.Modified);
                    ConfigurationManager.RefreshSection("appSettings");
                    clsDisplay.Note("Options saved");
                }
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                clsDisplay.Unhandled(ex, "frmConfig OK");
            }
        }
    }
}

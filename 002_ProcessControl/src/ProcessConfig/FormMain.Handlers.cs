/*
 * Moves settings between this configuration form's controls and ApplicationConfig, and handles the
 * form's buttons, check boxes and focus events. InterfaceConfigToObject copies the controls into
 * ApplicationConfig's sections. EnableOrDisableControls, called from several check box handlers,
 * enables controls that depend on a check box and keeps two numeric boxes in step with their
 * config values through the shownTimeVerifyProcess and shownHistoricRecordLimit fields. Browse
 * buttons go through SetFile or SetPath, which put the chosen file or folder into a text box, and
 * Leave handlers mirror the file server host and port between the File Server and File Client
 * tabs. Saving checks one path conflict before calling Save, and the Guardian system-start check
 * box writes or removes a Run registry value as soon as it changes.
 */
#region Uses

using System;
using System.IO;
using System.Windows.Forms;
using System.Data;
using Microsoft.Win32;
using FrameWorkForm;
using FormComposite;
using System.Text;
using CustomFunction;
#endregion

namespace ProcessConfig
{
    public partial class FormMain : FormDefault
    {
        // Values last written into the two numeric controls by EnableOrDisableControls.
        private decimal? shownTimeVerifyProcess;
        /// <summary>
        /// Null until EnableOrDisableControls first runs. While null, the numeric box has not yet
        /// been filled from config, so its value is not copied back into config.
        /// </summary>
        private decimal? shownHistoricRecordLimit;
        /// <summary>
        /// Copies the control values into ApplicationConfig, overwriting what is there. Apart from
        /// the type conversions, nothing is checked here. Ports read through Convert.ToInt16 must
        /// fit in a short: a value of 40000 makes Convert throw an OverflowException, while fields
        /// read with an (int) cast take any value the control allows.
        /// </summary>
        private void InterfaceConfigToObject()
        {
            // GDB settings are taken as typed, and the password is stored in the form the masked
            // box returns.
            this.ApplicationConfig.GDB.Host = this.maskedTextBoxGDBHost.Text;
            this.ApplicationConfig.GDB.Port = Convert.ToInt16(this.numericUpDownPortGDB.Value);
            this.ApplicationConfig.GDB.Alias = this.textBoxAliasGDB.Text;
            this.ApplicationConfig.GDB.Driver = this.textBoxGDBDriver.Text;
            this.ApplicationConfig.GDB.Password = this.maskedTextBoxGDBPassword.Text;
            this.ApplicationConfig.GDB.User = this.textBoxGDBUser.Text;
            // When bit 0x1000 of VisibleOptions is clear, GDB is stored as inactive whatever
            // checkBoxGDBActive shows. For example, VisibleOptions 0x0FFF gives false and 0x1000
            // uses the check box.
            if ((this.VisibleOptions & 0x1000) == 0)
            {
                this.ApplicationConfig.GDB.Active = false;
            }
            else
            {
                this.ApplicationConfig.GDB.Active = this.checkBoxGDBActive.Checked;
            }

            // File Server
            this.ApplicationConfig.FileServer.Host = this.maskedTextBoxFileServerHost.Text;
            this.ApplicationConfig.FileServer.Path = this.maskedTextBoxFileServerPath.Text;
            this.ApplicationConfig.FileServer.AutoStart = this.checkBoxFileServerAutoStart.Checked;
            this.ApplicationConfig.FileServer.Active = this.checkBoxFileServerActive.Checked;
            // An (int) cast on the decimal Value drops any fractional part. The numeric boxes
            // normally hold whole numbers, so nothing is usually lost.
            this.ApplicationConfig.FileServer.ServerProcessPort = (int)this.numericUpDownFileServerServerProcessPort.Value;
            this.ApplicationConfig.FileServer.TargetPath = this.maskedTextBoxFileServerTargetPath.Text;
            this.ApplicationConfig.FileServer.TargetPathBackup = this.maskedTextBoxFileServerTargetPathBackup.Text;
            this.ApplicationConfig.FileServer.TargetPathExt = this.maskedTextBoxFileServerTargetPathExt.Text;
            this.ApplicationConfig.FileServer.TargetPathInvalid = this.maskedTextBoxFileServerTargetPathInvalid.Text;
            this.ApplicationConfig.FileServer.TargetPathXML = this.maskedTextBoxFileServerTargetPathXML.Text;

            // File Client
            this.ApplicationConfig.FileClient.Host = this.maskedTextBoxFileClientHost.Text;
            this.ApplicationConfig.FileClient.Path = this.maskedTextBoxFileClientPath.Text;
            this.ApplicationConfig.FileClient.AutoStart = this.checkBoxFileClientAutoStart.Checked;
            this.ApplicationConfig.FileClient.Active = this.checkBoxFileClientActive.Checked;
            this.ApplicationConfig.FileClient.ServerProcessPort = (int)this.numericUpDownFileClientServerProcessPort.Value;
            this.ApplicationConfig.FileClient.SourcePath = this.maskedTextBoxFileClientSourcePath.Text;
            this.ApplicationConfig.FileClient.TargetPathBackup = this.maskedTextBoxFileClientTargetPathBackup.Text;
            this.ApplicationConfig.FileClient.Filter = this.maskedTextBoxFileClientFilter.Text;
            this.ApplicationConfig.FileClient.FileServerHost = this.maskedTextBoxFileClientFileServerHost.Text;
            this.ApplicationConfig.FileClient.FileServerPort = (int)this.numericUpDownFileClientFileServerPort.Value;

            // Guard Tour
            this.ApplicationConfig.GuardTour.RecursiveInsert = this.checkBoxRecursiveInsert.Checked;
            this.ApplicationConfig.GuardTour.ShowMessageConfirmationEdit = this.checkBoxShowMessageConfirmationEdit.Checked;
            // Grid and menu record limits come straight from their numeric boxes, with no range
            // check beyond the controls' own Minimum and Maximum.
            this.ApplicationConfig.GuardTour.MaxRecordsToShowInGrid = (int)this.numericUpDownMaxRecordsToShowInGrid.Value;
            this.ApplicationConfig.GuardTour.MaxRecordsToShowInMenu = (int)this.numericUpDownMaxRecordsToShowInMenu.Value;
            this.ApplicationConfig.GuardTour.OpenReportViewAutomatic = this.checkBoxOpenReportViewAutomatic.Checked;
            this.ApplicationConfig.GuardTour.CloseWaitReportWindowAfterView = this.checkBoxCloseWaitReportWindowAfterView.Checked;
            this.ApplicationConfig.GuardTour.PathReportTargetFile = this.maskedTextBoxPathReportTargetFile.Text;
            this.ApplicationConfig.GuardTour.ReportScheduleEmailFrom = this.textBoxReportScheduleEmailFrom.Text;
            // Maps the checked radio button to MenuType: data tree is 1, tree is 2, desktop is 3,
            // and data tree with caption is 4. If none of the four is checked, MenuType keeps the
            // value it already had.
            if (this.radioButtonGuardTourMenuDataTree.Checked)
            {
                this.ApplicationConfig.GuardTour.MenuType = 1;
            }
            else if (this.radioButtonGuardTourMenuTree.Checked)
            {
                this.ApplicationConfig.GuardTour.MenuType = 2;
            }
            else if (this.radioButtonGuardTourMenuDeskTop.Checked)
            {
                this.ApplicationConfig.GuardTour.MenuType = 3;
            }
            else if (this.radioButtonGuardTourMenuDataTreeCaption.Checked)
            {
                this.ApplicationConfig.GuardTour.MenuType = 4;
            }

            // Report Send
            this.ApplicationConfig.Deployer.ServerProcessPort = (int)this.numericUpDownReportSendServerProcessPort.Value;
            this.ApplicationConfig.Deployer.MaxTrySendEmail = (int)this.numericUpDownReportSendMaxTrySendEmail.Value;
            this.ApplicationConfig.Deployer.MinTimeBetweenTrySendEmail = (int)this.numericUpDownReportSendMinTimeBetweenTrySendEmail.Value;
            this.ApplicationConfig.Deployer.SmtpPort = (int)this.numericUpDownReportSendSMTPPort.Value;
            this.ApplicationConfig.Deployer.PathReportTargetFile = this.maskedTextBoxReportSendPathReportTargetFile.Text;
            this.ApplicationConfig.Deployer.SmtpHost = this.maskedTextBoxReportSendSMTPHost.Text;
            this.ApplicationConfig.Deployer.SmtpUser = this.maskedTextBoxReportSendSMTPUser.Text;
            this.ApplicationConfig.Deployer.SmtpPassword = this.maskedTextBoxReportSendSMTPPassword.Text;

            // Create Report
            this.ApplicationConfig.CreateReport.Host = this.maskedTextBoxCreateReportHost.Text;
            this.ApplicationConfig.CreateReport.ServerProcessPort = Convert.ToInt16(this.numericUpDownCreateReportServerProcessPort.Value);
            this.ApplicationConfig.CreateReport.Path = this.maskedTextBoxCreateReportPath.Text;
            this.ApplicationConfig.CreateReport.AutoStart = this.checkBoxCreateReportAutoStart.Checked;
            this.ApplicationConfig.CreateReport.Active = this.checkBoxCreateReportActive.Checked;
            this.ApplicationConfig.CreateReport.PathReportTargetFile = this.maskedTextBoxCreateReportPathTargetFile.Text;

            // Deployer
            this.ApplicationConfig.Deployer.Host = this.maskedTextBoxReportSendHost.Text;
            // This second read goes through Convert.ToInt16, so here the Report Send port must fit
            // in a short.
            this.ApplicationConfig.Deployer.ServerProcessPort = Convert.ToInt16(this.numericUpDownReportSendServerProcessPort.Value);
            this.ApplicationConfig.Deployer.Path = this.maskedTextBoxReportSendPath.Text;
            this.ApplicationConfig.Deployer.AutoStart = this.checkBoxReportSendAutoStart.Checked;
            this.ApplicationConfig.Deployer.Active = this.checkBoxReportSendActive.Checked;

            // ImportDownload
            this.ApplicationConfig.ImportDownload.Host = this.maskedTextBoxImportDownloadHost.Text;
            this.ApplicationConfig.ImportDownload.ServerProcessPort = Convert.ToInt16(this.numericUpDownImportDownloadServerProcessPort.Value);
            this.ApplicationConfig.ImportDownload.Path = this.maskedTextBoxImportDownloadPath.Text;
            this.ApplicationConfig.ImportDownload.AutoStart = this.checkBoxImportDownloadAutoStart.Checked;
            this.ApplicationConfig.ImportDownload.Active = this.checkBoxImportDownloadActive.Checked;
            this.ApplicationConfig.ImportDownload.SourcePath = this.maskedTextBoxImportDownloadSourcePath.Text;
            this.ApplicationConfig.ImportDownload.TargetPathImported = this.maskedTextBoxImportDownloadTargetPathImported.Text;
            this.ApplicationConfig.ImportDownload.TargetPathInvalid = this.maskedTextBoxImportDownloadTargetPathInvalid.Text;

            // ProgramSchedule
            this.ApplicationConfig.ProgramSchedule.Host = this.maskedTextBoxExportProgramHost.Text;
            this.ApplicationConfig.ProgramSchedule.ServerProcessPort = Convert.ToInt16(this.numericUpDownExportProgramServerProcessPort.Value);
            this.ApplicationConfig.ProgramSchedule.Path = this.maskedTextBoxExportProgramPath.Text;
            this.ApplicationConfig.ProgramSchedule.AutoStart = this.checkBoxExportProgramAutoStart.Checked;
            this.ApplicationConfig.ProgramSchedule.Active = this.checkBoxExportProgramActive.Checked;
            this.ApplicationConfig.ProgramSchedule.PathToCreateFile = this.maskedTextBoxExportProgramPathToCreateFile.Text;
            this.ApplicationConfig.ProgramSchedule.LocalTransferFile = this.checkBoxLocalTransferFile.Checked;

            // RealTimePatrol
            this.ApplicationConfig.RealTimePatrol.Host = this.maskedTextBoxRealTimePatrolHost.Text;
            this.ApplicationConfig.RealTimePatrol.ServerProcessPort = Convert.ToInt16(this.numericUpDownRealTimePatrolServerProcessPort.Value);
            this.ApplicationConfig.RealTimePatrol.Path = this.maskedTextBoxRealTimePatrolPath.Text;
            this.ApplicationConfig.RealTimePatrol.AutoStart = this.checkBoxRealTimePatrolAutoStart.Checked;
            this.ApplicationConfig.RealTimePatrol.Active = this.checkBoxRealTimePatrolActive.Checked;
            this.ApplicationConfig.RealTimePatrol.TimeToCheckNewEvent = (int)this.numericUpDownRealTimePatrolTimeToCheckNewEvent.Value;
            this.ApplicationConfig.RealTimePatrol.TimeToReloadPatrol = (int)this.numericUpDownRealTimePatrolTimeToReloadPatrol.Value;
            this.ApplicationConfig.RealTimePatrol.Tolerance = (int)this.numericUpDownRealTimePatrolTolerance.Value;

            // CommCenter
            this.ApplicationConfig.CommCenter.Host = this.maskedTextBoxCommCenterHost.Text;
            this.ApplicationConfig.CommCenter.ServerProcessPort = Convert.ToInt16(this.numericUpDownCommCenterServerProcessPort.Value);
            this.ApplicationConfig.CommCenter.Path = this.maskedTextBoxCommCenterPath.Text;
            this.ApplicationConfig.CommCenter.AutoStart = this.checkBoxCommCenterAutoStart.Checked;
            this.ApplicationConfig.CommCenter.Active = this.checkBoxCommCenterActive.Checked;
            this.ApplicationConfig.CommCenter.SetGuardusClock = this.checkBoxCommCenterSetGuardusClock.Checked;
            this.ApplicationConfig.CommCenter.ClearGuardusData = this.checkBoxCommCenterClearGuardusData.Checked;
            this.ApplicationConfig.CommCenter.DownloadCollectorEnabled = this.checkBoxCommCenterDownloadCollectorEnabled.Checked;
            this.ApplicationConfig.CommCenter.DownloadNetEnabled = this.checkBoxCommCenterDownloadNetEnabled.Checked;
            this.ApplicationConfig.CommCenter.DownloadSerialEnabled = this.checkBoxCommCenterDownloadSerialEnabled.Checked;
            this.ApplicationConfig.CommCenter.DownloadUSBCableEnabled = this.checkBoxCommCenterDownloadUSBCableEnabled.Checked;
            this.ApplicationConfig.CommCenter.DownloadUSBEnabled = this.checkBoxCommCenterDownloadUSBEnabled.Checked;
            this.ApplicationConfig.CommCenter.DownloadCollectorNetEnabled = this.checkBoxCommCenterDownloadCollectorNetEnabled.Checked;
            this.ApplicationConfig.CommCenter.DownloadGPSEnabled = this.checkBoxCommCenterDownloadGPSEnabled.Checked;
            this.ApplicationConfig.CommCenter.DownloadActiveGuardEnabled = this.checkBoxCommCenterDownloadActiveGuardEnabled.Checked;
            this.ApplicationConfig.CommCenter.DownloadSerialPort = (int)this.numericUpDownCommCenterDownloadSerialPort.Value;
            this.ApplicationConfig.CommCenter.DownloadNetPort = (int)this.numericUpDownCommCenterDownloadNetPort.Value;
            this.ApplicationConfig.CommCenter.DownloadUSBCablePort = (int)this.numericUpDownCommCenterDownloadUSBCablePort.Value;
            this.ApplicationConfig.CommCenter.DownloadUSBCableAutomaticPort = this.checkBoxCommCenterDownloadUSBCableAutomaticPort.Checked;
            this.ApplicationConfig.CommCenter.DownloadCollectorNetPort = (int)this.numericUpDownCommCenterDownloadCollectorNetPort.Value;
            this.ApplicationConfig.CommCenter.DownloadGPSPort = (int)this.numericUpDownCommCenterDownloadGPSPort.Value;
            this.ApplicationConfig.CommCenter.DownloadActiveGuardPort = (int)this.numericUpDownCommCenterDownloadActiveGuardPort.Value;
            this.ApplicationConfig.CommCenter.PathBackup = this.maskedTextBoxCommCenterPathBackup.Text;
            this.ApplicationConfig.CommCenter.PathDownload = this.maskedTextBoxCommCenterPathDownload.Text;
            this.ApplicationConfig.CommCenter.PathInvalid = this.maskedTextBoxCommCenterPathInvalid.Text;
            this.ApplicationConfig.CommCenter.PathProgram = this.maskedTextBoxCommCenterPathProgram.Text;
            this.ApplicationConfig.CommCenter.PathDownloadCopy = this.maskedTextBoxCommCenterPathDownloadCopy.Text;
            this.ApplicationConfig.CommCenter.MakeDownloadCopy = this.checkBoxCommCenterMakeDownloadCopy.Checked;
            this.ApplicationConfig.CommCenter.PathDump = this.maskedTextBoxCommCenterPathDump.Text;
            this.ApplicationConfig.CommCenter.EnableHandshakeGuardusT = this.checkBoxCommCenterGuardusT.Checked;
            this.ApplicationConfig.CommCenter.EnableHandshakeGuardusG = this.checkBoxCommCenterGuardusG.Checked;
            this.ApplicationConfig.CommCenter.EnableHandshakeThePipe = this.checkBoxCommCenterThePipe.Checked;

            // ConvertDownloadUpload
            this.ApplicationConfig.ConvertDownloadUpload.Host = this.maskedTextBoxCommCenterHost.Text;
            this.ApplicationConfig.ConvertDownloadUpload.ServerProcessPort = Convert.ToInt16(this.numericUpDownConvertDownloadUploadServerProcessPort.Value);
            this.ApplicationConfig.ConvertDownloadUpload.Path = this.maskedTextBoxConvertDownloadUploadPath.Text;
            this.ApplicationConfig.ConvertDownloadUpload.AutoStart = this.checkBoxConvertDownloadUploadAutoStart.Checked;
            this.ApplicationConfig.ConvertDownloadUpload.Active = this.checkBoxConvertDownloadUploadActive.Checked;
            this.ApplicationConfig.ConvertDownloadUpload.PathBackup = this.maskedTextBoxConvertDownloadUploadPathBackup.Text;
            this.ApplicationConfig.ConvertDownloadUpload.PathDownload = this.maskedTextBoxConvertDownloadUploadPathDownload.Text;
            this.ApplicationConfig.ConvertDownloadUpload.PathInvalid = this.maskedTextBoxConvertDownloadUploadPathInvalid.Text;
            this.ApplicationConfig.ConvertDownloadUpload.PathProgram = this.maskedTextBoxConvertDownloadUploadPathProgram.Text;
            this.ApplicationConfig.ConvertDownloadUpload.PathXML = this.maskedTextBoxConvertDownloadUploadPathXML.Text;

            // Guardian
            this.ApplicationConfig.Guardian.TimeVerifyProcess = Convert.ToInt16(this.numericUpDownGuardianTimeVerifyProcess.Value);
            this.ApplicationConfig.Guardian.AutoStart = this.checkBoxGuardianAutoStart.Checked;
            this.ApplicationConfig.Guardian.AutoStartOnSystemStart = this.checkBoxGuardianAutoStartOnSystemStart.Checked;
            this.ApplicationConfig.Guardian.StopAndStartProcessWhenConfigChanged = this.checkBoxGuardianStopAndStartProcessWhenConfigChanged.Checked;

            // GuardTourManager
            this.ApplicationConfig.GuardTourManager.TimeVerifyProcess = Convert.ToInt16(this.numericUpDownGuardianTimeVerifyProcess.Value);
            // HistoricRecordLimit also passes through Convert.ToInt16, so values above 32767 throw
            // rather than truncate.
            this.ApplicationConfig.GuardTourManager.HistoricRecordLimit = Convert.ToInt16(this.numericUpDownGuardTourManagerHistoricRecordLimit.Value);

            // Map
            this.ApplicationConfig.Map.Key = this.textBoxMapKey.Text;
            this.ApplicationConfig.Map.Zoom = (int)this.numericUpDownMapZoom.Value;
            // Map type is stored as the combo box's SelectedIndex, which is -1 when nothing is
            // selected.
            this.ApplicationConfig.Map.Type = this.comboBoxMapType.SelectedIndex;
            this.ApplicationConfig.Map.EnableZoom = this.checkBoxMapEnableZoom.Checked;
            this.ApplicationConfig.Map.EnableFind = this.checkBoxMapEnableFind.Checked;
            this.ApplicationConfig.Map.EnableOverView = this.checkBoxMapEnableOverView.Checked;
            this.ApplicationConfig.Map.EnableSelectType = this.checkBoxMapEnableSelectType.Checked;

            // Both process credentials are parsed from text with Convert.ToUInt32. Empty text,
            // non-digits or a number above 4294967295 make Convert throw, and the assignments that
            // follow in this method are then skipped.
            this.ApplicationConfig.Process.Password = Convert.ToUInt32(this.maskedTextBoxGuardianProcessCommunicationPassword.Text);
            this.ApplicationConfig.Process.UserCode = Convert.ToUInt32(this.maskedTextBoxGuardianProcessCommunicationUser.Text);

            // If the box still shows the text form of ConfigLogText, LogText keeps its current
            // value. Any other text is stored as its CRC32 through CCustomFunction.CRC32.
            if (this.maskedTextBoxConfigPassword.Text != this.ConfigLogText.ToString())
            {
                this.ApplicationConfig.Process.LogText = CCustomFunction.CRC32(this.maskedTextBoxConfigPassword.Text);
            }
            // Runs after the CRC step, so an empty password box always stores 0, whatever the
            // comparison above decided.
            if (this.maskedTextBoxConfigPassword.Text.Length == 0)
            {
                this.ApplicationConfig.Process.LogText = 0u;
            }
        }

        /// <summary>
        /// Updates the Enabled state of controls that depend on a check box, and keeps the two
        /// GuardTourManager numeric boxes in step with config. Called from the check box handlers
        /// below. It is safe to call repeatedly, because each numeric box's last written value is
        /// remembered and only a change made since then is copied into config.
        /// </summary>
        private void EnableOrDisableControls()
        {
            // Each AutoStart check box can be edited only while its process's Active box is
            // checked. Its Checked value is left as it is, so a disabled box still keeps its
            // state.
            this.checkBoxFileServerAutoStart.Enabled = this.checkBoxFileServerActive.Checked;
            this.checkBoxImportDownloadAutoStart.Enabled = this.checkBoxImportDownloadActive.Checked;
            this.checkBoxCreateReportAutoStart.Enabled = this.checkBoxCreateReportActive.Checked;
            this.checkBoxReportSendAutoStart.Enabled = this.checkBoxReportSendActive.Checked;
            this.checkBoxRealTimePatrolAutoStart.Enabled = this.checkBoxRealTimePatrolActive.Checked;
            this.checkBoxExportProgramAutoStart.Enabled = this.checkBoxExportProgramActive.Checked;
            this.checkBoxFileClientAutoStart.Enabled = this.checkBoxFileClientActive.Checked;
            this.checkBoxCommCenterAutoStart.Enabled = this.checkBoxCommCenterActive.Checked;
            this.checkBoxConvertDownloadUploadAutoStart.Enabled = this.checkBoxConvertDownloadUploadActive.Checked;
            // Copies the numeric box into config only if it differs from what this method last
            // wrote into it, which means the user changed it. On the first call the field is null,
            // so the config value wins and is shown in the box.
            if (this.shownTimeVerifyProcess.HasValue && this.numericUpDownGuardianTimeVerifyProcess.Value != this.shownTimeVerifyProcess.Value)
            {
                this.ApplicationConfig.GuardTourManager.TimeVerifyProcess = (int)this.numericUpDownGuardianTimeVerifyProcess.Value;
            }
            // Raises a config value below the control's Minimum up to that Minimum before it is
            // shown. For example, config 0 with Minimum 5 becomes 5 in both config and box. The
            // config value must not exceed Maximum, because NumericUpDown.Value throws
            // ArgumentOutOfRangeException for values outside its range.
            if (this.ApplicationConfig.GuardTourManager.TimeVerifyProcess < numericUpDownGuardianTimeVerifyProcess.Minimum)
            {
                this.ApplicationConfig.GuardTourManager.TimeVerifyProcess = (int)numericUpDownGuardianTimeVerifyProcess.Minimum;
            }

            this.numericUpDownGuardianTimeVerifyProcess.Value = this.ApplicationConfig.GuardTourManager.TimeVerifyProcess;
            // Records what was just shown, so the next call can tell a user edit from this
            // method's own write.
            this.shownTimeVerifyProcess = this.numericUpDownGuardianTimeVerifyProcess.Value;

            // Same sequence as for TimeVerifyProcess: take a user edit, raise the value to
            // Minimum, show it, then remember it.
            if (this.shownHistoricRecordLimit.HasValue && this.numericUpDownGuardTourManagerHistoricRecordLimit.Value != this.shownHistoricRecordLimit.Value)
            {
                this.ApplicationConfig.GuardTourManager.HistoricRecordLimit = (int)this.numericUpDownGuardTourManagerHistoricRecordLimit.Value;
            }
            if (this.ApplicationConfig.GuardTourManager.HistoricRecordLimit < numericUpDownGuardTourManagerHistoricRecordLimit.Minimum)
            {
                this.ApplicationConfig.GuardTourManager.HistoricRecordLimit = (int)numericUpDownGuardTourManagerHistoricRecordLimit.Minimum;
            }
            this.numericUpDownGuardTourManagerHistoricRecordLimit.Value = this.ApplicationConfig.GuardTourManager.HistoricRecordLimit;
            this.shownHistoricRecordLimit = this.numericUpDownGuardTourManagerHistoricRecordLimit.Value;
            this.panelCommCenterDownloadSerialCOM.Enabled = this.checkBoxCommCenterDownloadSerialEnabled.Checked;
            this.checkBoxCommCenterDownloadUSBCableAutomaticPort.Enabled = this.checkBoxCommCenterDownloadUSBCableEnabled.Checked;
            // The USB cable COM panel needs the USB cable download enabled and the automatic port
            // unchecked. For example, enabled with automatic port on leaves the panel disabled,
            // because no manual port is used.
            this.panelCommCenterDownloadUSBCableCOM.Enabled = this.checkBoxCommCenterDownloadUSBCableEnabled.Checked && !this.checkBoxCommCenterDownloadUSBCableAutomaticPort.Checked;
            this.numericUpDownCommCenterDownloadNetPort.Enabled = this.checkBoxCommCenterDownloadNetEnabled.Checked;
            // The download copy path is editable only while MakeDownloadCopy is checked.
            this.maskedTextBoxCommCenterPathDownloadCopy.Enabled = this.checkBoxCommCenterMakeDownloadCopy.Checked;
            this.numericUpDownCommCenterDownloadCollectorNetPort.Enabled = this.checkBoxCommCenterDownloadCollectorNetEnabled.Checked;
            this.numericUpDownCommCenterDownloadGPSPort.Enabled = this.checkBoxCommCenterDownloadGPSEnabled.Checked;
            this.numericUpDownCommCenterDownloadActiveGuardPort.Enabled = this.checkBoxCommCenterDownloadActiveGuardEnabled.Checked;
        }

        /// <summary>
        /// Refuses to save when File Server and File Client are both active and the server's XML
        /// target path equals the client's source path. In that case it switches to the File Server
        /// tab, shows the message and focuses the conflicting box. The comparison is an exact,
        /// case-sensitive string match, so "C:\x\" and "c:\X\" are treated as different.
        /// </summary>
        private void buttonSaveConfig_Click(object sender, EventArgs e)
        {
            if (this.checkBoxFileServerActive.Checked && this.checkBoxFileClientActive.Checked && (this.maskedTextBoxFileServerTargetPathXML.Text == this.maskedTextBoxFileClientSourcePath.Text))
            {
                this.tabControlConfig.SelectTab(this.tabPageConfigFileServer);
                MessageBox.Show(Resources.GetString("FileClientAndFileServerCannotHaveSamePath"), Resources.GetString("Attention"));
                this.maskedTextBoxFileServerTargetPathXML.Focus();
            }
            else
            {
                try
                {
                    // The button is disabled while Save runs so it cannot be clicked again, and
                    // the finally block enables it again even if Save throws.
                    this.buttonSaveConfig.Enabled = false;
                    this.Save();
                }
                finally
                {
                    this.buttonSaveConfig.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Closes the form without saving.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void buttonTransferFileLocate_Click(object sender, EventArgs e)
        {
            this.SetFile(this.maskedTextBoxFileServerPath);
        }

        private void buttonImportDownloadLocation_Click(object sender, EventArgs e)
        {
            this.SetFile(this.maskedTextBoxImportDownloadPath);
        }

        private void buttonCreateReportLocation_Click(object sender, EventArgs e)
        {
            this.SetFile(this.maskedTextBoxCreateReportPath);
        }

        private void buttonReportSendLocation_Click(object sender, EventArgs e)
        {
            this.SetFile(this.maskedTextBoxReportSendPath);
        }

        /// <summary>
        /// Shows the file dialog and, on OK, writes the chosen file's full path into Target.
        /// MaskedTextBox does not derive from TextBox (both derive from TextBoxBase), so the two
        /// type checks are separate and at most one of them matches. Any other type, or Cancel,
        /// leaves the target unchanged.
        /// </summary>
        protected void SetFile(object Target)
        {
            if (this.openFileDialogLocation.ShowDialog() == DialogResult.OK)
            {
                if (Target is TextBox)
                {
                    ((TextBox)Target).Text = this.openFileDialogLocation.FileName;
                }
                if (Target is MaskedTextBox)
                {
                    ((MaskedTextBox)Target).Text = this.openFileDialogLocation.FileName;
                }
            }
        }

        private void buttonExportProgramLocation_Click(object sender, EventArgs e)
        {
            this.SetFile(this.maskedTextBoxExportProgramPath);
        }

        /// <summary>
        /// Shared CheckedChanged handler that reapplies every dependent Enabled state and re-syncs
        /// the numeric boxes.
        /// </summary>
        private void checkBoxEnableDisable(object sender, EventArgs e)
        {
            this.EnableOrDisableControls();
        }

        /// <summary>
        /// Writes or removes the "Guardian" value under the current user's Run key, which Windows
        /// reads to start programs at logon. The path is built from the parent of this executable's
        /// folder. For example, an executable in C:\App\ProcessConfig gives C:\App, which is passed
        /// to PathCombine with "Guardian" and "Guardian.exe".
        /// </summary>
        protected void RegisterAutoStart(bool Register)
        {
            string directoryName = Path.GetDirectoryName(Application.ExecutablePath);
            // Trims only when a separator exists after the first character. A folder with no
            // separator, or one found only at index 0, is used as it is.
            if (directoryName.LastIndexOf(Path.DirectorySeparatorChar) > 0)
            {
                directoryName = directoryName.Substring(0, directoryName.LastIndexOf(Path.DirectorySeparatorChar));
            }
            // The key is opened writable because SetValue and DeleteValue both need write access.
            RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run", true);
            if (Register)
            {
                key.SetValue("Guardian", CCustomFunction.PathCombine(false, new string[] { directoryName, "Guardian", "Guardian.exe" }));
            }
            else
            {
                // Passing false means no exception is thrown when the value is already absent, so
                // unregistering twice does no harm.
                key.DeleteValue("Guardian", false);
            }
        }

        /// <summary>
        /// Takes effect in the registry as soon as the box changes, not when the configuration is
        /// saved.
        /// </summary>
        private void checkBoxAutoStartOnSystemStart_CheckedChanged(object sender, EventArgs e)
        {
            this.RegisterAutoStart(this.checkBoxGuardianAutoStartOnSystemStart.Checked);
        }

        private void buttonConvertDownloadUploadLocate_Click(object sender, EventArgs e)
        {
            this.SetFile(this.maskedTextBoxConvertDownloadUploadPath);
        }

        private void buttonCommCenterLocate_Click(object sender, EventArgs e)
        {
            this.SetFile(this.maskedTextBoxCommCenterPath);
        }

        private void buttonFileClientPath_Click(object sender, EventArgs e)
        {
            this.SetFile(this.maskedTextBoxFileClientPath);
        }

        /// <summary>
        /// Clicking the COM label moves focus to its port box, so the label acts as a shortcut to
        /// that field.
        /// </summary>
        private void labelCommCenterDownloadSerialCOM_Click(object sender, EventArgs e)
        {
            this.numericUpDownCommCenterDownloadSerialPort.Focus();
        }

        private void labelCommCenterDownloadUSBCableCOM_Click(object sender, EventArgs e)
        {
            this.numericUpDownCommCenterDownloadUSBCablePort.Focus();
        }

        /// <summary>
        /// The File Client's target server port and the File Server's listening port are kept
        /// equal. Leaving either box copies its value into the other. NumericUpDown rejects values
        /// outside the other box's range by throwing.
        /// </summary>
        private void numericUpDownFileClientFileServerPort_Leave(object sender, EventArgs e)
        {
            this.numericUpDownFileServerServerProcessPort.Value = this.numericUpDownFileClientFileServerPort.Value;
        }

        /// <summary>
        /// Leaving the File Client's server host box copies its text into the File Server host box,
        /// and the handler below does the same in the other direction.
        /// </summary>
        private void maskedTextBoxFileClientFileServerHost_Leave(object sender, EventArgs e)
        {
            this.maskedTextBoxFileServerHost.Text = this.maskedTextBoxFileClientFileServerHost.Text;
        }

        private void numericUpDownFileServerServerProcessPort_Leave(object sender, EventArgs e)
        {
            this.numericUpDownFileClientFileServerPort.Value = this.numericUpDownFileServerServerProcessPort.Value;
        }

        private void maskedTextBoxFileServerHost_Leave(object sender, EventArgs e)
        {
            this.maskedTextBoxFileClientFileServerHost.Text = this.maskedTextBoxFileServerHost.Text;
        }

        private void buttonCommCenterDownloadFileCopy_Click(object sender, EventArgs e)
        {
            this.SetPath(this.maskedTextBoxCommCenterPathDownloadCopy);
        }

        private void checkBoxCommCenterDownloadFileCopy_CheckedChanged(object sender, EventArgs e)
        {
            this.EnableOrDisableControls();
        }

        private void buttonCommCenterPathProgram_Click(object sender, EventArgs e)
        {
            this.SetPath(this.maskedTextBoxCommCenterPathProgram);
        }

        private void buttonCommCenterPathInvalid_Click(object sender, EventArgs e)
        {
            this.SetPath(this.maskedTextBoxCommCenterPathInvalid);
        }

        private void buttonCommCenterPathBackup_Click(object sender, EventArgs e)
        {
            this.SetPath(this.maskedTextBoxCommCenterPathBackup);
        }

        private void buttonCommCenterPathDownload_Click(object sender, EventArgs e)
        {
            this.SetPath(this.maskedTextBoxCommCenterPathDownload);
        }

        private void buttonConvertDownloadUploadPathDownload_Click(object sender, EventArgs e)
        {
            this.SetPath(this.maskedTextBoxConvertDownloadUploadPathDownload);
        }

        private void buttonConvertDownloadUploadPathBackup_Click(object sender, EventArgs e)
        {
            this.SetPath(this.maskedTextBoxConvertDownloadUploadPathBackup);
        }

        private void buttonConvertDownloadUploadPathInvalid_Click(object sender, EventArgs e)
        {
            this.SetPath(this.maskedTextBoxConvertDownloadUploadPathInvalid);
        }

        private void buttonConvertDownloadUploadPathProgram_Click(object sender, EventArgs e)
        {
            this.SetPath(this.maskedTextBoxConvertDownloadUploadPathProgram);
        }

        private void buttonConvertDownloadUploadPathXML_Click(object sender, EventArgs e)
        {
            this.SetPath(this.maskedTextBoxConvertDownloadUploadPathXML);
        }

        private void buttonPathReportTargetFile_Click(object sender, EventArgs e)
        {
            this.SetPath(this.maskedTextBoxPathReportTargetFile);
        }

        /// <summary>
        /// Shows the folder dialog and, on OK, writes the chosen folder with a trailing separator,
        /// so later code can append file names directly. For example, choosing C:\Data gives
        /// "C:\Data\". A drive root, where SelectedPath already ends in a separator, gives a
        /// doubled one, such as "C:\\". Other target types, or Cancel, leave the target unchanged.
        /// </summary>
        protected void SetPath(object Target)
        {
            if (this.folderBrowserDialogLocation.ShowDialog() == DialogResult.OK)
            {
                if (Target is TextBox)
                {
                    ((TextBox)Target).Text = this.folderBrowserDialogLocation.SelectedPath + Path.DirectorySeparatorChar;
                }
                if (Target is MaskedTextBox)
                {
                    ((MaskedTextBox)Target).Text = this.folderBrowserDialogLocation.SelectedPath + Path.DirectorySeparatorChar;
                }
            }
        }

        private void buttonFileServerTargetPath_Click(object sender, EventArgs e)
        {
            this.SetPath(this.maskedTextBoxFileServerTargetPath);
        }

        private void buttonFileServerTargetPathXML_Click(object sender, EventArgs e)
        {
            this.SetPath(this.maskedTextBoxFileServerTargetPathXML);
        }

        private void buttonFileServerTargetPathBackup_Click(object sender, EventArgs e)
        {
            this.SetPath(this.maskedTextBoxFileServerTargetPathBackup);
        }

        private void buttonFileServerTargetPathExt_Click(object sender, EventArgs e)
        {
            this.SetPath(this.maskedTextBoxFileServerTargetPathExt);
        }

        private void buttonFileServerTargetPathInvalid_Click(object sender, EventArgs e)
        {
            this.SetPath(this.maskedTextBoxFileServerTargetPathInvalid);
        }

        private void buttonFileClientSourcePath_Click(object sender, EventArgs e)
        {
            this.SetPath(this.maskedTextBoxFileClientSourcePath);
        }

        private void buttonFileClientTargetPathBackup_Click(object sender, EventArgs e)
        {
            this.SetPath(this.maskedTextBoxFileClientTargetPathBackup);
        }

        private void buttonImportDownloadTargetPathImported_Click(object sender, EventArgs e)
        {
            this.SetPath(this.maskedTextBoxImportDownloadTargetPathImported);
        }

        private void buttonImportDownloadTargetPathInvalid_Click(object sender, EventArgs e)
        {
            this.SetPath(this.maskedTextBoxImportDownloadTargetPathInvalid);
        }

        private void buttonImportDownloadSourcePath_Click(object sender, EventArgs e)
        {
            this.SetPath(this.maskedTextBoxImportDownloadSourcePath);
        }

        private void buttonCreateReportPathTargetFile_Click(object sender, EventArgs e)
        {
            this.SetPath(this.maskedTextBoxCreateReportPathTargetFile);
        }

        private void buttonReportSendPathReportTargetFile_Click(object sender, EventArgs e)
        {
            this.SetPath(this.maskedTextBoxReportSendPathReportTargetFile);
        }

        private void buttonExportProgramPathToCreateFile_Click(object sender, EventArgs e)
        {
            this.SetPath(this.maskedTextBoxExportProgramPathToCreateFile);
        }

        /// <summary>
        /// No action is taken here. The historic record limit is read in EnableOrDisableControls
        /// and InterfaceConfigToObject.
        /// </summary>
        private void numericUpDownHistoricRecordLimit_ValueChanged(object sender, EventArgs e)
        {
        }

        private void buttonCommCenterPathDump_Click(object sender, EventArgs e)
        {
            this.SetPath(this.maskedTextBoxCommCenterPathDump);
        }

        /// <summary>
        /// Toggling the automatic port option changes whether the USB cable COM panel can be
        /// edited.
        /// </summary>
        private void checkBoxCommCenterDownloadUSBCableAutomaticPort_CheckedChanged(object sender, EventArgs e)
        {
            this.EnableOrDisableControls();
        }

        private void checkBoxCommCenterDownloadCollectorNet_CheckedChanged(object sender, EventArgs e)
        {
            this.EnableOrDisableControls();
        }

        /// <summary>
        /// Opens the About window through FormAbout.Start.
        /// </summary>
        private void buttonAbout_Click(object sender, EventArgs e)
        {
            FormAbout.Start();
        }

        private void checkBoxCommCenterDownloadGPSEnabled_CheckedChanged(object sender, EventArgs e)
        {
            this.EnableOrDisableControls();
        }

        private void checkBoxCommCenterDownloadActiveGuardEnabled_CheckedChanged(object sender, EventArgs e)
        {
            this.EnableOrDisableControls();
        }

        private void tabPageReportSend_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Disposes the designer's components container, if one was created, before the base form
        /// releases its own resources. Only the disposing path touches managed components.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}

// Left out of the build (see README): these methods of FormMain, moved here unchanged from
// FormMain.cs, are written against a config framework that exists nowhere in the four parts.
// FormMain.Config.cs and FormMain.Handlers.cs do the same work against the real config model.
using System;
using System.Windows.Forms;

namespace ProcessConfig {
    public partial class FormMain {
        #region Program definitions

        /// <summary>
        /// Builds the designer controls first. In the designer, DesignMode stops the constructor
        /// before ApplicationConfig is created, so code that can also run at design time must not
        /// assume ApplicationConfig is set.
        /// </summary>
        public FormMain() {
            InitializeComponent();

            // Set before the DesignMode check so it applies both in the designer and at run time.
            UseProgressBar = false;

            if (DesignMode)
                return;

            AppTitle = "Configurador";

            // One configuration object serves the whole form. VisibleOptions and ConfigLogText are
            // copied from it once here and are not reread later.
            ApplicationConfig = new ApplicationConfig.CApplicationConfig();

            // VisibleOptions is a bit set. Zero means no filter, and ClearForm then leaves every
            // tab page visible.
            VisibleOptions = ApplicationConfig.OptionsConfig;
            ConfigLogText = ApplicationConfig.ConfigLogText;
        }

        #endregion Program definitions
        /// <summary>
        /// Nothing runs in the designer. At run time the form opens by calling the settings handler
        /// with a null sender and null event args, so that handler must not use either of them.
        /// </summary>
        private void FormMain_Load(object sender, EventArgs e) {
            if (DesignMode)
                return;

            btnSettings_Click(null, null);
        }

        /// <summary>
        /// Writes the historic text under the TIME feature when the form closes. The fail entries
        /// are written first. The success entries are written on both branches. The Then branch
        /// checks that the fail list is not empty, and the Else branch checks that the success list
        /// is not empty. Closing is never cancelled here.
        /// </summary>
        private void FormMain_FormClosing(object sender, FormClosingEventArgs e) {
            SaveLogTextForFeature((uint)ApplicationConfig.EConfigProcess.TIME, FormatCommandHistoric(ApplicationConfig.EntitiesHistoricTextOnlyFail)).
                     Then((r) =>
                             SaveLogTextForFeature((uint)ApplicationConfig.EConfigProcess.TIME, FormatCommandHistoric(ApplicationConfig.EntitiesHistoricTextOnlySuccess)).
                                 When(() => !ApplicationConfig.EntitiesHistoricTextOnlyFail.IsEmptyData())
                         ).
                     Else(() => SaveLogTextForFeature((uint)ApplicationConfig.EConfigProcess.TIME, FormatCommandHistoric(ApplicationConfig.EntitiesHistoricTextOnlySuccess)).
                                    When(() => !ApplicationConfig.EntitiesHistoricTextOnlySuccess.IsEmptyData()));
        }

        #region Methods

        /// <summary>
        /// The counter uses the TIME process id and the timer settings taken from VERIFY_CONFIG.
        /// </summary>
        protected override CounterDefault GetCounterDefault() {
            return new CounterDefault(CounterDefault.CounterType.Other,
                                      (uint)ApplicationConfig.EConfigProcess.TIME,
                                      ApplicationConfig.ConfigParameters.VERIFY_CONFIG.UseDefault,
                                      ApplicationConfig.ConfigParameters.VERIFY_CONFIG.Timer);
        }

        /// <summary>
        /// Tag holds the tab title without its suffix, and " [-] " is always added to that stored
        /// title. When VisibleOptions is non-zero, each page is hidden after its title is stored. A
        /// later call therefore skips the hidden page and reuses its earlier Tag, so the suffix
        /// does not pile up.
        /// </summary>
        protected override void ClearForm(uint idState) {
            foreach (TabPage _eachPage in tabControlConfig.TabPages) {
                // When VisibleOptions is non-zero, a page that is already hidden keeps the Tag it
                // got on an earlier call.
                if ((0 == VisibleOptions) || _eachPage.Visible)
                    _eachPage.Tag = _eachPage.Text;

                if (0 != VisibleOptions)
                    _eachPage.Visible = false;

                // Example: a page titled "Mapa" becomes "Mapa [-] ".
                _eachPage.Text = string.Concat(_eachPage.Tag, " [-] ");
            }
        }

        #endregion Methods
        /// <summary>
        /// Saves only the settings of the selected tab. Each case builds a new config object,
        /// copies every control into it and calls Save. Text is trimmed. Check boxes are stored as
        /// 1 or 0. NumericUpDown values are cast from decimal to int, which drops any fractional
        /// part. Nothing is saved while an earlier wait for a process reply is still pending.
        /// </summary>
        private void buttonSaveConfig_Click(object sender, EventArgs e) {
            if (DesignMode)
                return;

            #region Config

            {
                if (!WaitingReturnFromProcessWithoutResponse) {
                    switch (tabControlConfig.SelectedIndex) {
                        default:
                            break;
                        // Tab 0 shows the button panel but has nothing to save here.
                        case 0: {
                                break;
                            }

                        case 1: {
                                ApplicationConfig.CConvertDownloadUploadConfig convertDownloadUploadConfig = new ApplicationConfig.CConvertDownloadUploadConfig();

                                convertDownloadUploadConfig.Host.Value = ((String)maskedTextBoxConvertDownloadUploadHost.Text).Trim();
                                convertDownloadUploadConfig.PathBackup.Value = ((String)maskedTextBoxConvertDownloadUploadPathBackup.Text).Trim();
                                convertDownloadUploadConfig.PathDownload.Value = ((String)maskedTextBoxConvertDownloadUploadPathDownload.Text).Trim();
                                convertDownloadUploadConfig.PathInvalid.Value = ((String)maskedTextBoxConvertDownloadUploadPathInvalid.Text).Trim();
                                convertDownloadUploadConfig.PathProgram.Value = ((String)maskedTextBoxConvertDownloadUploadPathProgram.Text).Trim();
                                convertDownloadUploadConfig.PathXML.Value = ((String)maskedTextBoxConvertDownloadUploadPathXML.Text).Trim();
                                convertDownloadUploadConfig.ServerPort.Value = (int)numericUpDownConvertDownloadUploadServerProcessPort.Value;
                                convertDownloadUploadConfig.AutoStart.Value = checkBoxConvertDownloadUploadAutoStart.Checked ? 1 : 0;
                                convertDownloadUploadConfig.Active.Value = checkBoxConvertDownloadUploadActive.Checked ? 1 : 0;

                                convertDownloadUploadConfig.Save();
                                break;
                            }

                        case 2: {
                                ApplicationConfig.CCommCenterConfig communCenterConfig = new ApplicationConfig.CCommCenterConfig();

                                communCenterConfig.DownloadEvmevel.EnableCollector.Value = checkBoxCommCenterDownloadCollectorEnabled.Checked ? 1 : 0;
                                communCenterConfig.DownloadEvmevel.EnableCollectorNET.Value = checkBoxCommCenterDownloadCollectorNetEnabled.Checked ? 1 : 0;
                                communCenterConfig.DownloadEvmevel.EnableGPS.Value = checkBoxCommCenterDownloadGPSEnabled.Checked ? 1 : 0;
                                communCenterConfig.DownloadEvmevel.EnableActiveGuard.Value = checkBoxCommCenterDownloadActiveGuardEnabled.Checked ? 1 : 0;
                                communCenterConfig.DownloadEvmevel.EnableSerial.Value = checkBoxCommCenterDownloadSerialEnabled.Checked ? 1 : 0;
                                communCenterConfig.DownloadEvmevel.EnableNetSocket.Value = checkBoxCommCenterDownloadNetEnabled.Checked ? 1 : 0;
                                communCenterConfig.DownloadEvmevel.EnableUSB.Value = checkBoxCommCenterDownloadUSBEnabled.Checked ? 1 : 0;

                                communCenterConfig.DownloadEvmevel.EnableUSBCable.Value = checkBoxCommCenterDownloadUSBCableEnabled.Checked ? 1 : 0;

                                communCenterConfig.DownloadEvmevel.ClearEvmevelData.Value = checkBoxCommCenterClearEvmevelData.Checked ? 1 : 0;
                                communCenterConfig.DownloadEvmevel.SetEvmevelClock.Value = checkBoxCommCenterSetEvmevelClock.Checked ? 1 : 0;

                                communCenterConfig.DownloadEvmevel.SetPortCollector.Value = (int)numericUpDownCommCenterDownloadCollectorNetPort.Value;
                                communCenterConfig.DownloadEvmevel.SetPortGPS.Value = (int)numericUpDownCommCenterDownloadGPSPort.Value;
                                communCenterConfig.DownloadEvmevel.SetPortActiveGuard.Value = (int)numericUpDownCommCenterDownloadActiveGuardPort.Value;
                                communCenterConfig.DownloadEvmevel.SetPortSerial.Value = (int)numericUpDownCommCenterDownloadSerialPort.Value;
                                communCenterConfig.DownloadEvmevel.SetPortNetSocket.Value = (int)numericUpDownCommCenterDownloadNetPort.Value;
                                communCenterConfig.DownloadEvmevel.SetPortUSB.Value = (int)numericUpDownCommCenterDownloadUSBCablePort.Value;

                                communCenterConfig.DownloadEvmevel.SetDeviceCOM.Value = labelCommCenterDownloadUSBCableCOM.Text;
                                communCenterConfig.DownloadEvmevel.SetAutomaticPortUSB.Value = checkBoxCommCenterDownloadUSBCableAutomaticPort.Checked ? 1 : 0;
                                communCenterConfig.DownloadEvmevel.SetCOM.Value = labelCommCenterDownloadSerialCOM.Text;

                                communCenterConfig.Host.Value = ((String)maskedTextBoxCommCenterHost.Text).Trim();
                                communCenterConfig.PathBackup.Value = ((String)maskedTextBoxCommCenterPathBackup.Text).Trim();
                                communCenterConfig.PathDownload.Value = ((String)maskedTextBoxCommCenterPathDownload.Text).Trim();
                                communCenterConfig.PathDownloadCopy.Value = ((String)maskedTextBoxCommCenterPathDownloadCopy.Text).Trim();
                                communCenterConfig.PathInvalid.Value = ((String)maskedTextBoxCommCenterPathInvalid.Text).Trim();
                                communCenterConfig.PathProgram.Value = ((String)maskedTextBoxCommCenterPathProgram.Text).Trim();
                                communCenterConfig.PathDump.Value = ((String)maskedTextBoxCommCenterPathDump.Text).Trim();
                                communCenterConfig.MakeDownloadCopy.Value = checkBoxCommCenterMakeDownloadCopy.Checked ? 1 : 0;
                                communCenterConfig.ServerPort.Value = (int)numericUpDownCommCenterServerProcessPort.Value;

                                communCenterConfig.Reader.THE_PIPE.Value = checkBoxCommCenterThePipe.Checked ? 1 : 0;
                                communCenterConfig.Reader.EVMEVEL_T.Value = checkBoxCommCenterEvmevelT.Checked ? 1 : 0;
                                communCenterConfig.Reader.EVMEVEL_G.Value = checkBoxCommCenterEvmevelG.Checked ? 1 : 0;

                                communCenterConfig.AutoStart.Value = checkBoxCommCenterAutoStart.Checked ? 1 : 0;
                                communCenterConfig.Active.Value = checkBoxCommCenterActive.Checked ? 1 : 0;

                                // After saving the comm center settings, this loop waits for the
                                // process reply, using TimeRangeUpdateConfig as the wait value. It
                                // repeats until the wait returns 0. The wait runs on the UI
                                // thread, so the form does not respond until the loop ends, and
                                // the loop never ends if 0 never comes back.
                                communCenterConfig.Save();

                                // Starts at Int32.MinValue, so any value left over before the
                                // first wait is non-zero.
                                Int32 retReasonFromWaitReturnFromProcessWithoutResponse = Int32.MinValue;

                                do {
                                    retReasonFromWaitReturnFromProcessWithoutResponse = WaitReturnFromProcessWithoutResponse(communCenterConfig.TimeRangeUpdateConfig.Value);
                                } while (retReasonFromWaitReturnFromProcessWithoutResponse != 0);
                                break;
                            }

                        case 5: {
                                ApplicationConfig.CFileClientConfig fileClientConfig = new ApplicationConfig.CFileClientConfig();

                                fileClientConfig.FileFilter.Value = ((String)maskedTextBoxFileClientFilter.Text).Trim();
                                fileClientConfig.FileServerHost.Value = ((String)maskedTextBoxFileClientFileServerHost.Text).Trim();
                                fileClientConfig.FileServerPort.Value = (int)numericUpDownFileClientFileServerPort.Value;
                                fileClientConfig.Host.Value = ((String)maskedTextBoxFileClientHost.Text).Trim();
                                fileClientConfig.ServerPort.Value = (int)numericUpDownFileClientServerProcessPort.Value;
                                fileClientConfig.SourcePath.Value = ((String)maskedTextBoxFileClientSourcePath.Text).Trim();
                                fileClientConfig.TargetPathBackup.Value = ((String)maskedTextBoxFileClientTargetPathBackup.Text).Trim();
                                fileClientConfig.AutoStart.Value = checkBoxFileClientAutoStart.Checked ? 1 : 0;
                                fileClientConfig.Active.Value = checkBoxFileClientActive.Checked ? 1 : 0;

                                fileClientConfig.Save();
                                break;
                            }

                        case 6: {
                                ApplicationConfig.CFileServerConfig fileServerConfig = new ApplicationConfig.CFileServerConfig();

                                fileServerConfig.FileFilter.Value = ((String)maskedTextBoxFileClientFilter.Text).Trim();
                                fileServerConfig.Host.Value = ((String)maskedTextBoxFileServerHost.Text).Trim();
                                fileServerConfig.Path.Value = ((String)maskedTextBoxFileServerPath.Text).Trim();
                                fileServerConfig.ServerPort.Value = (int)numericUpDownFileServerServerProcessPort.Value;
                                fileServerConfig.TargetPath.Value = ((String)maskedTextBoxFileServerTargetPath.Text).Trim();
                                fileServerConfig.TargetPathInvalid.Value = ((String)maskedTextBoxFileServerTargetPathInvalid.Text).Trim();
                                fileServerConfig.TargetPathExt.Value = ((String)maskedTextBoxFileServerTargetPathExt.Text).Trim();
                                fileServerConfig.TargetPathBackup.Value = ((String)maskedTextBoxFileServerTargetPathBackup.Text).Trim();
                                fileServerConfig.TargetPathXML.Value = ((String)maskedTextBoxFileServerTargetPathXML.Text).Trim();
                                fileServerConfig.AutoStart.Value = checkBoxFileServerAutoStart.Checked ? 1 : 0;
                                fileServerConfig.Active.Value = checkBoxFileServerActive.Checked ? 1 : 0;
                                fileServerConfig.LocalTransferFile.Value = checkBoxLocalTransferFile.Checked ? 1 : 0;

                                fileServerConfig.Save();
                                break;
                            }

                        case 9: {
                                ApplicationConfig.CImportDownloadConfig importDownloadConfig = new ApplicationConfig.CImportDownloadConfig();

                                importDownloadConfig.Host.Value = ((String)maskedTextBoxImportDownloadHost.Text).Trim();
                                importDownloadConfig.Path.Value = ((String)maskedTextBoxImportDownloadPath.Text).Trim();
                                importDownloadConfig.ServerPort.Value = (int)numericUpDownImportDownloadServerProcessPort.Value;
                                importDownloadConfig.SourcePath.Value = ((String)maskedTextBoxImportDownloadSourcePath.Text).Trim();
                                importDownloadConfig.TargetPathInvalid.Value = ((String)maskedTextBoxImportDownloadTargetPathInvalid.Text).Trim();
                                importDownloadConfig.TargetPathImported.Value = ((String)maskedTextBoxImportDownloadTargetPathImported.Text).Trim();
                                importDownloadConfig.AutoStart.Value = checkBoxImportDownloadAutoStart.Checked ? 1 : 0;
                                importDownloadConfig.Active.Value = checkBoxImportDownloadActive.Checked ? 1 : 0;

                                importDownloadConfig.Save();
                                break;
                            }

                        case 10: {
                                ApplicationConfig.CCreateReportConfig createReportConfig = new ApplicationConfig.CCreateReportConfig();

                                createReportConfig.Host.Value = ((String)maskedTextBoxCreateReportHost.Text).Trim();
                                createReportConfig.Path.Value = ((String)maskedTextBoxCreateReportPath.Text).Trim();
                                createReportConfig.ServerPort.Value = (int)numericUpDownCreateReportServerProcessPort.Value;
                                createReportConfig.TargetFile.Value = ((String)maskedTextBoxCreateReportPathTargetFile.Text).Trim();
                                createReportConfig.AutoStart.Value = checkBoxCreateReportAutoStart.Checked ? 1 : 0;
                                createReportConfig.Active.Value = checkBoxCreateReportActive.Checked ? 1 : 0;

                                createReportConfig.Save();
                                break;
                            }

                        case 12: {
                                ApplicationConfig.CReportSendConfig reportSendConfig = new ApplicationConfig.CReportSendConfig();

                                reportSendConfig.Host.Value = ((String)maskedTextBoxReportSendHost.Text).Trim();
                                reportSendConfig.Path.Value = ((String)maskedTextBoxReportSendPath.Text).Trim();
                                reportSendConfig.ServerPort.Value = (int)numericUpDownReportSendServerProcessPort.Value;
                                reportSendConfig.AutoStart.Value = checkBoxReportSendAutoStart.Checked ? 1 : 0;
                                reportSendConfig.Active.Value = checkBoxReportSendActive.Checked ? 1 : 0;
                                reportSendConfig.TargetFile.Value = ((String)maskedTextBoxReportSendPathReportTargetFile.Text).Trim();
                                reportSendConfig.SMTPHost.Value = ((String)maskedTextBoxReportSendSMTPHost.Text).Trim();
                                reportSendConfig.SMTPPort.Value = (int)numericUpDownReportSendSMTPPort.Value;
                                reportSendConfig.SMTPUser.Value = ((String)maskedTextBoxReportSendSMTPUser.Text).Trim();
                                reportSendConfig.SMTPPassword.Value = ((String)maskedTextBoxReportSendSMTPPassword.Text).Trim();
                                reportSendConfig.SMTPMaxTrySendEmail.Value = (int)numericUpDownReportSendMaxTrySendEmail.Value;
                                reportSendConfig.SMTPMinTimeBetweenTrySendEmail.Value = (int)numericUpDownReportSendMinTimeBetweenTrySendEmail.Value;

                                reportSendConfig.Save();
                                break;
                            }

                        case 13: {
                                ApplicationConfig.CExportProgramConfig exportProgramConfig = new ApplicationConfig.CExportProgramConfig();

                                exportProgramConfig.Host.Value = ((String)maskedTextBoxExportProgramHost.Text).Trim();
                                exportProgramConfig.Path.Value = ((String)maskedTextBoxExportProgramPath.Text).Trim();
                                exportProgramConfig.ServerPort.Value = (int)numericUpDownExportProgramServerProcessPort.Value;
                                exportProgramConfig.PathToCreateFile.Value = ((String)maskedTextBoxExportProgramPathToCreateFile.Text).Trim();
                                exportProgramConfig.AutoStart.Value = checkBoxExportProgramAutoStart.Checked ? 1 : 0;
                                exportProgramConfig.Active.Value = checkBoxExportProgramActive.Checked ? 1 : 0;

                                exportProgramConfig.Save();
                                break;
                            }

                        case 14: {
                                ApplicationConfig.CRealTimePatrolConfig realTimePatrolConfig = new ApplicationConfig.CRealTimePatrolConfig();

                                realTimePatrolConfig.Host.Value = ((String)maskedTextBoxRealTimePatrolHost.Text).Trim();
                                realTimePatrolConfig.Path.Value = ((String)maskedTextBoxRealTimePatrolPath.Text).Trim();
                                realTimePatrolConfig.ServerPort.Value = (int)numericUpDownRealTimePatrolServerProcessPort.Value;
                                realTimePatrolConfig.AutoStart.Value = checkBoxRealTimePatrolAutoStart.Checked ? 1 : 0;
                                realTimePatrolConfig.Active.Value = checkBoxRealTimePatrolActive.Checked ? 1 : 0;
                                realTimePatrolConfig.ToleranceMinutes.Value = (int)numericUpDownRealTimePatrolTolerance.Value;
                                realTimePatrolConfig.TimeToCheckNewEventMS.Value = (int)numericUpDownRealTimePatrolTimeToCheckNewEvent.Value;
                                realTimePatrolConfig.TimeToReloadPatrolMinute.Value = (int)numericUpDownRealTimePatrolTimeToReloadPatrol.Value;

                                realTimePatrolConfig.Save();
                                break;
                            }
                    }
                }
            }

            #endregion Config

            // Checked again because the comm center case can change the waiting state. On tab 9
            // the recursive insert flag is saved in addition to the import settings, as its own
            // config object.
            if (!WaitingReturnFromProcessWithoutResponse) {
                switch (tabControlConfig.SelectedIndex) {
                    default:
                        break;
                    case 9: {
                            ApplicationConfig.CRecursiveInsertConfig recursiveInsertConfig = new ApplicationConfig.CRecursiveInsertConfig();

                            recursiveInsertConfig.Active.Value = checkBoxRecursiveInsert.Checked ? 1 : 0;

                            recursiveInsertConfig.Save();
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Order matters here. FillConfig loads the new tab's values first, then the layout is
        /// adjusted, then the log view is updated. The handlers are called directly with null
        /// arguments, so they must not use sender or e.
        /// </summary>
        private void tabControlConfig_SelectedIndexChanged(object sender, EventArgs e) {
            FillConfig();
            tabControlConfig_Resize(null, null);
            textBoxLogTitle_SelectedIndexChanged(null, null);
        }

    }
}

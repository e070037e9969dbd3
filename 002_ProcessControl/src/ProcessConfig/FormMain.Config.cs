/*
 * Builds and drives the configuration window that lets a user edit the shared application
 * configuration object and write it back to disk. The constructor stores a bit mask of visible
 * options, makes sure the configuration folder exists, removes the tabs and hides the controls the
 * mask leaves out, and then loads the stored values into the controls. LoadConfig replaces the
 * config object with the loaded one and copies its fields into the controls through
 * ObjectToInterfaceConfig. That copy reads the same mask, so the mask must be stored first. Save
 * goes the other way, and when the database tab bit is set it also checks that the configured
 * database can be opened.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using FrameWorkForm;
using System.IO;
using ApplicationConfig;
using Globals;
using System.Diagnostics;

namespace ProcessConfig
{
    public partial class FormMain : FormDefault
    {
        public FormMain(uint VisibleOptions)
        {
            // The mask is stored before anything else because SetVisibleOptions and
            // ObjectToInterfaceConfig both test its bits. ObjectToInterfaceConfig reads the field,
            // not the parameter.
            this.VisibleOptions = VisibleOptions;

            InitializeComponent();
            // This first instance is only used to get the configuration path. LoadConfig later
            // replaces it with the object returned by Load.
            ApplicationConfig = new CApplicationConfig();
            if (!Directory.Exists(ApplicationConfig.GetConfigPath()))
            {
                Directory.CreateDirectory(ApplicationConfig.GetConfigPath());
            }
            // Tabs and controls are hidden before the values are loaded. ObjectToInterfaceConfig
            // then fills even the removed pages, but it forces the AutoStart and Active boxes of
            // any process whose tab bit is off to unchecked.
            SetVisibleOptions(VisibleOptions);
            LoadConfig();
            // A stored LogText of zero or uint.MaxValue skips the login prompt. Any other value is
            // passed to the login dialog, and the window only opens if that dialog returns OK.
            if (ApplicationConfig.Process.LogText > 0 && ApplicationConfig.Process.LogText != uint.MaxValue)
            {
                ApplicationForms.FormLogin frm = new ApplicationForms.FormLogin("", ApplicationConfig.Process.LogText);
                frm.ShowDialog();
                if (frm.DialogResult != DialogResult.OK)
                {
                    Application.Exit();
                    // Environment.Exit ends the process at once with exit code 0. Because of that,
                    // the constructor never returns and the main form is never shown after a
                    // failed or cancelled login.
                    System.Environment.Exit(0);
                }
            }
        }

        /// <summary>
        /// Remove uma aba na interface caso a opção não está entre as opções visiveis
        /// </summary>
        private void RemoveTab(uint TabsVisible, uint Tab, TabPage Page)
        {
            // This is a single-bit test against the mask. For example, with TabsVisible 0x5 and
            // Tab 0x2, 0x5 & 0x2 is 0, so the page is removed. With Tab 0x4 the result is 0x4 and
            // the page stays.
            if ((TabsVisible & Tab) == 0)
            {
                tabControlConfig.TabPages.Remove(Page);
            }
        }

        /// <summary>
        /// Configura as abas e controles que serão visiveis conforme as opções
        /// dos parametros de entrada do processo
        /// </summary>
        private void SetVisibleOptions(uint VisibleOptions)
        {
            // Bits 0x1 to 0x1000 each control one tab page. A mask of 0x3 keeps only the first two
            // pages listed here, and every other RemoveTab call below removes its page.
            RemoveTab(VisibleOptions, 0x1, tabPageGuardTour);
            RemoveTab(VisibleOptions, 0x2, tabPageConfigCommCenter);
            RemoveTab(VisibleOptions, 0x4, tabPageConvertDownloadUpload);
            RemoveTab(VisibleOptions, 0x8, tabPageConfigFileServer);
            RemoveTab(VisibleOptions, 0x10, tabPageConfigFileClient);
            RemoveTab(VisibleOptions, 0x20, tabPageConfigImport);
            RemoveTab(VisibleOptions, 0x40, tabPageConfigReport);
            RemoveTab(VisibleOptions, 0x80, tabPageReportSend);
            RemoveTab(VisibleOptions, 0x100, tabPageConfigExportProgram);
            RemoveTab(VisibleOptions, 0x200, tabPageRealTimePatrol);
            RemoveTab(VisibleOptions, 0x400, tabPageGuardian);
            RemoveTab(VisibleOptions, 0x800, tabPageGuardTourManager);
            RemoveTab(VisibleOptions, 0x1000, tabPageGDB);

            // Bits 0x4000, 0x8000 and 0x10000 do not remove tabs. They set the visibility of
            // single panels or controls inside the communication center page.
            panelCommCenterDownloadGPS.Visible =
                CVisibleOptions.Enabled(VisibleOptions, 0x4000);

            panelCommCenterDownloadActiveGuard.Visible =
                CVisibleOptions.Enabled(VisibleOptions, 0x8000);

            checkBoxCommCenterThePipe.Visible =
                CVisibleOptions.Enabled(VisibleOptions, 0x10000);

            // A hidden ThePipe check box is also disabled. Its Checked value is still filled from
            // the configuration in ObjectToInterfaceConfig.
            if (!checkBoxCommCenterThePipe.Visible)
            {
                checkBoxCommCenterThePipe.Enabled = false;
            }

            // Bit 0x2000 only controls the About button. For example, a mask of 0x1FFF keeps all
            // thirteen tabs but hides the button.
            if ((VisibleOptions & 0x2000) == 0)
                buttonAbout.Visible = false;
        }


        /// <summary>
        /// Faz a leitura do arquivo de configuração
        /// </summary>
        private void LoadConfig()
        {
            // The field is replaced by the object that Load returns. Every read in
            // ObjectToInterfaceConfig after this point uses the loaded values.
            ApplicationConfig = ApplicationConfig.Load();
            // A failed load or a failed register check only shows a warning. Loading goes on, and
            // the controls are filled from whatever Load returned. Both warnings can appear one
            // after the other.
            if (!ApplicationConfig.CheckLoad)
            {
                MessageBox.Show(Resources.GetString("CannotLoadFileConfig"), Resources.GetString("Attention"));
            }
            if (!ApplicationConfig.CheckRegister)
            {
                MessageBox.Show(Resources.GetString("CannotCheckFileConfig"), Resources.GetString("Attention"));
            }
            // Controls are filled before EnableOrDisableControls runs, so that call sees the
            // loaded check box states.
            ObjectToInterfaceConfig();
            // A fresh load shows the stored values; nothing in the two controls counts as an edit.
            shownTimeVerifyProcess = shownHistoricRecordLimit = null;
            EnableOrDisableControls();
        }

        protected bool CheckDataBase()
        {
            string path;
            string message;
            bool result = false;

            // The path is the folder that holds the executable. Its last segment is cut off to
            // reach the parent folder. For example, C:\App\Bin becomes C:\App, and the data module
            // reads its configuration from C:\App\ProGolWin.
            path = Path.GetDirectoryName(Application.ExecutablePath);
            // The cut only happens when a separator appears after the first character. A path
            // whose only separator is at index 0 is kept as it is.
            if (path.LastIndexOf(Path.DirectorySeparatorChar) > 0)
            {
                path = path.Substring(0, path.LastIndexOf(Path.DirectorySeparatorChar));
            }

            DataModule.CDataModuleTools.LoadConfig(Path.Combine(path, "ProGolWin"));

            // The database is opened with the alias from the data module's own loaded
            // configuration, not from this form's object.
            if (!DataModule.CDataModuleTools.OpenDatabase(DataModule.CDataModuleTools.ApplicationConfig.GDB.Alias))
            {
                // Errors left over from the failed open are cleared first. Then ShowError after
                // the creation step only reports problems from creating the database.
                ErrorControl.CErrorList.DeleteAll();
                message = string.Format(Resources.GetString("DataBaseNotExistWantCreate"), DataModule.CDataModuleTools.ApplicationConfig.GDB.Alias);
                // Cancelling this prompt leaves result false and nothing is created.
                if (MessageBox.Show(message, Resources.GetString("Attention"), MessageBoxButtons.OKCancel) == DialogResult.OK)
                {
                    // The script file is looked for in the executable's own folder, not in the
                    // parent folder used for the configuration above.
                    if (File.Exists(Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "DataBase.SQL")))
                    {
                        // Creation takes the alias from this form's configuration object. Save has
                        // just written that object from the controls.
                        DataModule.CDataModuleTools.CreateNewDataBase(ApplicationConfig.GDB.Alias, 1);
                        ErrorControl.CErrorList.ShowError();
                        result = true;
                    }
                    else
                    {
                        MessageBox.Show(Resources.GetString("CannotOpenFileDataBaseNotCreated"), Resources.GetString("Attention"));
                    }
                }
            }
            else
            {
                // Result is true when the database opened at once, or when the user confirmed and
                // the script file was found. It is false when the user cancelled or the script was
                // missing.
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Grava o arquivo de configuração
        /// </summary>
        public void Save()
        {
            // Control values are copied into the object before it is written. Without this step
            // Save would write the values as they were last loaded.
            InterfaceConfigToObject();
            ApplicationConfig.Save();
            // The database check runs only when the database tab bit 0x1000 is set. It runs after
            // the file is written, so the data module's LoadConfig reads the values just saved.
            if ((VisibleOptions & 0x1000) > 0)
            {
                CheckDataBase();
            }
            // The saved message is shown whatever CheckDataBase returned, even when the database
            // could not be opened or created.
            MessageBox.Show(Resources.GetString("ConfigurationSaved"), Resources.GetString("Attention"));
        }

        private void ObjectToInterfaceConfig()
        {
            // A stored number outside a NumericUpDown's Minimum and Maximum is clamped into that
            // range, and a map type outside the combo's items keeps the designer selection. Any
            // other exception still stops the fill at that point through the empty catch.
            try
            {
                maskedTextBoxGDBHost.Text = ApplicationConfig.GDB.Host;
                SetNumericValue(numericUpDownPortGDB, ApplicationConfig.GDB.Port);
                textBoxAliasGDB.Text = ApplicationConfig.GDB.Alias;
                textBoxGDBUser.Text = ApplicationConfig.GDB.User;
                textBoxGDBDriver.Text = ApplicationConfig.GDB.Driver;
                maskedTextBoxGDBPassword.Text = ApplicationConfig.GDB.Password;
                checkBoxGDBActive.Checked = ApplicationConfig.GDB.Active;

                maskedTextBoxFileServerHost.Text = ApplicationConfig.FileServer.Host;
                SetNumericValue(numericUpDownFileServerServerProcessPort, ApplicationConfig.FileServer.ServerProcessPort);
                maskedTextBoxFileServerPath.Text = ApplicationConfig.FileServer.Path;
                // When the file server tab bit 0x8 is off, its AutoStart and Active boxes are
                // shown unchecked whatever the file holds. The other process sections below follow
                // the same pattern with their own tab bits.
                if ((VisibleOptions & 0x8) > 0)
                {
                    checkBoxFileServerAutoStart.Checked = ApplicationConfig.FileServer.AutoStart;
                    checkBoxFileServerActive.Checked = ApplicationConfig.FileServer.Active;
                }
                else
                {
                    checkBoxFileServerAutoStart.Checked = false;
                    checkBoxFileServerActive.Checked = false;
                }
                maskedTextBoxFileServerTargetPath.Text = ApplicationConfig.FileServer.TargetPath;
                maskedTextBoxFileServerTargetPathBackup.Text = ApplicationConfig.FileServer.TargetPathBackup;
                maskedTextBoxFileServerTargetPathExt.Text = ApplicationConfig.FileServer.TargetPathExt;
                maskedTextBoxFileServerTargetPathInvalid.Text = ApplicationConfig.FileServer.TargetPathInvalid;
                maskedTextBoxFileServerTargetPathXML.Text = ApplicationConfig.FileServer.TargetPathXML;

                maskedTextBoxFileClientHost.Text = ApplicationConfig.FileClient.Host;
                SetNumericValue(numericUpDownFileClientServerProcessPort, ApplicationConfig.FileClient.ServerProcessPort);
                maskedTextBoxFileClientPath.Text = ApplicationConfig.FileClient.Path;
                maskedTextBoxFileClientFileServerHost.Text = ApplicationConfig.FileClient.FileServerHost;
                SetNumericValue(numericUpDownFileClientFileServerPort, ApplicationConfig.FileClient.FileServerPort);
                // This uses bit 0x10, the file client tab, with the same forced-unchecked rule
                // when the bit is off.
                if ((VisibleOptions & 0x10) > 0)
                {
                    checkBoxFileClientAutoStart.Checked = ApplicationConfig.FileClient.AutoStart;
                    checkBoxFileClientActive.Checked = ApplicationConfig.FileClient.Active;
                }
                else
                {
                    checkBoxFileClientAutoStart.Checked = false;
                    checkBoxFileClientActive.Checked = false;
                }
                maskedTextBoxFileClientSourcePath.Text = ApplicationConfig.FileClient.SourcePath;
                maskedTextBoxFileClientTargetPathBackup.Text = ApplicationConfig.FileClient.TargetPathBackup;
                maskedTextBoxFileClientFilter.Text = ApplicationConfig.FileClient.Filter;

                maskedTextBoxExportProgramPathToCreateFile.Text = ApplicationConfig.ProgramSchedule.PathToCreateFile;
                checkBoxLocalTransferFile.Checked = ApplicationConfig.ProgramSchedule.LocalTransferFile;

                // The guard tour settings are filled without any tab bit test, even when the guard
                // tour page was removed.
                checkBoxRecursiveInsert.Checked = ApplicationConfig.GuardTour.RecursiveInsert;
                checkBoxShowMessageConfirmationEdit.Checked = ApplicationConfig.GuardTour.ShowMessageConfirmationEdit;
                SetNumericValue(numericUpDownMaxRecordsToShowInGrid, ApplicationConfig.GuardTour.MaxRecordsToShowInGrid);
                SetNumericValue(numericUpDownMaxRecordsToShowInMenu, ApplicationConfig.GuardTour.MaxRecordsToShowInMenu);
                checkBoxOpenReportViewAutomatic.Checked = ApplicationConfig.GuardTour.OpenReportViewAutomatic;
                checkBoxCloseWaitReportWindowAfterView.Checked = ApplicationConfig.GuardTour.CloseWaitReportWindowAfterView;
                maskedTextBoxPathReportTargetFile.Text = ApplicationConfig.GuardTour.PathReportTargetFile;
                textBoxReportScheduleEmailFrom.Text = ApplicationConfig.GuardTour.ReportScheduleEmailFrom;
                // Each radio button is set from its own comparison, so a MenuType outside 1 to 4
                // leaves all four unchecked. For example, MenuType 3 checks only the desktop
                // option.
                radioButtonGuardTourMenuDataTree.Checked = ApplicationConfig.GuardTour.MenuType == 1;
                radioButtonGuardTourMenuTree.Checked = ApplicationConfig.GuardTour.MenuType == 2;
                radioButtonGuardTourMenuDeskTop.Checked = ApplicationConfig.GuardTour.MenuType == 3;
                radioButtonGuardTourMenuDataTreeCaption.Checked = ApplicationConfig.GuardTour.MenuType == 4;

                SetNumericValue(numericUpDownReportSendMaxTrySendEmail, ApplicationConfig.Deployer.MaxTrySendEmail);
                SetNumericValue(numericUpDownReportSendMinTimeBetweenTrySendEmail, ApplicationConfig.Deployer.MinTimeBetweenTrySendEmail);
                SetNumericValue(numericUpDownReportSendSMTPPort, ApplicationConfig.Deployer.SmtpPort);
                maskedTextBoxReportSendPathReportTargetFile.Text = ApplicationConfig.Deployer.PathReportTargetFile;
                maskedTextBoxReportSendSMTPHost.Text = ApplicationConfig.Deployer.SmtpHost;
                maskedTextBoxReportSendSMTPUser.Text = ApplicationConfig.Deployer.SmtpUser;
                maskedTextBoxReportSendSMTPPassword.Text = ApplicationConfig.Deployer.SmtpPassword;

                maskedTextBoxCreateReportHost.Text = ApplicationConfig.CreateReport.Host;
                SetNumericValue(numericUpDownCreateReportServerProcessPort, ApplicationConfig.CreateReport.ServerProcessPort);
                maskedTextBoxCreateReportPath.Text = ApplicationConfig.CreateReport.Path;
                // The report creation section is gated by bit 0x40, while report sending below
                // uses bit 0x80. Both sections share the Deployer and CreateReport objects with
                // the fields filled elsewhere in this method.
                if ((VisibleOptions & 0x40) > 0)
                {
                    checkBoxCreateReportAutoStart.Checked = ApplicationConfig.CreateReport.AutoStart;
                    checkBoxCreateReportActive.Checked = ApplicationConfig.CreateReport.Active;
                }
                else
                {
                    checkBoxCreateReportAutoStart.Checked = false;
                    checkBoxCreateReportActive.Checked = false;
                }
                maskedTextBoxCreateReportPathTargetFile.Text = ApplicationConfig.CreateReport.PathReportTargetFile;

                maskedTextBoxReportSendHost.Text = ApplicationConfig.Deployer.Host;
                SetNumericValue(numericUpDownReportSendServerProcessPort, ApplicationConfig.Deployer.ServerProcessPort);
                maskedTextBoxReportSendPath.Text = ApplicationConfig.Deployer.Path;
                if ((VisibleOptions & 0x80) > 0)
                {
                    checkBoxReportSendAutoStart.Checked = ApplicationConfig.Deployer.AutoStart;
                    checkBoxReportSendActive.Checked = ApplicationConfig.Deployer.Active;
                }
                else
                {
                    checkBoxReportSendAutoStart.Checked = false;
                    checkBoxReportSendActive.Checked = false;
                }

                maskedTextBoxExportProgramHost.Text = ApplicationConfig.ProgramSchedule.Host;
                SetNumericValue(numericUpDownExportProgramServerProcessPort, ApplicationConfig.ProgramSchedule.ServerProcessPort);
                maskedTextBoxExportProgramPath.Text = ApplicationConfig.ProgramSchedule.Path;
                // The export program AutoStart and Active boxes follow bit 0x100. The path field
                // for this section was already filled further up from the same ProgramSchedule
                // object.
                if ((VisibleOptions & 0x100) > 0)
                {
                    checkBoxExportProgramAutoStart.Checked = ApplicationConfig.ProgramSchedule.AutoStart;
                    checkBoxExportProgramActive.Checked = ApplicationConfig.ProgramSchedule.Active;
                }
                else
                {
                    checkBoxExportProgramAutoStart.Checked = false;
                    checkBoxExportProgramActive.Checked = false;
                }

                maskedTextBoxImportDownloadHost.Text = ApplicationConfig.ImportDownload.Host;
                SetNumericValue(numericUpDownImportDownloadServerProcessPort, ApplicationConfig.ImportDownload.ServerProcessPort);
                maskedTextBoxImportDownloadPath.Text = ApplicationConfig.ImportDownload.Path;
                // The import section sets Active before AutoStart, the opposite of the other
                // sections. Both end up unchecked when bit 0x20 is off.
                if ((VisibleOptions & 0x20) > 0)
                {
                    checkBoxImportDownloadActive.Checked = ApplicationConfig.ImportDownload.Active;
                    checkBoxImportDownloadAutoStart.Checked = ApplicationConfig.ImportDownload.AutoStart;
                }
                else
                {
                    checkBoxImportDownloadActive.Checked = false;
                    checkBoxImportDownloadAutoStart.Checked = false;
                }
                maskedTextBoxImportDownloadSourcePath.Text = ApplicationConfig.ImportDownload.SourcePath;
                maskedTextBoxImportDownloadTargetPathImported.Text = ApplicationConfig.ImportDownload.TargetPathImported;
                maskedTextBoxImportDownloadTargetPathInvalid.Text = ApplicationConfig.ImportDownload.TargetPathInvalid;

                maskedTextBoxRealTimePatrolHost.Text = ApplicationConfig.RealTimePatrol.Host;
                maskedTextBoxRealTimePatrolPath.Text = ApplicationConfig.RealTimePatrol.Path;
                // The real time patrol port and timing values are not filled here. They are set
                // further down, after the guardian fields.
                if ((VisibleOptions & 0x200) > 0)
                {
                    checkBoxRealTimePatrolAutoStart.Checked = ApplicationConfig.RealTimePatrol.AutoStart;
                    checkBoxRealTimePatrolActive.Checked = ApplicationConfig.RealTimePatrol.Active;
                }
                else
                {
                    checkBoxRealTimePatrolAutoStart.Checked = false;
                    checkBoxRealTimePatrolActive.Checked = false;
                }

                maskedTextBoxCommCenterHost.Text = ApplicationConfig.CommCenter.Host;
                SetNumericValue(numericUpDownCommCenterServerProcessPort, ApplicationConfig.CommCenter.ServerProcessPort);
                maskedTextBoxCommCenterPath.Text = ApplicationConfig.CommCenter.Path;
                // The communication center gate uses bit 0x2. The clock, clear-data and download
                // settings that follow are filled without any bit test.
                if ((VisibleOptions & 0x2) > 0)
                {
                    checkBoxCommCenterAutoStart.Checked = ApplicationConfig.CommCenter.AutoStart;
                    checkBoxCommCenterActive.Checked = ApplicationConfig.CommCenter.Active;
                }
                else
                {
                    checkBoxCommCenterAutoStart.Checked = false;
                    checkBoxCommCenterActive.Checked = false;
                }
                checkBoxCommCenterSetGuardusClock.Checked = ApplicationConfig.CommCenter.SetGuardusClock;
                checkBoxCommCenterClearGuardusData.Checked = ApplicationConfig.CommCenter.ClearGuardusData;

                checkBoxCommCenterDownloadCollectorEnabled.Checked = ApplicationConfig.CommCenter.DownloadCollectorEnabled;
                checkBoxCommCenterDownloadNetEnabled.Checked = ApplicationConfig.CommCenter.DownloadNetEnabled;
                checkBoxCommCenterDownloadSerialEnabled.Checked = ApplicationConfig.CommCenter.DownloadSerialEnabled;
                checkBoxCommCenterDownloadUSBCableEnabled.Checked = ApplicationConfig.CommCenter.DownloadUSBCableEnabled;
                checkBoxCommCenterDownloadUSBEnabled.Checked = ApplicationConfig.CommCenter.DownloadUSBEnabled;
                checkBoxCommCenterDownloadCollectorNetEnabled.Checked = ApplicationConfig.CommCenter.DownloadCollectorNetEnabled;
                checkBoxCommCenterDownloadGPSEnabled.Checked = ApplicationConfig.CommCenter.DownloadGPSEnabled;
                checkBoxCommCenterDownloadActiveGuardEnabled.Checked = ApplicationConfig.CommCenter.DownloadActiveGuardEnabled;

                // Port values for the serial, network and USB cable downloads go through
                // SetNumericValue. A stored port outside a control's range is shown clamped rather
                // than raising an error.
                SetNumericValue(numericUpDownCommCenterDownloadSerialPort, ApplicationConfig.CommCenter.DownloadSerialPort);
                SetNumericValue(numericUpDownCommCenterDownloadNetPort, ApplicationConfig.CommCenter.DownloadNetPort);
                SetNumericValue(numericUpDownCommCenterDownloadUSBCablePort, ApplicationConfig.CommCenter.DownloadUSBCablePort);

                checkBoxCommCenterDownloadUSBCableAutomaticPort.Checked = ApplicationConfig.CommCenter.DownloadUSBCableAutomaticPort;
                SetNumericValue(numericUpDownCommCenterDownloadCollectorNetPort, ApplicationConfig.CommCenter.DownloadCollectorNetPort);
                SetNumericValue(numericUpDownCommCenterDownloadGPSPort, ApplicationConfig.CommCenter.DownloadGPSPort);
                SetNumericValue(numericUpDownCommCenterDownloadActiveGuardPort, ApplicationConfig.CommCenter.DownloadActiveGuardPort);
                maskedTextBoxCommCenterPathBackup.Text = ApplicationConfig.CommCenter.PathBackup;
                maskedTextBoxCommCenterPathDownload.Text = ApplicationConfig.CommCenter.PathDownload;
                maskedTextBoxCommCenterPathInvalid.Text = ApplicationConfig.CommCenter.PathInvalid;
                maskedTextBoxCommCenterPathProgram.Text = ApplicationConfig.CommCenter.PathProgram;
                maskedTextBoxCommCenterPathDownloadCopy.Text = ApplicationConfig.CommCenter.PathDownloadCopy;
                maskedTextBoxCommCenterPathDump.Text = ApplicationConfig.CommCenter.PathDump;
                checkBoxCommCenterMakeDownloadCopy.Checked = ApplicationConfig.CommCenter.MakeDownloadCopy;
                checkBoxCommCenterGuardusT.Checked = ApplicationConfig.CommCenter.EnableHandshakeGuardusT;
                checkBoxCommCenterGuardusG.Checked = ApplicationConfig.CommCenter.EnableHandshakeGuardusG;
                // This is filled even when bit 0x10000 hid and disabled the check box in
                // SetVisibleOptions.
                checkBoxCommCenterThePipe.Checked = ApplicationConfig.CommCenter.EnableHandshakeThePipe;

                maskedTextBoxConvertDownloadUploadHost.Text = ApplicationConfig.ConvertDownloadUpload.Host;
                SetNumericValue(numericUpDownConvertDownloadUploadServerProcessPort, ApplicationConfig.ConvertDownloadUpload.ServerProcessPort);
                maskedTextBoxConvertDownloadUploadPath.Text = ApplicationConfig.ConvertDownloadUpload.Path;
                // The convert download and upload section uses bit 0x4, the same bit that decides
                // whether its tab page is kept.
                if ((VisibleOptions & 0x4) > 0)
                {
                    checkBoxConvertDownloadUploadAutoStart.Checked = ApplicationConfig.ConvertDownloadUpload.AutoStart;
                    checkBoxConvertDownloadUploadActive.Checked = ApplicationConfig.ConvertDownloadUpload.Active;
                }
                else
                {
                    checkBoxConvertDownloadUploadAutoStart.Checked = false;
                    checkBoxConvertDownloadUploadActive.Checked = false;
                }
                maskedTextBoxConvertDownloadUploadPathBackup.Text = ApplicationConfig.ConvertDownloadUpload.PathBackup;
                maskedTextBoxConvertDownloadUploadPathDownload.Text = ApplicationConfig.ConvertDownloadUpload.PathDownload;
                maskedTextBoxConvertDownloadUploadPathInvalid.Text = ApplicationConfig.ConvertDownloadUpload.PathInvalid;
                maskedTextBoxConvertDownloadUploadPathProgram.Text = ApplicationConfig.ConvertDownloadUpload.PathProgram;
                maskedTextBoxConvertDownloadUploadPathXML.Text = ApplicationConfig.ConvertDownloadUpload.PathXML;

                // The guardian check boxes are loaded directly, with no test on the guardian tab
                // bit 0x400, unlike the process sections above.
                SetNumericValue(numericUpDownGuardianTimeVerifyProcess, ApplicationConfig.Guardian.TimeVerifyProcess);
                checkBoxGuardianAutoStart.Checked = ApplicationConfig.Guardian.AutoStart;
                checkBoxGuardianAutoStartOnSystemStart.Checked = ApplicationConfig.Guardian.AutoStartOnSystemStart;
                checkBoxGuardianStopAndStartProcessWhenConfigChanged.Checked = ApplicationConfig.Guardian.StopAndStartProcessWhenConfigChanged;

                // These are the real time patrol values left out of its earlier section. If an
                // exception is thrown before this point, they keep their designer values.
                SetNumericValue(numericUpDownRealTimePatrolServerProcessPort, ApplicationConfig.RealTimePatrol.ServerProcessPort);
                SetNumericValue(numericUpDownRealTimePatrolTimeToCheckNewEvent, ApplicationConfig.RealTimePatrol.TimeToCheckNewEvent);
                SetNumericValue(numericUpDownRealTimePatrolTimeToReloadPatrol, ApplicationConfig.RealTimePatrol.TimeToReloadPatrol);
                SetNumericValue(numericUpDownRealTimePatrolTolerance, ApplicationConfig.RealTimePatrol.Tolerance);

                textBoxMapKey.Text = ApplicationConfig.Map.Key;
                SetNumericValue(numericUpDownMapZoom, ApplicationConfig.Map.Zoom);
                // The map type is used as a combo index only when it falls inside the item range.
                // For example, with three items a stored type of 5 leaves the designer selection
                // unchanged.
                if (ApplicationConfig.Map.Type >= 0 && ApplicationConfig.Map.Type < comboBoxMapType.Items.Count)
                {
                    comboBoxMapType.SelectedIndex = ApplicationConfig.Map.Type;
                }
                checkBoxMapEnableZoom.Checked = ApplicationConfig.Map.EnableZoom;
                checkBoxMapEnableFind.Checked = ApplicationConfig.Map.EnableFind;
                checkBoxMapEnableOverView.Checked = ApplicationConfig.Map.EnableOverView;
                checkBoxMapEnableSelectType.Checked = ApplicationConfig.Map.EnableSelectType;

                // The password and user code are shown as text through ToString.
                maskedTextBoxGuardianProcessCommunicationPassword.Text = ApplicationConfig.Process.Password.ToString();
                maskedTextBoxGuardianProcessCommunicationUser.Text = ApplicationConfig.Process.UserCode.ToString();
                // The stored LogText is kept in ConfigLogText as well as being shown in the
                // password box. Zero shows an empty box. Any positive value, including
                // uint.MaxValue, is shown as its number.
                ConfigLogText = ApplicationConfig.Process.LogText;
                if (ConfigLogText > 0)
                {
                    maskedTextBoxConfigPassword.Text = ApplicationConfig.Process.LogText.ToString();
                }
                else
                {
                    maskedTextBoxConfigPassword.Text = "";
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// NumericUpDown.Value throws when given a value outside Minimum and Maximum, so the value
        /// is clamped first. For example, with Minimum 1 and Maximum 65535, a stored 70000 becomes
        /// 65535 and a stored 0 becomes 1.
        /// </summary>
        private static void SetNumericValue(NumericUpDown control, decimal value)
        {
            // Min applies the upper bound and Max the lower one. An in-range value passes through
            // unchanged.
            control.Value = Math.Max(control.Minimum, Math.Min(control.Maximum, value));
        }
    }
}

/*
 * Backs a settings window: a partial Windows Forms class derived from FrameWorkForm.FormDefault
 * that declares one control field per configuration value and a few layout handlers. The values
 * sit on tab pages reached through tabControlConfig, some with nested tab controls of their own,
 * and most rows are a Panel holding a Label beside an input control. When the form or the tab
 * control resizes, the tab control is set to 100 pixels less than the client height and, for a
 * fixed list of tab indices, the button panel is moved to 76 pixels above the client bottom. A
 * mouse click on the tab control shows that panel for the same indices and hides it for every
 * other index. Numeric fields drop digit grouping while they have focus and show it again when
 * focus leaves.
 */
using System;
using System.ComponentModel;
using System.Data.Sql;
using System.Windows.Forms;

namespace ProcessConfig {
    public partial class FormMain : FrameWorkForm.FormDefault {
        #region Fields

        /// <summary>
        /// Configuration object of type CApplicationConfig from the ApplicationConfig namespace;
        /// the field carries the same name as that namespace, so inside this class the bare name
        /// ApplicationConfig refers to the field.
        /// </summary>
        private ApplicationConfig.CApplicationConfig ApplicationConfig;
        /// <summary>
        /// Together with ConfigLogText below, a protected unsigned integer, so forms deriving from
        /// FormMain can read and set it and it can never hold a negative value.
        /// </summary>
        protected uint VisibleOptions;
        protected uint ConfigLogText;
        /// <summary>
        /// Designer-style container for the form's non-visual components, such as the two dialog
        /// fields declared further down.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Tab pages are declared here by name, but the layout handlers below pick pages by their
        /// position in tabControlConfig, not through these fields; moving or inserting a page
        /// changes which pages show the button panel.
        /// </summary>
        private System.Windows.Forms.TabPage tabPageConfigFileServer;
        private System.Windows.Forms.TabPage tabPageConfigImport;
        private System.Windows.Forms.TabPage tabPageConfigReport;
        /// <summary>
        /// Declared as a GroupBox even though its name begins with checkBox, so it has no Checked
        /// property; it can only contain controls.
        /// </summary>
        private System.Windows.Forms.GroupBox checkBoxCreateReportLocationType;
        /// <summary>
        /// Typical row: a Panel that holds a NumericUpDown and the Label describing it, so the row
        /// can be moved or hidden as one unit.
        /// </summary>
        private System.Windows.Forms.Panel panelCreateReportServerProcessPort;
        /// <summary>
        /// A NumericUpDown like this one only switches digit grouping on focus if its Enter and
        /// Leave events are wired to NumericUpDown_Enter and NumericUpDown_Leave below.
        /// </summary>
        private System.Windows.Forms.NumericUpDown numericUpDownCreateReportServerProcessPort;
        private System.Windows.Forms.Label labelCreateReportServerProcessPort;
        private System.Windows.Forms.TabPage tabPageConfigExportProgram;
        /// <summary>
        /// GDB connection rows: driver, password, user, alias, port and host, each a Panel with an
        /// input and a Label.
        /// </summary>
        private System.Windows.Forms.TabPage tabPageGDB;
        private System.Windows.Forms.Panel panelGDBDriver;
        private System.Windows.Forms.TextBox textBoxGDBDriver;
        private System.Windows.Forms.Label labelGDBDriver;
        private System.Windows.Forms.Panel panelGDBPassword;
        /// <summary>
        /// Password entered through a MaskedTextBox rather than the plain TextBox used for the
        /// driver and user rows.
        /// </summary>
        private System.Windows.Forms.MaskedTextBox maskedTextBoxGDBPassword;
        private System.Windows.Forms.Label labelGDBPassword;
        private System.Windows.Forms.Panel panelGDBUser;
        private System.Windows.Forms.TextBox textBoxGDBUser;
        private System.Windows.Forms.Label labelGDBUser;
        private System.Windows.Forms.Panel panelAliasGDB;
        private System.Windows.Forms.TextBox textBoxAliasGDB;
        private System.Windows.Forms.Label labelAliasGDB;
        private System.Windows.Forms.Panel panelPortGDB;
        /// <summary>
        /// Port as a NumericUpDown, so the value is bounded by its Minimum and Maximum and stored
        /// as a decimal.
        /// </summary>
        private System.Windows.Forms.NumericUpDown numericUpDownPortGDB;
        private System.Windows.Forms.Label labelPortGDB;
        private System.Windows.Forms.Panel panelGDBHost;
        /// <summary>
        /// Host uses a MaskedTextBox, so whatever Mask it is given limits what can be typed.
        /// </summary>
        private System.Windows.Forms.MaskedTextBox maskedTextBoxGDBHost;
        private System.Windows.Forms.Label labelGDBHost;
        /// <summary>
        /// Holds the save button; the resize and click handlers move it to 76 pixels above the
        /// client bottom and show or hide it depending on the selected tab.
        /// </summary>
        private System.Windows.Forms.Panel panelButtonsConfig;
        /// <summary>
        /// Lives inside panelButtonsConfig, so it is visible only while the handlers keep that
        /// panel visible.
        /// </summary>
        private System.Windows.Forms.Button buttonSaveConfig;
        /// <summary>
        /// Path rows from here on pair a Panel, a MaskedTextBox for the path and a Label; many get
        /// a Button declared later that opens a picker.
        /// </summary>
        private System.Windows.Forms.Panel panelCreateReportPathTargetFile;
        private System.Windows.Forms.MaskedTextBox maskedTextBoxCreateReportPathTargetFile;
        private System.Windows.Forms.Label labelCreateReportPathTargetFile;
        private System.Windows.Forms.Panel panelImportDownloadSourcePath;
        private System.Windows.Forms.MaskedTextBox maskedTextBoxImportDownloadSourcePath;
        private System.Windows.Forms.Label labelImportDownloadSourcePath;
        /// <summary>
        /// Groups the location settings of the import download process.
        /// </summary>
        private System.Windows.Forms.GroupBox groupBoxImportDownloadLocation;
        private System.Windows.Forms.Panel panelImportDownloadServerProcessPort;
        private System.Windows.Forms.NumericUpDown numericUpDownImportDownloadServerProcessPort;
        private System.Windows.Forms.Label labelImportDownloadServerProcessPort;
        private System.Windows.Forms.Panel panelImportDownloadTargetPathImported;
        private System.Windows.Forms.MaskedTextBox maskedTextBoxImportDownloadTargetPathImported;
        private System.Windows.Forms.Label labelImportDownloadTargetPathImported;
        private System.Windows.Forms.Panel panelImportDownloadTargetPathInvalid;
        private System.Windows.Forms.MaskedTextBox maskedTextBoxImportDownloadTargetPathInvalid;
        private System.Windows.Forms.Label labelImportDownloadTargetPathInvalid;
        /// <summary>
        /// File server target paths: backup, XML, main target, invalid and extension each have
        /// their own row and, further down, their own picker button.
        /// </summary>
        private System.Windows.Forms.Panel panelFileServerTargetPathBackup;
        private System.Windows.Forms.MaskedTextBox maskedTextBoxFileServerTargetPathBackup;
        private System.Windows.Forms.Label labelFileServerTargetPathBackup;
        private System.Windows.Forms.Panel panelFileServerTargetPathXML;
        private System.Windows.Forms.MaskedTextBox maskedTextBoxFileServerTargetPathXML;
        private System.Windows.Forms.Label labelFileServerTargetPathXML;
        private System.Windows.Forms.Panel panelFileServerTargetPath;
        private System.Windows.Forms.MaskedTextBox maskedTextBoxFileServerTargetPath;
        private System.Windows.Forms.Label labelFileServerTargetPath;
        /// <summary>
        /// Groups host, path, port and the active and auto-start options for the file server.
        /// </summary>
        private System.Windows.Forms.GroupBox groupBoxFileServerLocation;
        private System.Windows.Forms.Panel panelFileServerServerProcessPort;
        private System.Windows.Forms.NumericUpDown numericUpDownFileServerServerProcessPort;
        private System.Windows.Forms.Label labelFileServerServerProcessPort;
        private System.Windows.Forms.Panel panelFileServerTargetPathInvalid;
        private System.Windows.Forms.MaskedTextBox maskedTextBoxFileServerTargetPathInvalid;
        private System.Windows.Forms.Label labelFileServerTargetPathInvalid;
        private System.Windows.Forms.Panel panelFileServerTargetPathExt;
        private System.Windows.Forms.MaskedTextBox maskedTextBoxFileServerTargetPathExt;
        private System.Windows.Forms.Label labelFileServerTargetPathExt;
        private System.Windows.Forms.Panel panelExportProgramPathToCreateFile;
        private System.Windows.Forms.MaskedTextBox maskedTextBoxExportProgramPathToCreateFile;
        private System.Windows.Forms.Label labelExportProgramPathToCreateFile;
        private System.Windows.Forms.GroupBox groupBoxProgramScheduleLocation;
        private System.Windows.Forms.Panel panelExportProgramServerProcessPort;
        private System.Windows.Forms.NumericUpDown numericUpDownExportProgramServerProcessPort;
        private System.Windows.Forms.Label labelExportProgramServerProcessPort;
        /// <summary>
        /// Page whose content is a nested tab control, tabControlGuardTour, with its own
        /// application and e-mail option pages.
        /// </summary>
        private System.Windows.Forms.TabPage tabPageGuardTour;
        private System.Windows.Forms.TabControl tabControlGuardTour;
        private System.Windows.Forms.TabPage tabPageGuardTourApplication;
        /// <summary>
        /// Target path for report files with a picker button, buttonPathReportTargetFile, declared
        /// further down.
        /// </summary>
        private System.Windows.Forms.Panel panelPathReportTargetFile;
        private System.Windows.Forms.MaskedTextBox maskedTextBoxPathReportTargetFile;
        private System.Windows.Forms.Label labelPathReportTargetFile;
        private System.Windows.Forms.Panel panelMaxRecordsToShowInMenu;
        /// <summary>
        /// Numeric limit on how many records the menu shows; grid size has its own limit,
        /// numericUpDownMaxRecordsToShowInGrid.
        /// </summary>
        private System.Windows.Forms.NumericUpDown numericUpDownMaxRecordsToShowInMenu;
        private System.Windows.Forms.Label labelMaxRecordsToShowInMenu;
        /// <summary>
        /// Independent on and off options; unlike radio buttons, each CheckBox keeps its own state.
        /// </summary>
        private System.Windows.Forms.CheckBox checkBoxCloseWaitReportWindowAfterView;
        private System.Windows.Forms.CheckBox checkBoxOpenReportViewAutomatic;
        private System.Windows.Forms.Panel panelMaxRecordsToShowInGrid;
        private System.Windows.Forms.NumericUpDown numericUpDownMaxRecordsToShowInGrid;
        private System.Windows.Forms.Label labelMaxRecordsToShowInGrid;
        private System.Windows.Forms.CheckBox checkBoxShowMessageConfirmationEdit;
        private System.Windows.Forms.CheckBox checkBoxRecursiveInsert;
        private System.Windows.Forms.TabPage tabPageGuardTourEmailOptions;
        /// <summary>
        /// Sender address for scheduled report e-mail, held in a plain TextBox with no mask.
        /// </summary>
        private System.Windows.Forms.Panel panelReportScheduleEmailFrom;
        private System.Windows.Forms.TextBox textBoxReportScheduleEmailFrom;
        private System.Windows.Forms.Label labelReportScheduleEmailFrom;
        /// <summary>
        /// Second button alongside buttonSaveConfig.
        /// </summary>
        private System.Windows.Forms.Button buttonReturn;
        /// <summary>
        /// Report sending page: SMTP host and port, report path, process port and retry settings
        /// for e-mail.
        /// </summary>
        private System.Windows.Forms.TabPage tabPageReportSend;
        private System.Windows.Forms.Panel panelReportSendSMTPPort;
        private System.Windows.Forms.NumericUpDown numericUpDownReportSendSMTPPort;
        private System.Windows.Forms.Label labelReportSendSMTPPort;
        private System.Windows.Forms.Panel panelReportSendPathReportTargetFile;
        private System.Windows.Forms.MaskedTextBox maskedTextBoxReportSendPathReportTargetFile;
        private System.Windows.Forms.Label labelReportSendPathReportTargetFile;
        private System.Windows.Forms.GroupBox groupBoxReportSendLocation;
        private System.Windows.Forms.Panel panelReportSendServerProcessPort;
        private System.Windows.Forms.NumericUpDown numericUpDownReportSendServerProcessPort;
        private System.Windows.Forms.Label labelReportSendServerProcessPort;
        private System.Windows.Forms.Panel panelReportSendSMTPHost;
        private System.Windows.Forms.MaskedTextBox maskedTextBoxReportSendSMTPHost;
        private System.Windows.Forms.Label labelReportSendSMTPHost;
        /// <summary>
        /// Wait between e-mail send attempts; the unit is given only by the separate minute Label,
        /// so the NumericUpDown holds a bare number.
        /// </summary>
        private System.Windows.Forms.Panel panelReportSendMinTimeBetweenTrySendEmail;
        private System.Windows.Forms.NumericUpDown numericUpDownReportSendMinTimeBetweenTrySendEmail;
        private System.Windows.Forms.Label labelReportSendMinTimeBetweenTrySendEmail;
        /// <summary>
        /// Upper bound on send attempts, kept in a NumericUpDown, so values outside its Minimum and
        /// Maximum can't be entered.
        /// </summary>
        private System.Windows.Forms.Panel panelReportSendMaxTrySendEmail;
        private System.Windows.Forms.NumericUpDown numericUpDownReportSendMaxTrySendEmail;
        private System.Windows.Forms.Label labelReportSendMaxTrySendEmail;
        private System.Windows.Forms.Label labelReportSendMinTimeBetweenTrySendEmailMinute;
        private System.Windows.Forms.TabPage tabPageGuardian;
        /// <summary>
        /// One OpenFileDialog instance; an OpenFileDialog keeps properties such as FileName and
        /// InitialDirectory between ShowDialog calls, so every handler that uses this field starts
        /// from what the last one left there.
        /// </summary>
        private System.Windows.Forms.OpenFileDialog openFileDialogLocation;
        /// <summary>
        /// File server program path row: a Button beside the MaskedTextBox, both inside
        /// panelFileServerPath.
        /// </summary>
        private System.Windows.Forms.Panel panelFileServerPath;
        private System.Windows.Forms.Button buttonFileServerLocate;
        private System.Windows.Forms.MaskedTextBox maskedTextBoxFileServerPath;
        private System.Windows.Forms.Label labelFileServerPath;
        private System.Windows.Forms.Panel panelFileServerHost;
        private System.Windows.Forms.MaskedTextBox maskedTextBoxFileServerHost;
        private System.Windows.Forms.Label labelFileServerHost;
        /// <summary>
        /// Each managed process has a pair like this one, Active and AutoStart; the two are
        /// separate CheckBoxes, so every combination of the two can be set.
        /// </summary>
        private System.Windows.Forms.CheckBox checkBoxFileServerActive;
        private System.Windows.Forms.CheckBox checkBoxFileServerAutoStart;
        private System.Windows.Forms.CheckBox checkBoxImportDownloadActive;
        private System.Windows.Forms.CheckBox checkBoxImportDownloadAutoStart;
        /// <summary>
        /// Import download program path and host rows, laid out the same way as the file server
        /// rows.
        /// </summary>
        private System.Windows.Forms.Panel panelImportDownloadPath;
        private System.Windows.Forms.Button buttonImportDownloadLocation;
        private System.Windows.Forms.MaskedTextBox maskedTextBoxImportDownloadPath;
        private System.Windows.Forms.Label labelImportDownloadPath;
        private System.Windows.Forms.Panel panelImportDownloadHost;
        private System.Windows.Forms.MaskedTextBox maskedTextBoxImportDownloadHost;
        private System.Windows.Forms.Label labelHostImportDownload;
        /// <summary>
        /// Report creation process: active and auto-start options, program path with a locate
        /// button, and host.
        /// </summary>
        private System.Windows.Forms.CheckBox checkBoxCreateReportActive;
        private System.Windows.Forms.CheckBox checkBoxCreateReportAutoStart;
        private System.Windows.Forms.Panel panelCreateReportPath;
        private System.Windows.Forms.Button buttonCreateReportLocation;
        private System.Windows.Forms.MaskedTextBox maskedTextBoxCreateReportPath;
        private System.Windows.Forms.Label labelCreateReportPath;
        private System.Windows.Forms.Panel panelCreateReportHost;
        private System.Windows.Forms.MaskedTextBox maskedTextBoxCreateReportHost;
        private System.Windows.Forms.Label labelCreateReportHost;
        /// <summary>
        /// Report sending process rows, with the same layout as the other processes.
        /// </summary>
        private System.Windows.Forms.CheckBox checkBoxReportSendActive;
        private System.Windows.Forms.CheckBox checkBoxReportSendAutoStart;
        private System.Windows.Forms.Panel panelReportSendPath;
        private System.Windows.Forms.Button buttonReportSendLocation;
        private System.Windows.Forms.MaskedTextBox maskedTextBoxReportSendPath;
        private System.Windows.Forms.Label labelSendReportPath;
        private System.Windows.Forms.Panel panelReportSendHost;
        private System.Windows.Forms.MaskedTextBox maskedTextBoxReportSendHost;
        private System.Windows.Forms.Label labelReportSendHost;
        /// <summary>
        /// Program export process rows: active, auto-start, path with a locate button, and host.
        /// </summary>
        private System.Windows.Forms.CheckBox checkBoxExportProgramActive;
        private System.Windows.Forms.CheckBox checkBoxExportProgramAutoStart;
        private System.Windows.Forms.Panel panelExportProgramPath;
        private System.Windows.Forms.Button buttonExportProgramLocation;
        private System.Windows.Forms.MaskedTextBox maskedTextBoxExportProgramPath;
        private System.Windows.Forms.Label labelExportProgramPath;
        private System.Windows.Forms.Panel panelExportProgramHost;
        private System.Windows.Forms.MaskedTextBox maskedTextBoxExportProgramHost;
        private System.Windows.Forms.Label labelExportProgramHost;
        /// <summary>
        /// Guardian settings: auto-start and how often processes are checked, in seconds as the
        /// label next to the number states.
        /// </summary>
        private System.Windows.Forms.CheckBox checkBoxGuardianAutoStart;
        private System.Windows.Forms.Panel panelGuardianTimeVerifyProcess;
        private System.Windows.Forms.Label labelGuardianTimeVerifyProcessSeconds;
        private System.Windows.Forms.NumericUpDown numericUpDownGuardianTimeVerifyProcess;
        private System.Windows.Forms.Label labelGuardianTimeVerifyProcess;
        private System.Windows.Forms.TabPage tabPageGuardTourManager;
        /// <summary>
        /// Numeric limit on historic records for the guard tour manager.
        /// </summary>
        private System.Windows.Forms.Panel panelGuardTourManagerHistoricRecordLimit;
        private System.Windows.Forms.NumericUpDown numericUpDownGuardTourManagerHistoricRecordLimit;
        private System.Windows.Forms.Label labelGuardTourManagerHistoricRecordLimit;
        /// <summary>
        /// Interval between process checks, shown with a seconds Label after the number.
        /// </summary>
        private System.Windows.Forms.Panel panelGuardTourManagerTimeBetweenCheckProcess;
        private System.Windows.Forms.Label labelGuardTourManagerTimeBetweenCheckProcessSeconds;
        private System.Windows.Forms.NumericUpDown numericUpDownGuardTourManagerTimeBetweenCheckProcess;
        private System.Windows.Forms.Label labelGuardTourManagerTimeBetweenCheckProcess;
        /// <summary>
        /// Separate from checkBoxGuardianAutoStart above, so the two auto-start choices can be set
        /// independently.
        /// </summary>
        private System.Windows.Forms.CheckBox checkBoxGuardianAutoStartOnSystemStart;
        private System.Windows.Forms.CheckBox checkBoxLocalTransferFile;
        /// <summary>
        /// Real-time patrol page: location group with path, host, process port, active and
        /// auto-start, then three timing values in minutes.
        /// </summary>
        private System.Windows.Forms.TabPage tabPageRealTimePatrol;
        private System.Windows.Forms.GroupBox groupBoxRealTimePatrol;
        private System.Windows.Forms.Panel panelRealTimePatrolPath;
        private System.Windows.Forms.Button buttonRealTimePatrolLocation;
        private System.Windows.Forms.MaskedTextBox maskedTextBoxRealTimePatrolPath;
        private System.Windows.Forms.Label labelRealTimePatrolPath;
        private System.Windows.Forms.CheckBox checkBoxRealTimePatrolAutoStart;
        private System.Windows.Forms.Panel panelRealTimePatrolHost;
        private System.Windows.Forms.MaskedTextBox maskedTextBoxRealTimePatrolHost;
        private System.Windows.Forms.Label labelRealTimePatrolHost;
        private System.Windows.Forms.CheckBox checkBoxRealTimePatrolActive;
        private System.Windows.Forms.Panel panelRealTimePatrolServerProcessPort;
        private System.Windows.Forms.NumericUpDown numericUpDownRealTimePatrolServerProcessPort;
        private System.Windows.Forms.Label labelRealTimePatrolServerProcessPort;
        /// <summary>
        /// Each timing row pairs a NumericUpDown with a minute Label; the stored number has no unit
        /// of its own.
        /// </summary>
        private System.Windows.Forms.Panel panelRealTimePatrolTimeToReloadPatrol;
        private System.Windows.Forms.Label labelRealTimePatrolTimeToReloadPatrolMinute;
        private System.Windows.Forms.NumericUpDown numericUpDownRealTimePatrolTimeToReloadPatrol;
        private System.Windows.Forms.Label labelRealTimePatrolTimeToReloadPatrol;
        private System.Windows.Forms.Panel panelRealTimePatrolTolerance;
        private System.Windows.Forms.Label labelRealTimePatrolToleranceMinute;
        private System.Windows.Forms.NumericUpDown numericUpDownRealTimePatrolTolerance;
        private System.Windows.Forms.Label labelRealTimePatrolTolerance;
        private System.Windows.Forms.Panel panelRealTimePatrolTimeToCheckNewEvent;
        private System.Windows.Forms.Label labelRealTimePatrolTimeToCheckNewEventMinute;
        private System.Windows.Forms.NumericUpDown numericUpDownRealTimePatrolTimeToCheckNewEvent;
        private System.Windows.Forms.Label labelRealTimePatrolTimeToCheckNewEvent;
        /// <summary>
        /// RadioButtons that share one parent container are mutually exclusive, so if these sit in
        /// this GroupBox exactly one menu type can be checked at a time;
        /// radioButtonGuardTourMenuDataTreeCaption is declared further down.
        /// </summary>
        private System.Windows.Forms.GroupBox groupBoxGuardTourMenuType;
        private System.Windows.Forms.RadioButton radioButtonGuardTourMenuDataTree;
        private System.Windows.Forms.RadioButton radioButtonGuardTourMenuDeskTop;
        private System.Windows.Forms.RadioButton radioButtonGuardTourMenuTree;
        /// <summary>
        /// Communication center page, with a nested tab control, tabControlCommCenterOptions, for
        /// download interfaces, paths and readers.
        /// </summary>
        private System.Windows.Forms.TabPage tabPageConfigCommCenter;
        private System.Windows.Forms.GroupBox groupBoxCommCenterLocation;
        private System.Windows.Forms.Panel panelCommCenterPath;
        private System.Windows.Forms.Button buttonCommCenterLocate;
        private System.Windows.Forms.MaskedTextBox maskedTextBoxCommCenterPath;
        private System.Windows.Forms.Label labelCommCenterPath;
        private System.Windows.Forms.Panel panelCommCenterHost;
        private System.Windows.Forms.MaskedTextBox maskedTextBoxCommCenterHost;
        private System.Windows.Forms.Label labelCommCenterHost;
        private System.Windows.Forms.CheckBox checkBoxCommCenterActive;
        private System.Windows.Forms.CheckBox checkBoxCommCenterAutoStart;
        private System.Windows.Forms.Panel panelCommCenterServerProcessPort;
        private System.Windows.Forms.NumericUpDown numericUpDownCommCenterServerProcessPort;
        private System.Windows.Forms.Label labelCommCenterServerProcessPort;
        /// <summary>
        /// Convert download and upload process: location group, active and auto-start, process
        /// port, and five path rows each with a picker button declared later.
        /// </summary>
        private System.Windows.Forms.TabPage tabPageConvertDownloadUpload;
        private System.Windows.Forms.GroupBox groupBoxConvertDownloadUploadLocation;
        private System.Windows.Forms.Panel panelConvertDownloadUploadPath;
        private System.Windows.Forms.Button buttonConvertDownloadUploadLocate;
        private System.Windows.Forms.MaskedTextBox maskedTextBoxConvertDownloadUploadPath;
        private System.Windows.Forms.Label labelConvertDownloadUploadPath;
        private System.Windows.Forms.Panel panelConvertDownloadUploadHost;
        private System.Windows.Forms.MaskedTextBox maskedTextBoxConvertDownloadUploadHost;
        private System.Windows.Forms.Label labelConvertDownloadUploadHost;
        private System.Windows.Forms.CheckBox checkBoxConvertDownloadUploadActive;
        private System.Windows.Forms.CheckBox checkBoxConvertDownloadUploadAutoStart;
        private System.Windows.Forms.Panel panelConvertDownloadUploadServerProcessPort;
        private System.Windows.Forms.NumericUpDown numericUpDownConvertDownloadUploadServerProcessPort;
        private System.Windows.Forms.Label labelConvertDownloadUploadServerProcessPort;
        /// <summary>
        /// Main tab control; its SelectedIndex drives both the button panel position and its
        /// visibility in the handlers below.
        /// </summary>
        private System.Windows.Forms.TabControl tabControlConfig;
        /// <summary>
        /// Nested tab control for communication center options; its SelectedIndex is not read by
        /// the handlers here.
        /// </summary>
        private System.Windows.Forms.TabControl tabControlCommCenterOptions;
        private System.Windows.Forms.TabPage tabPageDownloadInterface;
        /// <summary>
        /// Download interface rows: each has an enabled CheckBox, a PictureBox and a Label, and
        /// most also have a NumericUpDown port.
        /// </summary>
        private System.Windows.Forms.Panel panelCommCenterDownloadInterfaceSerial;
        private System.Windows.Forms.NumericUpDown numericUpDownCommCenterDownloadSerialPort;
        private System.Windows.Forms.Label labelCommCenterDownloadSerial;
        private System.Windows.Forms.TabPage tabPageCommCenterPath;
        private System.Windows.Forms.CheckBox checkBoxCommCenterDownloadSerialEnabled;
        private System.Windows.Forms.PictureBox pictureBoxCommCenterDownloadInterfaceSerial;
        /// <summary>
        /// The USB interface row has no port NumericUpDown, unlike the serial, network and USB
        /// cable rows.
        /// </summary>
        private System.Windows.Forms.Panel panelCommCenterDownloadInterfaceUSB;
        private System.Windows.Forms.CheckBox checkBoxCommCenterDownloadUSBEnabled;
        private System.Windows.Forms.PictureBox pictureBoxCommCenterDownloadUSB;
        private System.Windows.Forms.Panel panelCommCenterDownloadNet;
        private System.Windows.Forms.CheckBox checkBoxCommCenterDownloadNetEnabled;
        private System.Windows.Forms.PictureBox pictureBoxCommCenterDownloadNet;
        private System.Windows.Forms.NumericUpDown numericUpDownCommCenterDownloadNetPort;
        private System.Windows.Forms.Label labelCommCenterDownloadNet;
        /// <summary>
        /// USB cable interface: port number plus, further down, an automatic-port CheckBox and a
        /// COM Label row.
        /// </summary>
        private System.Windows.Forms.Panel panelCommCenterDownloadUSBCable;
        private System.Windows.Forms.CheckBox checkBoxCommCenterDownloadUSBCableEnabled;
        private System.Windows.Forms.PictureBox pictureBoxCommCenterDownloadUSBCable;
        private System.Windows.Forms.NumericUpDown numericUpDownCommCenterDownloadUSBCablePort;
        private System.Windows.Forms.Label labelCommCenterDownloadUSBCable;
        private System.Windows.Forms.Panel panelCommCenterDownloadCollector;
        private System.Windows.Forms.CheckBox checkBoxCommCenterDownloadCollectorEnabled;
        private System.Windows.Forms.PictureBox pictureBoxCommCenterDownloadCollector;
        private System.Windows.Forms.Label labelCommCenterDownloadCollector;
        private System.Windows.Forms.Label labelCommCenterDownloadUSB;
        /// <summary>
        /// Communication center paths for backup, download, invalid, program and, further down,
        /// dump and a download copy.
        /// </summary>
        private System.Windows.Forms.Panel panelCommCenterPathBackup;
        private System.Windows.Forms.MaskedTextBox maskedTextBoxCommCenterPathBackup;
        private System.Windows.Forms.Label labelCommCenterPathBackup;
        private System.Windows.Forms.Panel panelCommCenterPathDownload;
        private System.Windows.Forms.MaskedTextBox maskedTextBoxCommCenterPathDownload;
        private System.Windows.Forms.Label labelCommCenterPathDownload;
        private System.Windows.Forms.Panel panelCommCenterPathInvalid;
        private System.Windows.Forms.MaskedTextBox maskedTextBoxCommCenterPathInvalid;
        private System.Windows.Forms.Label labelCommCenterPathInvalid;
        private System.Windows.Forms.Panel panelCommCenterPathProgram;
        private System.Windows.Forms.MaskedTextBox maskedTextBoxCommCenterPathProgram;
        private System.Windows.Forms.Label labelCommCenterPathProgram;
        private System.Windows.Forms.Panel panelConvertDownloadUploadPathDownload;
        private System.Windows.Forms.MaskedTextBox maskedTextBoxConvertDownloadUploadPathDownload;
        private System.Windows.Forms.Label labelConvertDownloadUploadPathDownload;
        private System.Windows.Forms.Panel panelConvertDownloadUploadPathProgram;
        private System.Windows.Forms.MaskedTextBox maskedTextBoxConvertDownloadUploadPathProgram;
        private System.Windows.Forms.Label labelConvertDownloadUploadPathProgram;
        private System.Windows.Forms.Panel panelConvertDownloadUploadPathInvalid;
        private System.Windows.Forms.MaskedTextBox maskedTextBoxConvertDownloadUploadPathInvalid;
        private System.Windows.Forms.Label labelConvertDownloadUploadPathInvalid;
        private System.Windows.Forms.Panel panelConvertDownloadUploadPathBackup;
        private System.Windows.Forms.MaskedTextBox maskedTextBoxConvertDownloadUploadPathBackup;
        private System.Windows.Forms.Label labelConvertDownloadUploadPathBackup;
        private System.Windows.Forms.Panel panelConvertDownloadUploadPathXML;
        private System.Windows.Forms.MaskedTextBox maskedTextBoxConvertDownloadUploadPathXML;
        private System.Windows.Forms.Label labelConvertDownloadUploadPathXML;
        /// <summary>
        /// File client page: location group, active and auto-start, process port, target backup
        /// path, source path, file filter, and the host and port of the file server it connects to.
        /// </summary>
        private System.Windows.Forms.TabPage tabPageConfigFileClient;
        private System.Windows.Forms.GroupBox groupBoxFileClientLocation;
        private System.Windows.Forms.Panel panelFileClientPath;
        private System.Windows.Forms.Button buttonFileClientPath;
        private System.Windows.Forms.MaskedTextBox maskedTextBoxFileClientPath;
        private System.Windows.Forms.Label labelFileClientPath;
        private System.Windows.Forms.Panel panelFileClientHost;
        private System.Windows.Forms.MaskedTextBox maskedTextBoxFileClientHost;
        private System.Windows.Forms.Label labelFileClientHost;
        private System.Windows.Forms.CheckBox checkBoxFileClientActive;
        private System.Windows.Forms.CheckBox checkBoxFileClientAutoStart;
        private System.Windows.Forms.Panel panelFileClientServerProcessPort;
        private System.Windows.Forms.NumericUpDown numericUpDownFileClientServerProcessPort;
        private System.Windows.Forms.Label labelFileClientServerProcessPort;
        private System.Windows.Forms.Panel panelFileClientTargetPathBackup;
        private System.Windows.Forms.MaskedTextBox maskedTextBoxFileClientTargetPathBackup;
        private System.Windows.Forms.Label labelFileClientTargetPathBackup;
        private System.Windows.Forms.Panel panelFileClientSourcePath;
        private System.Windows.Forms.MaskedTextBox maskedTextBoxFileClientSourcePath;
        private System.Windows.Forms.Label labelFileClientSourcePath;
        /// <summary>
        /// Communication center options, one CheckBox per action.
        /// </summary>
        private System.Windows.Forms.GroupBox groupBoxCommCenterOptions;
        private System.Windows.Forms.CheckBox checkBoxCommCenterClearGuardusData;
        private System.Windows.Forms.CheckBox checkBoxCommCenterSetGuardusClock;
        /// <summary>
        /// File filter text for the file client, entered in a MaskedTextBox.
        /// </summary>
        private System.Windows.Forms.Panel panelFileClientFilter;
        private System.Windows.Forms.MaskedTextBox maskedTextBoxFileClientFilter;
        private System.Windows.Forms.Label labelFileClientFilter;
        /// <summary>
        /// Rows that hold only a Label for the COM port of the USB cable and serial interfaces.
        /// </summary>
        private System.Windows.Forms.Panel panelCommCenterDownloadUSBCableCOM;
        private System.Windows.Forms.Label labelCommCenterDownloadUSBCableCOM;
        private System.Windows.Forms.Panel panelCommCenterDownloadSerialCOM;
        private System.Windows.Forms.Label labelCommCenterDownloadSerialCOM;
        /// <summary>
        /// Map page: key, zoom, type and a group of feature switches.
        /// </summary>
        private System.Windows.Forms.TabPage tabPageMap;
        private System.Windows.Forms.Panel panelMapKey;
        private System.Windows.Forms.TextBox textBoxMapKey;
        private System.Windows.Forms.Label labelMapKey;
        private System.Windows.Forms.Panel panelMapZoom;
        /// <summary>
        /// Zoom kept as a NumericUpDown, so it is limited by the control's Minimum and Maximum.
        /// </summary>
        private System.Windows.Forms.NumericUpDown numericUpDownMapZoom;
        private System.Windows.Forms.Label labelMapZoom;
        private System.Windows.Forms.Panel panelMapType;
        /// <summary>
        /// Map type chosen from a ComboBox; what it offers depends on its Items and DropDownStyle.
        /// </summary>
        private System.Windows.Forms.ComboBox comboBoxMapType;
        private System.Windows.Forms.Label labelMapType;
        /// <summary>
        /// Each CheckBox in this group turns one map feature on or off independently.
        /// </summary>
        private System.Windows.Forms.GroupBox groupBoxMapOptions;
        private System.Windows.Forms.CheckBox checkBoxMapEnableSelectType;
        private System.Windows.Forms.CheckBox checkBoxMapEnableOverView;
        private System.Windows.Forms.CheckBox checkBoxMapEnableFind;
        private System.Windows.Forms.CheckBox checkBoxMapEnableZoom;
        /// <summary>
        /// Host and port of the file server that the file client uses, grouped in
        /// groupBoxFileClientFileServer.
        /// </summary>
        private System.Windows.Forms.Panel panelFileClientFileServerHost;
        private System.Windows.Forms.MaskedTextBox maskedTextBoxFileClientFileServerHost;
        private System.Windows.Forms.Label labelFileClientFileServerHost;
        private System.Windows.Forms.Panel panelFileClientFileServerPort;
        private System.Windows.Forms.NumericUpDown numericUpDownFileClientFileServerPort;
        private System.Windows.Forms.Label labelFileClientFileServerPort;
        private System.Windows.Forms.GroupBox groupBoxFileClientFileServer;
        /// <summary>
        /// Guardian process communication credentials, user and password, both in MaskedTextBoxes.
        /// </summary>
        private System.Windows.Forms.GroupBox groupBoxGuardianProcessCommunication;
        private System.Windows.Forms.Panel panelGuardianProcessCommunicationPassword;
        private System.Windows.Forms.MaskedTextBox maskedTextBoxGuardianProcessCommunicationPassword;
        private System.Windows.Forms.Label labelGuardianProcessCommunicationPassword;
        private System.Windows.Forms.Panel panelGuardianProcessCommunicationUser;
        private System.Windows.Forms.Label labelGuardianProcessCommunicationUser;
        private System.Windows.Forms.MaskedTextBox maskedTextBoxGuardianProcessCommunicationUser;
        /// <summary>
        /// Guardian option for changed configuration, separate from the auto-start options above.
        /// </summary>
        private System.Windows.Forms.CheckBox checkBoxGuardianStopAndStartProcessWhenConfigChanged;
        /// <summary>
        /// Download copy path with its own picker button; checkBoxCommCenterMakeDownloadCopy sits
        /// next to it.
        /// </summary>
        private System.Windows.Forms.Panel panelCommCenterPathDownloadCopy;
        private System.Windows.Forms.Button buttonCommCenterPathDownloadCopy;
        private System.Windows.Forms.MaskedTextBox maskedTextBoxCommCenterPathDownloadCopy;
        private System.Windows.Forms.CheckBox checkBoxCommCenterMakeDownloadCopy;
        /// <summary>
        /// Picker buttons for the communication center and convert paths, one per path row.
        /// </summary>
        private System.Windows.Forms.Button buttonCommCenterPathProgram;
        private System.Windows.Forms.Button buttonCommCenterPathInvalid;
        private System.Windows.Forms.Button buttonCommCenterPathDownload;
        private System.Windows.Forms.Button buttonCommCenterPathBackup;
        private System.Windows.Forms.Button buttonConvertDownloadUploadPathDownload;
        private System.Windows.Forms.Button buttonConvertDownloadUploadPathBackup;
        private System.Windows.Forms.Button buttonConvertDownloadUploadPathInvalid;
        private System.Windows.Forms.Button buttonConvertDownloadUploadPathProgram;
        private System.Windows.Forms.Button buttonConvertDownloadUploadPathXML;
        /// <summary>
        /// One FolderBrowserDialog instance shared the same way as openFileDialogLocation; its
        /// SelectedPath stays set between ShowDialog calls.
        /// </summary>
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialogLocation;
        /// <summary>
        /// Picker buttons for report, file server, file client, import, report creation, report
        /// sending and export paths.
        /// </summary>
        private System.Windows.Forms.Button buttonPathReportTargetFile;
        private System.Windows.Forms.Button buttonFileServerTargetPath;
        private System.Windows.Forms.Button buttonFileServerTargetPathInvalid;
        private System.Windows.Forms.Button buttonFileServerTargetPathExt;
        private System.Windows.Forms.Button buttonFileServerTargetPathBackup;
        private System.Windows.Forms.Button buttonFileServerTargetPathXML;
        private System.Windows.Forms.Button buttonFileClientSourcePath;
        private System.Windows.Forms.Button buttonFileClientTargetPathBackup;
        private System.Windows.Forms.Button buttonImportDownloadTargetPathInvalid;
        private System.Windows.Forms.Button buttonImportDownloadTargetPathImported;
        private System.Windows.Forms.Button buttonImportDownloadSourcePath;
        private System.Windows.Forms.Button buttonCreateReportPathTargetFile;
        private System.Windows.Forms.Button buttonReportSendPathReportTargetFile;
        private System.Windows.Forms.Button buttonExportProgramPathToCreateFile;
        /// <summary>
        /// Dump path row; the field name begins with a capital P, unlike the other panel fields.
        /// </summary>
        private System.Windows.Forms.Panel PanelCommCenterPathDump;
        private System.Windows.Forms.Button buttonCommCenterPathDump;
        private System.Windows.Forms.MaskedTextBox maskedTextBoxCommCenterPathDump;
        private System.Windows.Forms.Label labelCommCenterPathDump;
        /// <summary>
        /// Reader page of the communication center; each reader type gets its own CheckBox, so
        /// several can be enabled at once.
        /// </summary>
        private System.Windows.Forms.TabPage tabPageCommCenterReader;
        private System.Windows.Forms.GroupBox groupBoxCommCenterReaderEnable;
        private System.Windows.Forms.CheckBox checkBoxCommCenterThePipe;
        private System.Windows.Forms.CheckBox checkBoxCommCenterGuardusG;
        private System.Windows.Forms.CheckBox checkBoxCommCenterGuardusT;
        /// <summary>
        /// Fourth menu type option; it is exclusive with the other three only if it shares their
        /// parent container.
        /// </summary>
        private System.Windows.Forms.RadioButton radioButtonGuardTourMenuDataTreeCaption;
        /// <summary>
        /// Automatic port choice for the USB cable interface, kept apart from the port number
        /// itself.
        /// </summary>
        private System.Windows.Forms.CheckBox checkBoxCommCenterDownloadUSBCableAutomaticPort;
        /// <summary>
        /// Collector network interface row: port, enabled flag, picture and label.
        /// </summary>
        private System.Windows.Forms.Panel panelCommCenterDownloadCollectorNet;
        private System.Windows.Forms.NumericUpDown numericUpDownCommCenterDownloadCollectorNetPort;
        private System.Windows.Forms.CheckBox checkBoxCommCenterDownloadCollectorNetEnabled;
        private System.Windows.Forms.PictureBox pictureBoxCommCenterDownloadCollectorNet;
        private System.Windows.Forms.Label labelCommCenterDownloadCollectorNet;
        /// <summary>
        /// Third button next to the save and return buttons.
        /// </summary>
        private System.Windows.Forms.Button buttonAbout;
        /// <summary>
        /// Active flag for the GDB settings, separate from the connection fields.
        /// </summary>
        private System.Windows.Forms.CheckBox checkBoxGDBActive;
        /// <summary>
        /// GPS and ActiveGuard interface rows follow the same layout: port, enabled flag, picture
        /// and label.
        /// </summary>
        private System.Windows.Forms.Panel panelCommCenterDownloadGPS;
        private System.Windows.Forms.NumericUpDown numericUpDownCommCenterDownloadGPSPort;
        private System.Windows.Forms.CheckBox checkBoxCommCenterDownloadGPSEnabled;
        private System.Windows.Forms.PictureBox pictureBoxCommCenterDownloadGPS;
        private System.Windows.Forms.Label labelCommCenterDownloadGPS;
        private System.Windows.Forms.Panel panelCommCenterDownloadActiveGuard;
        private System.Windows.Forms.NumericUpDown numericUpDownCommCenterDownloadActiveGuardPort;
        private System.Windows.Forms.CheckBox checkBoxCommCenterDownloadActiveGuardEnabled;
        private System.Windows.Forms.PictureBox pictureBoxCommCenterDownloadActiveGuard;
        private System.Windows.Forms.Label labelCommCenterDownloadActiveGuard;
        /// <summary>
        /// Configuration page with a password row in a MaskedTextBox.
        /// </summary>
        private System.Windows.Forms.TabPage tabPageConfig;
        private System.Windows.Forms.Panel panelConfigPassword;
        private System.Windows.Forms.MaskedTextBox maskedTextBoxConfigPassword;
        private System.Windows.Forms.Label labelConfigPassword;
        /// <summary>
        /// SMTP user and password for report sending, both in MaskedTextBoxes, next to the SMTP
        /// host and port rows.
        /// </summary>
        private System.Windows.Forms.Panel panelReportSendSMTPUser;
        private System.Windows.Forms.MaskedTextBox maskedTextBoxReportSendSMTPUser;
        private System.Windows.Forms.Label labelReportSendSMTPUser;
        private System.Windows.Forms.Panel panelReportSendSMTPPassword;
        private System.Windows.Forms.MaskedTextBox maskedTextBoxReportSendSMTPPassword;
        private System.Windows.Forms.Label labelReportSendSMTPPassword;

        #endregion Fields


        #region Form events

        /// <summary>
        /// Keeps the layout in step with the form size: the button panel is repositioned only when
        /// a page that shows it is selected, and the tab control is resized for every page.
        /// </summary>
        private void FormMain_Resize(object sender, EventArgs e) {
            // In the designer the form is only being drawn, so the layout step is skipped.
            if (DesignMode)
                return;

            // Index list must match tabControlConfig_MouseClick and tabControlConfig_Resize; these
            // ten indices are the pages that show the button panel.
            switch (tabControlConfig.SelectedIndex) {
                case 0:
                case 1:
                case 2:
                case 5:
                case 6:
                case 9:
                case 10:
                case 12:
                case 13:
                case 14:
                    // Bottom-anchored placement: with a client height of 600 the panel's Top
                    // becomes 524, so its top edge sits 76 pixels above the bottom of the client
                    // area.
                    panelButtonsConfig.Top = ClientSize.Height - 76;
                    break;
                // For any other page the panel is hidden by the click handler, so its position is
                // left unchanged here.
                default:
                    break;
            }

            // Leaves a 100-pixel strip below the tab control: a client height of 600 gives a
            // height of 500, and the panel at 524 falls inside that strip.
            tabControlConfig.Height = ClientSize.Height - 100;
        }

        #endregion Form events


        #region Windows data

        /// <summary>
        /// Runs on a mouse click over the tab control and is the handler here that changes the
        /// button panel's Visible property; the resize handlers only move it.
        /// </summary>
        private void tabControlConfig_MouseClick(object sender, MouseEventArgs e) {
            // Skips the layout step in the designer, the same guard as FormMain_Resize.
            if (DesignMode)
                return;

            // Same ten indices as the resize handlers; a page added to one list but not the others
            // would show the panel in a spot the resize handlers don't maintain.
            switch (tabControlConfig.SelectedIndex) {
                case 0:
                case 1:
                case 2:
                case 5:
                case 6:
                case 9:
                case 10:
                case 12:
                case 13:
                case 14:
                    // Shows the panel and sets Top again, because the form may have been resized
                    // while another page was selected and the panel left where it was.
                    panelButtonsConfig.Visible = true;
                    panelButtonsConfig.Top = ClientSize.Height - 76;
                    break;

                default:
                    // Indices 3, 4, 7, 8, 11 and any index from 15 up hide the panel, so those
                    // pages have no save button.
                    panelButtonsConfig.Visible = false;
                    break;
            }
        }

        /// <summary>
        /// Same placement as FormMain_Resize, applied when the tab control itself changes size; it
        /// has no design-mode check.
        /// </summary>
        private void tabControlConfig_Resize(object sender, EventArgs e) {
            // Uses the same index list as the other two handlers, so the panel follows the same
            // pages.
            switch (tabControlConfig.SelectedIndex) {
                case 0:
                case 1:
                case 2:
                case 5:
                case 6:
                case 9:
                case 10:
                case 12:
                case 13:
                case 14:
                    // Positioned from the form's client height, not from the tab control's, so the
                    // result is the same whichever resize event triggered it.
                    panelButtonsConfig.Top = ClientSize.Height - 76;
                    break;
                default:
                    break;
            }

            // Changing the height can raise this Resize event again, but the new value depends
            // only on the client height, so the nested pass assigns the same height and does not
            // resize it again.
            tabControlConfig.Height = ClientSize.Height - 100;
        }

        /// <summary>
        /// Shared focus handler; the cast throws InvalidCastException if it is attached to anything
        /// but a NumericUpDown. Removing grouping while editing means a port such as 8080 appears
        /// as typed, without a group separator.
        /// </summary>
        private void NumericUpDown_Enter(object sender, EventArgs e) {
            ((NumericUpDown)sender).ThousandsSeparator = false;
        }

        /// <summary>
        /// Restores grouping once focus leaves, so 8080 is shown with the current culture's group
        /// separator, for example as 8,080, until the field is entered again.
        /// </summary>
        private void NumericUpDown_Leave(object sender, EventArgs e) {
            ((NumericUpDown)sender).ThousandsSeparator = true;
        }

        #endregion Windows data
    }
}

using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using ApplicationConfig;
using ProcessConfig;

// Config.exe's window, driven through FormMain's own controls and handlers.
public class ConfigWindowTests
{
    /// <summary>
    /// The twelve low mask bits.
    /// </summary>
    const uint AllTabsButDataBase = 0xFFF;

    static T Get<T>(object form, string field)
    {
        // Reads a private field of the form. A renamed field makes this throw.
        return (T)form.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
    }

    // The window opens on a Config.XML saved with its Register, no password and the file client
    // off, so no warning, login dialog or Save refusal stops it.
    static FormMain Open(uint mask)
    {
        var config = new CApplicationConfig().Load();
        // LogText holds the password's CRC-32. Here 0 means none, so no login dialog opens.
        config.Process.LogText = 0;
        config.FileClient.Active = false;
        config.Save();
        return new FormMain(mask);
    }

    // Runs one of the form's handlers; the message box it shows is closed by a timer.
    static void Click(Form form, string handler)
    {
        // A Forms timer ticks through the message loop the modal box runs, and closes every form
        // but the tested one.
        var timer = new Timer { Interval = 300 };
        timer.Tick += (s, e) => { foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f != form).ToList()) f.Close(); };
        timer.Start();
        // Handlers take (sender, EventArgs). The sender is passed as null.
        form.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });
        timer.Dispose();
    }

    [Fact]
    public void TheMaskKeepsItsTabsAndTheAlwaysShownOnes()
    {
        // Mask 0x3 keeps the guard tour and comm center tabs, and the map and config tabs are
        // always shown.
        using (var form = Open(0x3))
            Assert.Equal(new[] { "tabPageGuardTour", "tabPageConfigCommCenter", "tabPageMap", "tabPageConfig" },
                Get<TabControl>(form, "tabControlConfig").TabPages.Cast<TabPage>().Select(p => p.Name));
    }

    [Fact]
    public void SaveWritesWhatTheTabsHold_AndTheNextWindowShowsIt()
    {
        using (var form = Open(AllTabsButDataBase))
        {
            Get<MaskedTextBox>(form, "maskedTextBoxReportSendSMTPHost").Text = "smtp.localhost";
            Get<NumericUpDown>(form, "numericUpDownReportSendSMTPPort").Value = 587;
            Get<CheckBox>(form, "checkBoxCommCenterSetGuardusClock").Checked = false;
            Get<NumericUpDown>(form, "numericUpDownGuardTourManagerHistoricRecordLimit").Value = 1234;
            Get<CheckBox>(form, "checkBoxCommCenterActive").Checked = false;
            // Unchecking Active disables AutoStart.
            Assert.False(Get<CheckBox>(form, "checkBoxCommCenterAutoStart").Enabled);
            Click(form, "buttonSaveConfig_Click");
        }
        var config = new CApplicationConfig().Load();
        Assert.True(config.CheckRegister);
        Assert.Equal(587, config.Deployer.SmtpPort);
        Assert.False(config.CommCenter.SetGuardusClock);
        Assert.False(config.CommCenter.Active);
        Assert.Equal(1234, config.GuardTourManager.HistoricRecordLimit);
        // A new window without Open, so it shows the file exactly as the save left it.
        using (var form = new FormMain(AllTabsButDataBase))
            Assert.Equal("smtp.localhost", Get<MaskedTextBox>(form, "maskedTextBoxReportSendSMTPHost").Text);
    }

    [Fact]
    public void AStoredNumberOutsideItsFieldIsShownAtTheLimit_AndTheFieldsAfterItAreStillFilled()
    {
        var config = new CApplicationConfig().Load();
        // 20000 is above the field's maximum of 10000. The form must clamp it and go on filling
        // the other fields.
        config.GuardTour.MaxRecordsToShowInGrid = 20000;
        config.Deployer.SmtpHost = "mail.localhost";
        config.Save();
        using (var form = Open(AllTabsButDataBase))
        {
            Assert.Equal(10000, Get<NumericUpDown>(form, "numericUpDownMaxRecordsToShowInGrid").Value);
            Assert.Equal("mail.localhost", Get<MaskedTextBox>(form, "maskedTextBoxReportSendSMTPHost").Text);
        }
    }

    [Fact]
    public void SaveIsRefusedWhileTheFileServerXmlFolderIsTheActiveFileClientsSource()
    {
        // The same folder, trailing slash included, goes in both fields.
        string xml = Path.Combine(CustomFunction.CCustomFunction.GetProgramDataPath(), "XML") + "/";
        using (var form = Open(AllTabsButDataBase))
        {
            Get<CheckBox>(form, "checkBoxFileServerActive").Checked = true;
            Get<CheckBox>(form, "checkBoxFileClientActive").Checked = true;
            Get<MaskedTextBox>(form, "maskedTextBoxFileServerTargetPathXML").Text = xml;
            Get<MaskedTextBox>(form, "maskedTextBoxFileClientSourcePath").Text = xml;
            Click(form, "buttonSaveConfig_Click");
            // The save is refused, so the stored FileClient stays false as Open left it, and the
            // file server tab is selected.
            Assert.False(new CApplicationConfig().Load().FileClient.Active);
            Assert.Equal("tabPageConfigFileServer", Get<TabControl>(form, "tabControlConfig").SelectedTab.Name);

            // A subfolder is another path, so this save goes through.
            Get<MaskedTextBox>(form, "maskedTextBoxFileClientSourcePath").Text = xml + "Client/";
            Click(form, "buttonSaveConfig_Click");
            Assert.True(new CApplicationConfig().Load().FileClient.Active);
        }
    }

    [Fact]
    public void ThePasswordIsStoredAsItsCrc32_AndTheLoginAcceptsOnlyIt()
    {
        using (var form = Open(AllTabsButDataBase))
        {
            Get<MaskedTextBox>(form, "maskedTextBoxConfigPassword").Text = "secret";
            Click(form, "buttonSaveConfig_Click");
        }
        uint logText = new CApplicationConfig().Load().Process.LogText;
        Assert.Equal(2740786970u, logText);   // CRC-32 of "secret" without the final inversion
        var results = new[] { "secret", "Secret", "" }.Select(typed =>
        {
            // The dialog is built with the stored CRC. OK accepts only text with that CRC, so case
            // matters and empty text fails.
            using (var login = new ApplicationForms.FormLogin("", logText))
            {
                Get<TextBox>(login, "textBoxPassword").Text = typed;
                login.GetType().GetMethod("buttonOK_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(login, new object[] { null, EventArgs.Empty });
                return login.DialogResult;
            }
        }).ToArray();
        Assert.Equal(new[] { DialogResult.OK, DialogResult.Abort, DialogResult.Abort }, results);
    }
}

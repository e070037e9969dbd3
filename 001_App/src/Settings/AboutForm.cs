using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using App.Devices;
using App.Resources2;

namespace App.Settings
{
 public class AboutForm : Form
 {
  protected override void Dispose(bool disposing)
  {
   if (disposing && components != null)
    components.Dispose();

   base.Dispose(disposing);
  }

  private void InitializeComponent()
  {
   ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof(AboutForm));
   buttonPanel = new Panel();
   toggleButton = new Button();
   closeButton = new Button();
   logoPanel = new Panel();
   logoPictureBox = new PictureBox();
   textPanel = new Panel();
   infoTextBox = new RichTextBox();
   buttonPanel.SuspendLayout();
   logoPanel.SuspendLayout();
   ((ISupportInitialize)logoPictureBox).BeginInit();
   textPanel.SuspendLayout();
   SuspendLayout();
   buttonPanel.Controls.Add(toggleButton);
   buttonPanel.Controls.Add(closeButton);
   buttonPanel.Dock = DockStyle.Bottom;
   buttonPanel.Location = new Point(0, 82);
   buttonPanel.Name = StringTable.GetString1082();
   buttonPanel.Size = new Size(403, 31);
   buttonPanel.TabIndex = 0;
   toggleButton.Location = new Point(6, 5);
   toggleButton.Name = StringTable.GetString1083();
   toggleButton.Size = new Size(15, 21);
   toggleButton.TabIndex = 1;
   toggleButton.Text = StringTable.GetString1084();
   toggleButton.UseVisualStyleBackColor = true;
   toggleButton.Click += toggleButton_Click;
   closeButton.Anchor = (AnchorStyles.Top | AnchorStyles.Right);
   closeButton.Location = new Point(316, 5);
   closeButton.Name = StringTable.GetString1085();
   closeButton.Size = new Size(75, 23);
   closeButton.TabIndex = 0;
   closeButton.Text = StringTable.GetString1086();
   closeButton.UseVisualStyleBackColor = true;
   closeButton.Click += closeButton_Click;
   logoPanel.Controls.Add(logoPictureBox);
   logoPanel.Dock = DockStyle.Left;
   logoPanel.Location = new Point(0, 0);
   logoPanel.Name = StringTable.GetString1087();
   logoPanel.Size = new Size(82, 82);
   logoPanel.TabIndex = 3;
   logoPictureBox.Dock = DockStyle.Fill;
   logoPictureBox.Image = (Image)componentResourceManager.GetObject(StringTable.GetString1088());
   logoPictureBox.Location = new Point(0, 0);
   logoPictureBox.Name = StringTable.GetString1089();
   logoPictureBox.Size = new Size(82, 82);
   logoPictureBox.SizeMode = PictureBoxSizeMode.CenterImage;
   logoPictureBox.TabIndex = 3;
   logoPictureBox.TabStop = false;
   textPanel.Controls.Add(infoTextBox);
   textPanel.Dock = DockStyle.Fill;
   textPanel.Location = new Point(82, 0);
   textPanel.Name = StringTable.GetString1090();
   textPanel.Size = new Size(321, 82);
   textPanel.TabIndex = 4;
   infoTextBox.BackColor = SystemColors.Control;
   infoTextBox.BorderStyle = BorderStyle.None;
   infoTextBox.Dock = DockStyle.Fill;
   infoTextBox.Font = new Font(StringTable.GetString1091(), 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
   infoTextBox.Location = new Point(0, 0);
   infoTextBox.Name = StringTable.GetString1092();
   infoTextBox.ReadOnly = true;
   infoTextBox.Size = new Size(321, 82);
   infoTextBox.TabIndex = 3;
   infoTextBox.Text = StringTable.GetString11();
   AutoScaleDimensions = new SizeF(6f, 13f);
   AutoScaleMode = AutoScaleMode.Font;
   ClientSize = new Size(403, 113);
   Controls.Add(textPanel);
   Controls.Add(logoPanel);
   Controls.Add(buttonPanel);
   KeyPreview = true;
   Name = StringTable.GetString1093();
   StartPosition = FormStartPosition.CenterScreen;
   Text = StringTable.GetString1094();
   KeyDown += AboutForm_KeyDown;
   buttonPanel.ResumeLayout(false);
   logoPanel.ResumeLayout(false);
   ((ISupportInitialize)logoPictureBox).EndInit();
   textPanel.ResumeLayout(false);
   ResumeLayout(false);
  }

  public AboutForm()
  {
   InitializeComponent();
  }

  private void closeButton_Click(object sender, EventArgs e)
  {
   Close();
  }

  /// <summary>
  /// Hides Form.Show. It always opens a new modal dialog showing PrimaryText, and applies
  /// WindowTitle only when it is non-empty.
  /// </summary>
  public static new void Show()
  {
   AboutForm form = new AboutForm();
   form.infoTextBox.Text = PrimaryText;
   form.toggleState = 0;
   if (WindowTitle != null && WindowTitle.Length > 0)
    form.Text = WindowTitle;

   form.ShowDialog();
  }

  /// <summary>
  /// Flips between the two texts, with toggleState 0 for PrimaryText and 1 for AlternateText. Any
  /// other state leaves the dialog unchanged.
  /// </summary>
  private void toggleButton_Click(object sender, EventArgs e)
  {
   if (toggleState == 0)
   {
    infoTextBox.Text = AlternateText;
    toggleState++;
    toggleButton.Text = StringTable.GetString385();
   }
   else
   {
    if (toggleState != 1)
     return;

    infoTextBox.Text = PrimaryText;
    toggleState--;
    toggleButton.Text = StringTable.GetString1084();
   }
  }

  /// <summary>
  /// KeyPreview is set, so Escape closes the dialog whichever control has focus.
  /// </summary>
  private void AboutForm_KeyDown(object sender, KeyEventArgs e)
  {
   if (e.KeyCode == Keys.Escape)
    Close();
  }

  private IContainer components;

  private Panel buttonPanel;

  private Button closeButton;

  private Panel logoPanel;

  private PictureBox logoPictureBox;

  private Panel textPanel;

  private RichTextBox infoTextBox;

  private Button toggleButton;

  /// <summary>
  /// Static texts shared by every instance; set them before calling Show.
  /// </summary>
  public static string PrimaryText;
  public static string AlternateText;
  public byte toggleState;
  public static string WindowTitle;
 }
}

/*
 * Shows a fixed, centered tool window with a status label above a progress bar. Callers set the
 * bar with ShowProgress or step it with IncrementProgress, whose EventHandler signature lets it be
 * attached to an event. A value outside the bar's range throws.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DDBInterface
{

  public class DownloadProgressForm : Form
  {

    private System.ComponentModel.IContainer components = null;
    public ProgressBar m_ProgressBar;
    private Label m_Label;

    public DownloadProgressForm()
    {
      InitializeComponent();
    }

    public void ShowProgress(int Progress)
    {
      m_ProgressBar.Value = Progress;
    }

    public void ShowState(string State)
    {
      m_Label.Text = State;
    }

    public void IncrementProgress(object sender, EventArgs arg)
    {
      m_ProgressBar.Value++;
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code
    private void InitializeComponent()
    {
      this.m_ProgressBar = new System.Windows.Forms.ProgressBar();
      this.m_Label = new System.Windows.Forms.Label();
      this.SuspendLayout();
      // 
      // m_ProgressBar
      // 
      this.m_ProgressBar.Location = new System.Drawing.Point(12, 58);
      this.m_ProgressBar.Name = "m_ProgressBar";
      this.m_ProgressBar.Size = new System.Drawing.Size(610, 25);
      this.m_ProgressBar.TabIndex = 0;
      // 
      // m_Label
      // 
      this.m_Label.AutoSize = true;
      this.m_Label.Location = new System.Drawing.Point(12, 21);
      this.m_Label.Name = "m_Label";
      this.m_Label.Size = new System.Drawing.Size(0, 13);
      this.m_Label.TabIndex = 1;
      // 
      // DownloadProgressForm
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(634, 95);
      this.Controls.Add(this.m_Label);
      this.Controls.Add(this.m_ProgressBar);
      this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "DownloadProgressForm";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.StartPosition = FormStartPosition.CenterScreen;
      this.Text = "Progress form";
      this.ResumeLayout(false);
      this.PerformLayout();

    }
    #endregion
  }
}

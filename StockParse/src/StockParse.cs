/*
 * Hosts one stock chart docked to fill the window, and hands each key that reaches ProcessCmdKey
 * to that chart before the form's normal key handling.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using StockParser;

namespace StockParse
{
	public class StockParse : Form
	{
		private StockChart stockChart1;

		private IContainer components = null;

		public StockParse()
		{
			InitializeComponent();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.stockChart1 = new StockChart();
			this.SuspendLayout();
			// 
			// stockChart1
			// 
			this.stockChart1.BackColor = SystemColors.ActiveCaptionText;
			this.stockChart1.Dock = DockStyle.Fill;
			this.stockChart1.Location = new Point(0, 0);
			this.stockChart1.Name = "stockChart1";
			this.stockChart1.Size = new Size(619, 468);
			this.stockChart1.TabIndex = 0;
			// 
			// StockParse
			// 
			this.AutoScaleDimensions = new SizeF(6F, 12F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(619, 468);
			this.Controls.Add(this.stockChart1);
			this.Name = "StockParse";
			this.Text = "Form1";
			this.ResumeLayout(false);
		}

		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			stockChart1.ProcessKeyDown(keyData);
			// The base result is still returned, so the chart seeing the key does not stop the
			// form's own shortcut handling.
			return base.ProcessCmdKey(ref msg, keyData);
		}
	}
}

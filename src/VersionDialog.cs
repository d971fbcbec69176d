/*
 * About box that shows a fixed title and the running assembly's version. The one OK button is both
 * the accept button and the cancel button, so Enter and Esc both close it with OK.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace rd_monitor
{
	/// <summary>
	/// バージョン情報ダイアログ
	/// </summary>
	public class VersionDialog : System.Windows.Forms.Form
	{
		/// <summary>
		/// 必要なデザイナ変数。
		/// </summary>
		private System.ComponentModel.Container components = null;

		private System.Windows.Forms.Label labelTitle;
		private System.Windows.Forms.Label labelVersion;
		private System.Windows.Forms.Button buttonOK;

		public VersionDialog()
		{
			//
			// Windows フォーム デザイナ サポートに必要です。
			//
			InitializeComponent();

			// The version is read at run time from this assembly's metadata, so the label follows
			// the build and is not set in the designer.
			labelVersion.Text = "バージョン " + typeof(VersionDialog).Assembly.GetName().Version.ToString();
		}

		/// <summary>
		/// 使用されているリソースに後処理を実行します。
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows フォーム デザイナで生成されたコード 
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.labelTitle = new System.Windows.Forms.Label();
			this.labelVersion = new System.Windows.Forms.Label();
			this.buttonOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labelTitle
			// 
			this.labelTitle.Location = new System.Drawing.Point(16, 16);
			this.labelTitle.Size = new System.Drawing.Size(200, 16);
			this.labelTitle.Text = "ネットdeモニター支援";
			// 
			// labelVersion
			// 
			this.labelVersion.Location = new System.Drawing.Point(16, 40);
			this.labelVersion.Size = new System.Drawing.Size(200, 16);
			// 
			// buttonOK
			// 
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.Location = new System.Drawing.Point(140, 72);
			this.buttonOK.Size = new System.Drawing.Size(76, 24);
			this.buttonOK.TabIndex = 0;
			this.buttonOK.Text = "OK";
			// 
			// VersionDialog
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.CancelButton = this.buttonOK;
			this.ClientSize = new System.Drawing.Size(232, 108);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
					this.labelTitle,
					this.labelVersion,
					this.buttonOK});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "VersionDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "バージョン情報";
			this.ResumeLayout(false);

		}
		#endregion
	}
}

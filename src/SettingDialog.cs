/*
 * Modal dialog that edits the Setting object it is given, in place. The constructor copies five
 * fields into text boxes. OK parses the two numbers and writes all five fields back. Cancel closes
 * the dialog without touching the object.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace rd_monitor
{
	/// <summary>
	/// 設定ダイアログ（渡された設定をその場で書き換えます）
	/// </summary>
	public class SettingDialog : System.Windows.Forms.Form
	{
		/// <summary>
		/// 必要なデザイナ変数。
		/// </summary>
		private System.ComponentModel.Container components = null;

		private System.Windows.Forms.Label labelHostName;
		private System.Windows.Forms.TextBox textHostName;
		private System.Windows.Forms.Label labelUsername;
		private System.Windows.Forms.TextBox textUsername;
		private System.Windows.Forms.Label labelPassword;
		private System.Windows.Forms.TextBox textPassword;
		private System.Windows.Forms.Label labelBitrate;
		private System.Windows.Forms.TextBox textBitrate;
		private System.Windows.Forms.Label labelBufferTime;
		private System.Windows.Forms.TextBox textBufferTime;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;

		/// <summary>
		/// This is the caller's own object, so the OK handler's writes are the dialog's only output
		/// and nothing is copied back.
		/// </summary>
		private Setting setting;

		public SettingDialog(Setting setting)
		{
			//
			// Windows フォーム デザイナ サポートに必要です。
			//
			InitializeComponent();

			// 現在の設定を表示
			this.setting = setting;
			textHostName.Text = setting.hostName;
			textUsername.Text = setting.username;
			textPassword.Text = setting.password;
			// Numbers are shown with ToString, so a fresh Setting shows "0", and that text parses
			// again if left as it is.
			textBitrate.Text = setting.bitrate.ToString();
			textBufferTime.Text = setting.bufferTime.ToString();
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
			this.labelHostName = new System.Windows.Forms.Label();
			this.textHostName = new System.Windows.Forms.TextBox();
			this.labelUsername = new System.Windows.Forms.Label();
			this.textUsername = new System.Windows.Forms.TextBox();
			this.labelPassword = new System.Windows.Forms.Label();
			this.textPassword = new System.Windows.Forms.TextBox();
			this.labelBitrate = new System.Windows.Forms.Label();
			this.textBitrate = new System.Windows.Forms.TextBox();
			this.labelBufferTime = new System.Windows.Forms.Label();
			this.textBufferTime = new System.Windows.Forms.TextBox();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labelHostName
			// 
			this.labelHostName.Location = new System.Drawing.Point(8, 11);
			this.labelHostName.Size = new System.Drawing.Size(96, 16);
			this.labelHostName.Text = "ホスト名(&H)";
			// 
			// textHostName
			// 
			this.textHostName.Location = new System.Drawing.Point(112, 8);
			this.textHostName.Size = new System.Drawing.Size(160, 19);
			this.textHostName.TabIndex = 1;
			// 
			// labelUsername
			// 
			this.labelUsername.Location = new System.Drawing.Point(8, 39);
			this.labelUsername.Size = new System.Drawing.Size(96, 16);
			this.labelUsername.Text = "ユーザー名(&U)";
			// 
			// textUsername
			// 
			this.textUsername.Location = new System.Drawing.Point(112, 36);
			this.textUsername.Size = new System.Drawing.Size(160, 19);
			this.textUsername.TabIndex = 3;
			// 
			// labelPassword
			// 
			this.labelPassword.Location = new System.Drawing.Point(8, 67);
			this.labelPassword.Size = new System.Drawing.Size(96, 16);
			this.labelPassword.Text = "パスワード(&P)";
			// 
			// textPassword
			// 
			this.textPassword.Location = new System.Drawing.Point(112, 64);
			this.textPassword.PasswordChar = '*';
			this.textPassword.Size = new System.Drawing.Size(160, 19);
			this.textPassword.TabIndex = 5;
			// 
			// labelBitrate
			// 
			this.labelBitrate.Location = new System.Drawing.Point(8, 95);
			this.labelBitrate.Size = new System.Drawing.Size(96, 16);
			this.labelBitrate.Text = "ビットレート(&B)";
			// 
			// textBitrate
			// 
			this.textBitrate.Location = new System.Drawing.Point(112, 92);
			this.textBitrate.Size = new System.Drawing.Size(160, 19);
			this.textBitrate.TabIndex = 7;
			// 
			// labelBufferTime
			// 
			this.labelBufferTime.Location = new System.Drawing.Point(8, 123);
			this.labelBufferTime.Size = new System.Drawing.Size(96, 16);
			this.labelBufferTime.Text = "バッファ時間(&T)";
			// 
			// textBufferTime
			// 
			this.textBufferTime.Location = new System.Drawing.Point(112, 120);
			this.textBufferTime.Size = new System.Drawing.Size(160, 19);
			this.textBufferTime.TabIndex = 9;
			// 
			// buttonOK
			// 
			this.buttonOK.Location = new System.Drawing.Point(112, 152);
			this.buttonOK.Size = new System.Drawing.Size(76, 24);
			this.buttonOK.TabIndex = 10;
			this.buttonOK.Text = "OK";
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(196, 152);
			this.buttonCancel.Size = new System.Drawing.Size(76, 24);
			this.buttonCancel.TabIndex = 11;
			this.buttonCancel.Text = "キャンセル";
			// 
			// SettingDialog
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(280, 184);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
					this.labelHostName,
					this.textHostName,
					this.labelUsername,
					this.textUsername,
					this.labelPassword,
					this.textPassword,
					this.labelBitrate,
					this.textBitrate,
					this.labelBufferTime,
					this.textBufferTime,
					this.buttonOK,
					this.buttonCancel});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SettingDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "オプション";
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The OK button has no DialogResult of its own, so the dialog stays open unless this
		/// handler sets one.
		/// </summary>
		private void buttonOK_Click(object sender, System.EventArgs e) {
			// 数値を確認してから入力内容を設定に書き戻す
			int bitrate, bufferTime;
			// Both numbers are parsed before any field is written. For example, bitrate "512" with
			// buffer time "abc" shows the message and leaves even hostName unchanged.
			try {
				bitrate = int.Parse(textBitrate.Text);
				bufferTime = int.Parse(textBufferTime.Text);
			} catch (Exception) {
				MessageBox.Show(this, "ビットレートとバッファ時間は整数で入力してください。");
				return;
			}
			setting.hostName = textHostName.Text;
			setting.username = textUsername.Text;
			setting.password = textPassword.Text;
			setting.bitrate = bitrate;
			setting.bufferTime = bufferTime;
			// Setting DialogResult closes the modal dialog and returns OK to the ShowDialog
			// caller.
			DialogResult = DialogResult.OK;
		}
	}
}

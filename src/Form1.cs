/*
 * Runs a Windows Forms window that remote-controls a networked recorder over HTTP and shows its
 * monitor stream in an embedded web browser. The constructor loads the settings and then starts a
 * SocketThread. That thread keeps a TCP connection to the recorder, acknowledges each well-formed
 * message, and passes decoded port numbers and status codes back to the form through BeginInvoke.
 * When a port arrives, OnNotifyPort fills an HTML template with the host and port, writes it
 * beside the executable and loads it in the browser. Key presses become remote-control codes sent
 * as HTTP GETs, and view options are saved with the settings when the window closes.
 */
using System;
using System.Drawing;
using System.Resources;
using System.ComponentModel;
using System.Windows.Forms;
using System.Net;
using System.IO;
using System.Xml.Serialization;
using System.Threading;
using System.Net.Sockets;

namespace rd_monitor
{
	/// <summary>
	/// ネットdeモニター支援のメインフォーム
	/// </summary>
	public class Form1 : System.Windows.Forms.Form
	{
		/// <summary>
		/// 必要なデザイナ変数。
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Receiver thread running SocketThread.Run; Form1_Closed aborts it if it is still alive.
		/// </summary>
		private System.Threading.Thread socketThread;
		private AxSHDocVw.AxWebBrowser axWebBrowser;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem menuView;
		private System.Windows.Forms.MenuItem menuViewTopmost;
		private System.Windows.Forms.MenuItem menuHelp;
		private System.Windows.Forms.StatusBar statusBar;
		private System.Windows.Forms.StatusBarPanel statusBarText;
		private System.Windows.Forms.MenuItem menuFileExit;
		private System.Windows.Forms.MenuItem menuHelpVersion;
		private System.Windows.Forms.MenuItem menuViewOption;
		private System.Windows.Forms.MenuItem menuViewStatusBar;
		private System.Windows.Forms.MenuItem menuViewTitleBar;
		private System.Windows.Forms.MenuItem menuViewSeparator;
		private System.Windows.Forms.MenuItem menuFileSeparator;

		/// <summary>
		/// Set true by OnNotifyPort and false by a successful disconnect; menuFile_Popup uses it to
		/// choose which File menu items are enabled.
		/// </summary>
		private bool monitorStarted;
		private Setting setting;
		/// <summary>
		/// Exposes the shared Setting object so that the receiver thread can read the host name.
		/// </summary>
		public Setting Setting
		{
			get { return setting; }
		}
		private System.Windows.Forms.MenuItem menuFile;
		private System.Windows.Forms.MenuItem menuFileConnect;
		private System.Windows.Forms.MenuItem menuFileDisconnect;
		private System.Windows.Forms.MenuItem menuFileReconnect;

		/// <summary>
		/// Indexed by SetStatusText(int): 0 means preparing, 1 means monitoring, and the rest give
		/// reasons why monitoring is not possible.
		/// </summary>
		private string[] statusMessage = new string[] {
			"準備中",
			"モニター中",
			"モニター不可",
			"モニター不可（本体録画中）",
			"モニター不可（本体レート変換ダビング中）",
			"モニター不可（本体DVD-Videoメニュー作成中）",
			"モニター不可（コピー禁止信号検出）",
			"モニター不可（本体CD再生中）",
			"モニター不可（本体DV連動録画GUI表示中）",
			"モニター不可（本体電源OFF）",
			"モニター不可（本体Line-U選局）",
			"モニター不可（本体DVD-Video Audio96kHz再生中）",
			"モニター不可（本体DVD-Videoファイナライズ中）",
			"モニター不可（本体HDD内ダビング中）",
			"モニター不可（本体ネットdeダビング中）"
		};

		public Form1()
		{
			//
			// Windows フォーム デザイナ サポートに必要です。
			//
			InitializeComponent();

			// 設定の読み込み
			try {
				// Any exception while loading, including a missing file, goes to the catch block,
				// which creates a default Setting and opens the settings dialog.
				setting = Setting.Deserialise(Setting.FilePath);
				// The stored form is "00" followed by the Base64 of the UTF-8 bytes, as written by
				// Form1_Closed; for example "pw" is stored as "00cHc=".
				if (setting.password.Substring(0, 2) == "00") {
					string passRaw = setting.password.Substring(2);
					// A bare "00" stands for an empty password, so decoding is skipped.
					if (passRaw != "") {
						setting.password = System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(passRaw));
					} else {
						setting.password = "";
					}
				} else {
					// Any other prefix is treated as an unsupported format, and the password is
					// cleared, so later requests send an empty password.
					MessageBox.Show("パスワードの暗号化形式が新しくて対応できません。");
					setting.password = "";
				}
			} catch (Exception) {
				// 設定ファイルの読み込みが失敗したので
				// 新規作成して設定ダイアログを表示
				setting = new Setting();
				SettingDialog dialog = new SettingDialog(setting);
				dialog.ShowDialog(this);
			}

			// Sets both the control and the menu check mark from the saved value so that the two
			// start out in step.
			statusBar.Visible = menuViewStatusBar.Checked = setting.displayStatusbar;
			TopMost = menuViewTopmost.Checked = setting.topmost;

			// メッセージ受信スレッドを立ち上げる
			SocketThread receiver = new SocketThread(this);
			// The thread starts only after setting has been assigned, because Run reads
			// control.Setting.hostName straight away.
			socketThread = new System.Threading.Thread(new ThreadStart(receiver.Run));
			socketThread.Start();

			monitorStarted = false;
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Form1));
			this.axWebBrowser = new AxSHDocVw.AxWebBrowser();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuFile = new System.Windows.Forms.MenuItem();
			this.menuFileConnect = new System.Windows.Forms.MenuItem();
			this.menuFileDisconnect = new System.Windows.Forms.MenuItem();
			this.menuFileReconnect = new System.Windows.Forms.MenuItem();
			this.menuFileSeparator = new System.Windows.Forms.MenuItem();
			this.menuFileExit = new System.Windows.Forms.MenuItem();
			this.menuView = new System.Windows.Forms.MenuItem();
			this.menuViewStatusBar = new System.Windows.Forms.MenuItem();
			this.menuViewTitleBar = new System.Windows.Forms.MenuItem();
			this.menuViewSeparator = new System.Windows.Forms.MenuItem();
			this.menuViewTopmost = new System.Windows.Forms.MenuItem();
			this.menuViewOption = new System.Windows.Forms.MenuItem();
			this.menuHelp = new System.Windows.Forms.MenuItem();
			this.menuHelpVersion = new System.Windows.Forms.MenuItem();
			this.statusBar = new System.Windows.Forms.StatusBar();
			this.statusBarText = new System.Windows.Forms.StatusBarPanel();
			((System.ComponentModel.ISupportInitialize)(this.axWebBrowser)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarText)).BeginInit();
			this.SuspendLayout();
			// 
			// axWebBrowser
			// 
			this.axWebBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
			this.axWebBrowser.Enabled = true;
			this.axWebBrowser.Location = new System.Drawing.Point(0, 0);
			this.axWebBrowser.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axWebBrowser.OcxState")));
			this.axWebBrowser.Size = new System.Drawing.Size(304, 222);
			this.axWebBrowser.TabIndex = 4;
			this.axWebBrowser.Enter += new System.EventHandler(this.axWebBrowser_Enter);
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
					this.menuFile,
					this.menuView,
					this.menuHelp});
			// 
			// menuFile
			// 
			this.menuFile.Index = 0;
			this.menuFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
					this.menuFileConnect,
					this.menuFileDisconnect,
					this.menuFileReconnect,
					this.menuFileSeparator,
					this.menuFileExit});
			this.menuFile.Text = "ファイル(&F)";
			this.menuFile.Popup += new System.EventHandler(this.menuFile_Popup);
			// 
			// menuFileConnect
			// 
			this.menuFileConnect.Index = 0;
			this.menuFileConnect.Text = "接続(&C)";
			this.menuFileConnect.Click += new System.EventHandler(this.menuFileConnect_Click);
			// 
			// menuFileDisconnect
			// 
			this.menuFileDisconnect.Index = 1;
			this.menuFileDisconnect.Text = "切断(&D)";
			this.menuFileDisconnect.Click += new System.EventHandler(this.menuFileDisconnect_Click);
			// 
			// menuFileReconnect
			// 
			this.menuFileReconnect.Index = 2;
			this.menuFileReconnect.Text = "再接続(&R)";
			this.menuFileReconnect.Click += new System.EventHandler(this.menuFileReconnect_Click);
			// 
			// menuFileSeparator
			// 
			this.menuFileSeparator.Index = 3;
			this.menuFileSeparator.Text = "-";
			// 
			// menuFileExit
			// 
			this.menuFileExit.Index = 4;
			this.menuFileExit.Text = "終了(&E)";
			this.menuFileExit.Click += new System.EventHandler(this.menuFileExit_Click);
			// 
			// menuView
			// 
			this.menuView.Index = 1;
			this.menuView.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
					this.menuViewStatusBar,
					this.menuViewTitleBar,
					this.menuViewSeparator,
					this.menuViewTopmost,
					this.menuViewOption});
			this.menuView.Text = "表示(&V)";
			// 
			// menuViewStatusBar
			// 
			this.menuViewStatusBar.Index = 0;
			this.menuViewStatusBar.Text = "ステータスバー(&S)";
			this.menuViewStatusBar.Click += new System.EventHandler(this.menuViewStatusBar_Click);
			// 
			// menuViewTitleBar
			// 
			this.menuViewTitleBar.Index = 1;
			this.menuViewTitleBar.Text = "タイトルバー＆メニューバー(&T)";
			this.menuViewTitleBar.Visible = false;
			this.menuViewTitleBar.Click += new System.EventHandler(this.menuViewTitleBar_Click);
			// 
			// menuViewSeparator
			// 
			this.menuViewSeparator.Index = 2;
			this.menuViewSeparator.Text = "-";
			// 
			// menuViewTopmost
			// 
			this.menuViewTopmost.Index = 3;
			this.menuViewTopmost.Shortcut = System.Windows.Forms.Shortcut.CtrlT;
			this.menuViewTopmost.Text = "常に手前に表示(&T)";
			this.menuViewTopmost.Click += new System.EventHandler(this.menuViewTopmost_Click);
			// 
			// menuViewOption
			// 
			this.menuViewOption.Index = 4;
			this.menuViewOption.Text = "オプション(&O)";
			this.menuViewOption.Click += new System.EventHandler(this.menuViewOption_Click);
			// 
			// menuHelp
			// 
			this.menuHelp.Index = 2;
			this.menuHelp.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
					this.menuHelpVersion});
			this.menuHelp.Text = "ヘルプ(&H)";
			// 
			// menuHelpVersion
			// 
			this.menuHelpVersion.Index = 0;
			this.menuHelpVersion.Text = "バージョン情報(&A)";
			this.menuHelpVersion.Click += new System.EventHandler(this.menuHelpVersion_Click);
			// 
			// statusBar
			// 
			this.statusBar.Location = new System.Drawing.Point(0, 202);
			this.statusBar.Name = "statusBar";
			this.statusBar.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
																						this.statusBarText});
			this.statusBar.ShowPanels = true;
			this.statusBar.Size = new System.Drawing.Size(304, 20);
			this.statusBar.TabIndex = 5;
			// 
			// statusBarText
			// 
			this.statusBarText.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
			this.statusBarText.Width = 288;
			// 
			// Form1
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.ClientSize = new System.Drawing.Size(304, 222);
			this.Controls.Add(this.statusBar);
			this.Controls.Add(this.axWebBrowser);
			this.Menu = this.mainMenu1;
			this.Name = "Form1";
			this.Text = "ネットdeモニター支援";
			this.Closed += new System.EventHandler(this.Form1_Closed);
			((System.ComponentModel.ISupportInitialize)(this.axWebBrowser)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarText)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// 此メインフォームにメインエントリーポイントがあります。
		/// </summary>
		[STAThread]
		static void Main() 
		{
			// The STAThread attribute on Main puts the form, and with it the ActiveX browser
			// control, on a single-threaded apartment thread.
			Application.Run(new Form1());
		}

		/// <summary>
		/// HTTP GETを行ないます。
		/// </summary>
		/// <param name="url">対象となるURL</param>
		/// <returns>成功した場合、trueを返します。</returns>
		private bool HttpAccess(string url) {
			try {
				using (WebClient webClient = new WebClient()) {
					// Every request sends the configured user name and password; any error from
					// the request or the read is shown in a message box and returned as false
					// instead of being thrown.
					NetworkCredential credential = new NetworkCredential(setting.username, setting.password);
					webClient.Credentials = credential;
					using (Stream data = webClient.OpenRead(url))
					using (StreamReader reader = new StreamReader(data)) {
						// Only whether the request succeeds matters, so the body is read to the
						// end and not used.
						reader.ReadToEnd(); // 戻り値は読まずに捨てる
						data.Close();
					}
				}
				return true;
			} catch (Exception ex) {
				MessageBox.Show(ex.ToString());
				return false;
			}
		}

		/// <summary>
		/// ポート番号受信の通知を受けます。
		/// </summary>
		/// <param name="portNum">ポート番号</param>
		public void OnNotifyPort(string portNum) {
			// portNum is the decimal string built by SocketThread.NotifyPort.
			string url = "rtsp://" + setting.hostName + ":" + portNum + "/monitor.mpg";
			SetStatusText(url + "へアクセスします");

			String appPath = Path.GetDirectoryName(Application.ExecutablePath);

			// テンプレート取得
			string templatePath = Path.Combine(appPath, "template.html");
			string template;
			try {
				using (StreamReader reader = File.OpenText(templatePath)) {
					template = reader.ReadToEnd();
				}
			} catch (Exception) {
				// On either file error the status goes back to index 0 and monitorStarted stays
				// unchanged.
				MessageBox.Show(this, templatePath + "を開けません");
				SetStatusText(0);
				return;
			}

			// 交換結果をテンポラリファイルに書き出し
			string tempPath = Path.Combine(appPath, "tmp.html");
			try {
				using (StreamWriter writer = new StreamWriter(File.Create(tempPath))) {
					// Every "$host$" in the template becomes "host:port"; for example, host "rd"
					// and port "5004" give "rd:5004".
					template = template.Replace("$host$", setting.hostName + ":" + portNum);
					writer.Write(template);
				}
			} catch (Exception) {
				MessageBox.Show(this, tempPath +"に書き込めません");
				SetStatusText(0);
				return;
			}

			// そいつをロード
			Object pathObj = tempPath;
			// Navigate2 takes its target as a ref object, so the path is boxed into a local
			// variable first.
			axWebBrowser.Navigate2(ref pathObj);

			// monitorStarted becomes true only once the page load has been requested, not when
			// connecting is requested.
			monitorStarted = true;
			SetStatusText(1);
		}

		#region キー処理

		/// <summary>
		/// Digit, period, comma, arrow, Enter, Escape and Home keys are sent to the recorder.
		/// Returning true marks them as handled, so normal form processing does not see them. All
		/// other keys go to the base class.
		/// </summary>
		protected override bool ProcessCmdKey(ref System.Windows.Forms.Message msg, System.Windows.Forms.Keys keyData) {
			switch(keyData) {
				case Keys.D0:
					SendKeyToRd(0);
					return true;
				case Keys.D1:
					SendKeyToRd(1);
					return true;
				case Keys.D2:
					SendKeyToRd(2);
					return true;
				case Keys.D3:
					SendKeyToRd(3);
					return true;
				case Keys.D4:
					SendKeyToRd(4);
					return true;
				case Keys.D5:
					SendKeyToRd(5);
					return true;
				case Keys.D6:
					SendKeyToRd(6);
					return true;
				case Keys.D7:
					SendKeyToRd(7);
					return true;
				case Keys.D8:
					SendKeyToRd(8);
					return true;
				case Keys.D9:
					SendKeyToRd(9);
					return true;
				case Keys.OemPeriod:
					SendKeyToRd(30);
					return true;
				case Keys.Oemcomma:
					SendKeyToRd(31);
					return true;
				case Keys.Up:
					SendKeyToRd(192);
					return true;
				case Keys.Down:
					SendKeyToRd(200);
					return true;
				case Keys.Left:
					SendKeyToRd(204);
					return true;
				case Keys.Right:
					SendKeyToRd(196);
					return true;
				case Keys.Enter:
					SendKeyToRd(68);
					return true;
				case Keys.Escape:
					SendKeyToRd(83);
					return true;
				case Keys.Home:
					SendKeyToRd(70);
					return true;
				default:
					break;
			}
			return base.ProcessCmdKey (ref msg, keyData);
		}

		/// <summary>
		/// 本体にリモコンキーを送信します。
		/// </summary>
		/// <param name="code">リモコンコード</param>
		private void SendKeyToRd(int code) {
			// The code is written as at least two lowercase hex digits; for example 9 gives "09",
			// 30 gives "1e" and 192 gives "c0".
			string url = "http://" + setting.hostName + "/remote/remote.htm?key=" + (code < 16 ? "0" : "") + System.Convert.ToString(code, 16);
			HttpAccess(url);
		}

		#endregion

		#region コントールアクセス用メソッド

		/// <summary>
		/// ステータスバーの領域に文字列を表示します。
		/// </summary>
		/// <param name="state">ステータス番号</param>
		public void SetStatusText(int state) {
			// State numbers past the end of statusMessage are ignored, so the current text stays
			// as it is.
			if (state >= statusMessage.Length) return;
			SetStatusText(statusMessage[state]);
		}
		private void SetStatusText(string text) { statusBarText.Text = text; }

		#endregion

		#region イベントハンドラ

		private void Form1_Closed(object sender, System.EventArgs e) {
			// スレッド生成中ならば終了
			if (socketThread.IsAlive) {
				// Waits at most 1000 ms for the receiver to finish before the settings are saved.
				socketThread.Abort();
				socketThread.Join(1000); // タイムアウトつき
			}

			// ファイル終了時、その時の設定を保存する
			setting.password = "00" + System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(setting.password));
			setting.Serialise(Setting.FilePath);
		}

		/// <summary>
		/// Moves focus back to the form whenever the browser control takes it.
		/// </summary>
		private void axWebBrowser_Enter(object sender, System.EventArgs e) {
			// 余計なフォーカスが入るのがウザい
			this.Focus();
		}

		#endregion

		#region メニューイベント

		/// <summary>
		/// Runs each time the File menu opens, so the enabled states always match the current
		/// monitorStarted.
		/// </summary>
		private void menuFile_Popup(object sender, System.EventArgs e) {
			menuFileConnect.Enabled = !monitorStarted;
			menuFileDisconnect.Enabled = monitorStarted;
			menuFileReconnect.Enabled = monitorStarted;
		}

		private void menuFileConnect_Click(object sender, System.EventArgs e) {
			SetStatusText(0);
			// Asks the recorder to start monitoring with the configured bitrate and buffer time.
			// monitorStarted is not set here; it becomes true only when the recorder reports a
			// port over the socket.
			HttpAccess("http://" + setting.hostName  + "/remote/remote.htm?monicom=1&param1="
				+ setting.bitrate.ToString()
				+ "&param2=" + setting.bufferTime);
		}

		private void menuFileDisconnect_Click(object sender, System.EventArgs e) {
			// The state is cleared and the status changed only when the request succeeds.
			if (HttpAccess("http://" + setting.hostName + "/remote/remote.htm?monicom=2&param1=00&param2=0")) {
				monitorStarted = false;
				SetStatusText("停止中");
			}
		}

		private void menuFileReconnect_Click(object sender, System.EventArgs e) {
			if (monitorStarted) {
				// Connect is sent afterwards even if this disconnect request fails.
				menuFileDisconnect_Click(sender, e);
			}
			menuFileConnect_Click(sender, e);
		}

		private void menuFileExit_Click(object sender, System.EventArgs e) {
			// 終わる
			this.Close();
		}

		private void menuViewTopmost_Click(object sender, System.EventArgs e) {
			// 常に手前に表示
			setting.topmost = menuViewTopmost.Checked = !menuViewTopmost.Checked;

			this.TopMost = menuViewTopmost.Checked;
		}

		private void menuViewStatusBar_Click(object sender, System.EventArgs e) {
			// ステータスバーを表示
			setting.displayStatusbar = menuViewStatusBar.Checked = !menuViewStatusBar.Checked;
			statusBar.Visible = menuViewStatusBar.Checked;
		}

		private void menuViewTitleBar_Click(object sender, System.EventArgs e) {
			// タイトルバー＆メニューバー
			setting.displayTitlebar = menuViewTitleBar.Checked = !menuViewTitleBar.Checked;
			if (menuViewTitleBar.Checked) {
				this.FormBorderStyle = FormBorderStyle.Sizable;
			} else {
				this.FormBorderStyle = FormBorderStyle.None;
			}
		}

		private void menuViewOption_Click(object sender, System.EventArgs e) {
			// オプションを表示＆設定
			SettingDialog dialog = new SettingDialog(setting);
			// The dialog edits this same Setting object, so changes apply to later HTTP requests.
			// The receiver thread, however, resolved the host only once, when it started.
			dialog.ShowDialog(this);
		}

		private void menuHelpVersion_Click(object sender, System.EventArgs e) {
			VersionDialog dialog = new VersionDialog();
			dialog.ShowDialog(this);
		}
		#endregion
	}

	/// <summary>
	/// 受信スレッドクラス
	/// </summary>
	public class SocketThread {
		/// <summary>
		/// These signatures match OnNotifyPort and SetStatusText(int), so the form methods can be
		/// wrapped for BeginInvoke.
		/// </summary>
		public delegate void StringNotifyDelegate(string str);
		public delegate void IntNotifyDelegate(int num);

		/// <summary>
		/// メインコントロール
		/// </summary>
		private Form1 control;

		/// <summary>
		/// Checked once per pass of Run's receive loop, which pauses 100 ms between passes.
		/// </summary>
		private bool stopFlag;
		public bool StopFlag {
			get { return stopFlag; }
			set { stopFlag = value; }
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="control">メインコントロール</param>
		public SocketThread(Form1 control) {
			this.control = control;
			stopFlag = false;
		}

		/// <summary>
		/// ネットワーク接続・受信します。
		/// </summary>
		public void Run() {
			Socket socket;
			try {
				// 本体情報
				IPAddress hostIP = Dns.GetHostByName(control.Setting.hostName).AddressList[0];
				// Uses the first address resolved for the host name, with a fixed TCP port.
				IPEndPoint endPoint = new IPEndPoint(hostIP, 1048);

				// 接続
				socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
				socket.Connect(endPoint);
			} catch (SocketException) {
				// Only SocketException is caught here. The thread then ends without any notice, so
				// no port or status updates will arrive.
				return; // 本体が見つからない（電源OFF、ホスト名違い）ので受信しない
			}
			if (!socket.Connected)
				return;

			// 受信
			while (!stopFlag) {
				// A two-byte reply, rebuilt on each pass and sent back after each message that
				// passes the length checks.
				byte[] returnData = new byte[2];
				returnData[0] = 0x10;
				returnData[1] = 0x48;

				// Polls instead of blocking, and treats whatever bytes are buffered as one
				// message. A message split across reads, or two messages read together, therefore
				// fails the length check and is dropped.
				if (socket.Available != 0) {
					int recvLen = socket.Available;
					byte[] recvData = new byte[recvLen];
					socket.Receive(recvData, recvLen, SocketFlags.None);

					if (recvLen < 8)
						continue; // ヘッダーに満たないので無視

					int p = 0;
					// The header is big-endian: bytes 0–1 hold the total length, bytes 2–3 are
					// read but not used, and bytes 4–7 hold the type. For example, leading bytes
					// 00 0C give messageLen 12.
					int messageLen = (recvData[p++] << 8)
								| recvData[p++];
					int unknown = (recvData[p++] << 8)
								| recvData[p++];
					int messageType = (recvData[p++] << 24)
										| (recvData[p++] << 12)
										| (recvData[p++] << 8)
										| recvData[p++];
					// The declared length must equal the number of bytes actually read.
					if (messageLen != recvLen)
						continue; // Dataが長さが違うので無視

					// パケット処理

					// 返事を返す（全部）
					socket.Send(returnData);
						
					// Only types with bit 0x10000000 set, as when byte 4 is 0x10, are decoded
					// further; other messages are acknowledged and then ignored.
					if ((messageType & 0x10000000) != 0) {
						// 自作系
						// length(2byte) + ?(2byte) + 0x10000000(4byte) + messageType(1byte) + data(3byte)
						if (messageLen != 12)
							continue; // 長さが違うので無視

						// Byte 8 is the subtype, and bytes 9–11 form a 24-bit big-endian value.
						int type = recvData[p++];
						int data = (recvData[p++] << 16)
									| (recvData[p++] << 8)
									| recvData[p++];

						// 分割
						if (type == 1) {
							int code = data;
							int port;
							
							// コードをポート番号に変換
							switch(code) {
								// The switch has only a default branch, so every code goes through
								// the bit mapping below.
								default:
								int bit22 = (code >> 22 & 1) * 0x08;
								int bit21 = (code >> 21 & 1) * 0x8000;
								int bit20 = (code >> 20 & 1) * 0x0200;
								int bit19 = (code >> 19 & 1) * 0x0001;
								int bit18 = (code >> 18 & 1) * 0x1000;
								int bit17 = (code >> 17 & 1) * 0x0004;
								int bit15 = (code >> 15 & 1) * 0x0080;
								int bit13 = (code >> 13 & 1) * 0x0400;
								int bit12 = (code >> 12 & 1) * 0x0010;
								int bit10 = (code >> 10 & 1) * 0x0040;
								int bit9 = (code >> 9 & 1) * 0x4000;
								int bit7 = (code >> 7 & 1) * 0x0002;
								int bit5 = (code >> 5 & 1) * 0x0800;
								int bit4 = (code >> 4 & 1) * 0x0100;
								int bit3 = (code >> 3 & 1) * 0x2000;
								int bit1 = (code >> 1 & 1) * 0x0020;
								// Each listed bit of code moves to a fixed bit of a 16-bit value,
								// and the sum is inverted and masked to 16 bits. For example, code
								// 0 gives port 65535, and a code with only bit 19 set gives 65534.
								port = ~(bit22 + bit21 + bit20 + bit19 + bit18 + bit17 + bit15 + bit13
									+ bit12 + bit10 + bit9 + bit7 + bit5 + bit4 + bit3 + bit1) & 0xffff;

								NotifyPort(port);
								break;
							}
						} else {
							// Any other subtype is passed as a status index to SetStatusText(int).
							NotifyStatus(data);
						}
					}
				}

				// CPU握りつぶし防止
				System.Threading.Thread.Sleep(100);
			}
		}

		/// <summary>
		/// ポート番号が分かったことを通知する
		/// </summary>
		/// <param name="port">ポート番号</param>
		private void NotifyPort(int port) {
			// BeginInvoke runs OnNotifyPort on the UI thread. Waiting on the handle blocks the
			// receiver until that call finishes, so notifications are handled one at a time and in
			// order.
			IAsyncResult ret = control.BeginInvoke(new StringNotifyDelegate(control.OnNotifyPort), new Object[] {port.ToString()});
			ret.AsyncWaitHandle.WaitOne();
		}

		/// <summary>
		/// ステータスが分かったことを通知する
		/// </summary>
		/// <param name="status">ステータス番号</param>
		private void NotifyStatus(int status) {
			// Blocks in the same way as NotifyPort; out-of-range status numbers are ignored by
			// SetStatusText.
			IAsyncResult ret = control.BeginInvoke(new IntNotifyDelegate(control.SetStatusText), new Object[] {status});
			ret.AsyncWaitHandle.WaitOne();
		}
		private void NotifyLog(string log) {
		}
	}
}

/*
 * End-to-end tests that drive Form1 through TestForm and Harness against the recorder listening on
 * localhost, covering settings persistence, the two dialogs, HTTP start, stop and key requests,
 * and notices shown on the status bar. Most tests first write the settings file, because Form1
 * reads it when it starts. The recorder and its log are shared by every test, so checks count
 * matches or slice the log from a point taken before the action.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace rd_monitor.Tests
{
	public class JobTests
	{
		[Fact]
		public void StartAppliesTheSavedSettingsAndDecodesThePassword() {
			Setting saved = Harness.LocalSetting();
			saved.displayStatusbar = false;
			saved.topmost = true;
			// SaveSetting stores the password in the encoded form, so the check that reads "pass"
			// back shows Form1 decodes it on load.
			Harness.SaveSetting(saved);

			using (TestForm form = Harness.Open()) {
				Assert.False(form.Controls.OfType<StatusBar>().Single().Visible);
				Assert.True(form.TopMost);
				Assert.Equal("pass", form.Setting.password);
				Assert.Equal("localhost", form.Setting.hostName);
				form.Close();
			}

			// 本体が見つからなくても、プログラムは終わらない
			Setting away = Harness.LocalSetting();
			// The .invalid domain is reserved and never resolves, so the host cannot be reached.
			away.hostName = "no-such-host.invalid";
			away.password = "00";
			string program = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "rd_monitor.exe");
			away.Serialise(Path.Combine(Path.GetDirectoryName(program), "setting.xml"));
			// The real executable runs as a separate process so that an exit can be observed;
			// still running after 5 seconds counts as a pass, and the process is then killed.
			using (Process process = Process.Start("mono", program)) {
				bool ended = process.WaitForExit(5000);
				if (!ended) process.Kill();
				Assert.False(ended);
			}
		}

		[Fact]
		public void FirstStartShowsTheSettingsDialogBeforeConnecting() {
			// With no file, Form1 opens the settings dialog on start, so OnDialog must be armed
			// before Open.
			File.Delete(Setting.FilePath);
			Harness.OnDialog<SettingDialog>(dialog => {
				// Field indices follow Controls order: text boxes 0 to 4 are host, user, password,
				// bitrate and buffer time; button 0 is OK and button 1 is Cancel. The number boxes
				// keep "0", which parses.
				Harness.Field<TextBox>(dialog, 0).Text = "localhost";
				Harness.Field<TextBox>(dialog, 1).Text = "user";
				Harness.Field<TextBox>(dialog, 2).Text = "pass";
				Harness.Field<Button>(dialog, 0).PerformClick();
			});

			using (TestForm form = Harness.Open()) {
				Assert.Equal("localhost", form.Setting.hostName);
				// These values come from Setting's field initialisers because the dialog does not
				// edit them.
				Assert.True(form.Controls.OfType<StatusBar>().Single().Visible);
				Assert.False(form.TopMost);
				form.Close();
			}
		}

		[Fact]
		public void ExitKeepsTheViewMenuChoicesAndEncodesThePassword() {
			Harness.SaveSetting(Harness.LocalSetting());
			using (TestForm form = Harness.Open()) {
				Harness.Menu(form, 1, 0).PerformClick();	// ステータスバー
				Harness.Menu(form, 1, 3).PerformClick();	// 常に手前に表示
				// Exit closes the form, and the closing writes the settings file read below.
				Harness.Menu(form, 0, 4).PerformClick();	// 終了
			}

			// This is the same "00"-prefixed Base64 form that SaveSetting writes, so the form
			// saved on exit matches the one loaded at start.
			Assert.Contains("<password>00cGFzcw==</password>", File.ReadAllText(Setting.FilePath));
			using (TestForm form = Harness.Open()) {
				Assert.False(form.Setting.displayStatusbar);
				Assert.True(form.Setting.topmost);
				Assert.True(form.TopMost);
				Assert.Equal("pass", form.Setting.password);
				form.Close();
			}
		}

		[Fact]
		public void ConnectThenPortNoticeShowsTheMonitorPage() {
			Harness.SaveSetting(Harness.LocalSetting());
			string tmpPath = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "tmp.html");
			File.Delete(tmpPath);
			using (TestForm form = Harness.Open()) {
				Harness.Menu(form, 0, 0).PerformClick();
				Harness.PumpUntil(() => form.StatusText == "モニター中");

				// 512 and 3 are LocalSetting's bitrate and buffer time, sent as param1 and param2.
				Assert.Contains("/remote/remote.htm?monicom=1&param1=512&param2=3", Harness.Log);
				Assert.Equal(tmpPath, form.BrowserAddress);
				// 8554 is the port Harness gave the recorder, so finding it here shows the encoded
				// port notice was turned back into the same number.
				Assert.Contains("rtsp://localhost:8554/monitor.mpg", File.ReadAllText(tmpPath));
				form.Close();
			}
		}

		[Fact]
		public void StatusNoticeShowsItsMessage() {
			Harness.SaveSetting(Harness.LocalSetting());
			using (TestForm form = Harness.Open()) {
				Harness.Recorder.SendNotice(2, 3);
				Harness.PumpUntil(() => form.StatusText == "モニター不可（本体録画中）");

				// 範囲外のステータスは表示を変えない
				Harness.Recorder.SendNotice(2, 99);
				// Waiting for the 10-48 answer proves Form1 read this notice before the status
				// text is checked.
				Harness.PumpUntil(() => Harness.Log.Contains("data 99, answer 10-48"));
				Application.DoEvents();
				Assert.Equal("モニター不可（本体録画中）", form.StatusText);

				// 8バイトに満たない受信は捨て、次の通知を受け続ける
				Harness.Recorder.SendPart(new byte[] { 0, 12, 0 });
				System.Threading.Thread.Sleep(300);
				Harness.Recorder.SendNotice(2, 9);
				Harness.PumpUntil(() => form.StatusText == "モニター不可（本体電源OFF）");
				form.Close();
			}
		}

		[Fact]
		public void DisconnectSendsStopAndShowsStopped() {
			Harness.SaveSetting(Harness.LocalSetting());
			using (TestForm form = Harness.Open()) {
				// A baseline count is taken because the shared log already holds stop requests
				// from earlier tests.
				int stops = Harness.Count("monicom=2&param1=00&param2=0");
				Harness.Menu(form, 0, 1).PerformClick();

				Assert.Equal(stops + 1, Harness.Count("monicom=2&param1=00&param2=0"));
				Assert.Equal("停止中", form.StatusText);
				form.Close();
			}
		}

		[Fact]
		public void ReconnectStopsThenStartsAgain() {
			Harness.SaveSetting(Harness.LocalSetting());
			using (TestForm form = Harness.Open()) {
				Harness.Menu(form, 0, 0).PerformClick();
				Harness.PumpUntil(() => form.StatusText == "モニター中");
				// The log length marks where this reconnect's requests begin.
				int from = Harness.Log.Length;

				Harness.Menu(form, 0, 2).PerformClick();
				Harness.PumpUntil(() => form.StatusText == "モニター中");
				string requests = Harness.Log.Substring(from);
				int stop = requests.IndexOf("monicom=2");
				// The stop request must come before the new start request, not just appear
				// somewhere in the log.
				Assert.True(stop >= 0 && requests.IndexOf("monicom=1", stop) > stop, requests);
				form.Close();
			}
		}

		[Fact]
		public void RemoteKeysSendTheirHexCode() {
			Harness.SaveSetting(Harness.LocalSetting());
			using (TestForm form = Harness.Open()) {
				form.Press(Keys.Down);
				form.Press(Keys.D9);

				// Key codes go out as two lowercase hex digits in the key parameter.
				Assert.Contains("/remote/remote.htm?key=c8", Harness.Log);
				Assert.Contains("/remote/remote.htm?key=09", Harness.Log);
				form.Close();
			}
		}

		[Fact]
		public void OptionsOkWritesTheFieldsBackAndCancelLeavesThem() {
			Harness.SaveSetting(Harness.LocalSetting());
			using (TestForm form = Harness.Open()) {
				Harness.OnDialog<SettingDialog>(dialog => {
					Harness.Field<TextBox>(dialog, 3).Text = "1024";
					Harness.Field<TextBox>(dialog, 4).Text = "7";
					Harness.Field<Button>(dialog, 0).PerformClick();
				});
				Harness.Menu(form, 1, 4).PerformClick();
				Assert.Equal(1024, form.Setting.bitrate);
				Assert.Equal(7, form.Setting.bufferTime);

				Harness.OnDialog<SettingDialog>(dialog => {
					Harness.Field<TextBox>(dialog, 0).Text = "elsewhere";
					// Cancel carries DialogResult.Cancel, so the host name typed here is never
					// written back.
					Harness.Field<Button>(dialog, 1).PerformClick();
				});
				Harness.Menu(form, 1, 4).PerformClick();
				Assert.Equal("localhost", form.Setting.hostName);

				Harness.Menu(form, 0, 0).PerformClick();
				// The values edited above must appear in the next start request.
				Assert.Contains("monicom=1&param1=1024&param2=7", Harness.Log);
				form.Close();
			}
		}

		[Fact]
		public void VersionShowsTheTitleAndVersion() {
			Harness.SaveSetting(Harness.LocalSetting());
			string[] texts = null;
			using (TestForm form = Harness.Open()) {
				Harness.OnDialog<VersionDialog>(dialog => {
					// Labels come in Controls order, title first and then version.
					texts = dialog.Controls.OfType<Label>().Select(l => l.Text).ToArray();
					dialog.Close();
				});
				Harness.Menu(form, 2, 0).PerformClick();
				form.Close();
			}
			Assert.Equal(new[] { "ネットdeモニター支援", "バージョン " + typeof(Form1).Assembly.GetName().Version }, texts);
		}
	}
}

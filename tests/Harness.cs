using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using rd_monitor;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace rd_monitor.Tests
{
	/// <summary>
	/// Form1 with its key handling reachable, as a user's key press reaches it.
	/// </summary>
	public class TestForm : Form1
	{
		public void Press(Keys key) {
			Message msg = new Message();
			ProcessCmdKey(ref msg, key);
		}

		public string StatusText { get { return Controls.OfType<StatusBar>().Single().Panels[0].Text; } }
		public string BrowserAddress { get { return Controls.OfType<AxSHDocVw.AxWebBrowser>().Single().Text; } }
	}

	/// <summary>
	/// The recorder stand-in on localhost, shared by all tests, and the steps a user takes.
	/// </summary>
	public static class Harness
	{
		private static readonly StringWriter written = new StringWriter();
		// Its writes lock the synchronised writer itself, so a read under the same lock sees whole lines.
		private static readonly TextWriter log = TextWriter.Synchronized(written);
		public static readonly Recorder.Recorder Recorder = StartRecorder();

		private static Recorder.Recorder StartRecorder() {
			// Form1 keeps its files beside the executable, which in a test run is the test host.
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "template.html"),
				Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "template.html"), true);
			Recorder.Recorder recorder = new Recorder.Recorder("user", "pass", 8554, -1, log);
			recorder.Start();
			return recorder;
		}

		public static string Log { get { lock (log) { return written.ToString(); } } }

		/// <summary>Writes the settings file as Form1_Closed writes it.</summary>
		public static void SaveSetting(Setting setting) {
			setting.password = "00" + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(setting.password));
			setting.Serialise(Setting.FilePath);
		}

		public static Setting LocalSetting() {
			Setting setting = new Setting();
			setting.hostName = "localhost";
			setting.username = "user";
			setting.password = "pass";
			setting.bitrate = 512;
			setting.bufferTime = 3;
			return setting;
		}

		/// <summary>Starts and shows Form1, and waits until its socket thread is connected.</summary>
		public static TestForm Open() {
			int connections = Count("1048: connected");
			TestForm form = new TestForm();
			form.Show();
			PumpUntil(() => Count("1048: connected") > connections);
			return form;
		}

		public static int Count(string text) {
			string all = Log;
			int count = 0;
			for (int i = all.IndexOf(text); i >= 0; i = all.IndexOf(text, i + 1)) count++;
			return count;
		}

		public static MenuItem Menu(Form form, int top, int item) {
			return form.Menu.MenuItems[top].MenuItems[item];
		}

		/// <summary>Runs the form's messages until the condition holds, for 10 seconds at most.</summary>
		public static void PumpUntil(Func<bool> condition) {
			Stopwatch watch = Stopwatch.StartNew();
			while (!condition()) {
				Assert.True(watch.ElapsedMilliseconds < 10000, "timed out; recorder log:\n" + Log);
				Application.DoEvents();
				Thread.Sleep(20);
			}
		}

		/// <summary>Acts on the first dialog of type T that opens while the caller blocks in ShowDialog.</summary>
		public static void OnDialog<T>(Action<T> act) where T : Form {
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 100;
			timer.Tick += delegate {
				T dialog = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
				if (dialog == null) return;
				timer.Stop();
				act(dialog);
			};
			timer.Start();
		}

		public static T Field<T>(Form form, int index) where T : Control {
			return form.Controls.OfType<T>().ElementAt(index);
		}
	}
}

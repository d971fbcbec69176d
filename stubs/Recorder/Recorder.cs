// Stand-in for the video recorder on the local network (a device, which is not rebuilt here).
// It speaks, on this machine (localhost), what Form1 and SocketThread expect of the recorder:
// - TCP port 1048: the notice port. A notice is 12 bytes: length (2 bytes, big-endian, 12),
//   2 unused bytes, 10 00 00 00, one type byte and 3 data bytes; the program answers 10 48.
//   Type 1 announces a port, any other type a status number.
// - HTTP port 80, /remote/remote.htm with Basic authentication: monicom=1 (start, then a port
//   notice, or the status notice it was started with), monicom=2 (stop), key=XX (remote key).
// It prints each request it gets and each answer it reads on port 1048.
// Start: mono Recorder.exe USER PASSWORD PORT [STATUS]
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Recorder
{
	/// <summary>
	/// 録画機の代わり
	/// </summary>
	public class Recorder
	{
		// ポート番号の各ビットの重みに対応するコードのビット位置（受信側の変換の逆）
		private static readonly int[] codeBits = { 19, 7, 17, 22, 12, 1, 10, 15, 4, 20, 13, 5, 18, 3, 9, 21 };

		private string username;
		private string password;
		private int port;
		private int status;
		private TextWriter log;
		private TcpListener noticeListener = new TcpListener(IPAddress.Loopback, 1048);
		private HttpListener httpListener = new HttpListener();
		private Socket client;

		/// <param name="status">0 以上なら monicom=1 でポートの代わりに送るステータス番号</param>
		public Recorder(string username, string password, int port, int status, TextWriter log) {
			this.username = username;
			this.password = password;
			this.port = port;
			this.status = status;
			this.log = TextWriter.Synchronized(log);
			httpListener.Prefixes.Add("http://localhost:80/");
			httpListener.AuthenticationSchemes = AuthenticationSchemes.Basic;
		}

		static void Main(string[] args) {
			Recorder recorder = new Recorder(args[0], args[1], int.Parse(args[2]), args.Length > 3 ? int.Parse(args[3]) : -1, Console.Out);
			recorder.Start();
			Console.WriteLine("録画機の代わりを起動しました（Ctrl+C で終了）");
			Thread.Sleep(Timeout.Infinite);
		}

		public void Start() {
			noticeListener.Start();
			httpListener.Start();
			new Thread(AcceptLoop) { IsBackground = true }.Start();
			new Thread(HttpLoop) { IsBackground = true }.Start();
		}

		/// <summary>
		/// ポート番号をコードに変換します。
		/// </summary>
		private static int PortToCode(int port) {
			int sum = ~port & 0xffff;
			int code = 0;
			for (int i = 0; i < 16; i++) {
				if ((sum >> i & 1) != 0) code |= 1 << codeBits[i];
			}
			return code;
		}

		/// <summary>
		/// 通知を送り、返事を読みます。
		/// </summary>
		public void SendNotice(int type, int data) {
			byte[] message = { 0, 12, 0, 0, 0x10, 0, 0, 0, (byte)type, (byte)(data >> 16), (byte)(data >> 8), (byte)data };
			lock (this) {
				try {
					client.Send(message);
					byte[] answer = new byte[2];
					int read = 0;
					while (read < 2) {
						int n = client.Receive(answer, read, 2 - read, SocketFlags.None);
						if (n == 0) break;
						read += n;
					}
					log.WriteLine("1048: notice type {0} data {1}, answer {2}", type, data, BitConverter.ToString(answer, 0, read));
				} catch (Exception ex) {
					// 接続がない、または切れた
					log.WriteLine("1048: notice type {0} data {1} not sent: {2}", type, data, ex.Message);
				}
			}
		}

		/// <summary>
		/// 通知の一部だけを送ります（返事は読みません）。
		/// </summary>
		public void SendPart(byte[] part) {
			lock (this) {
				client.Send(part);
			}
		}

		private void AcceptLoop() {
			while (true) {
				Socket accepted = noticeListener.AcceptSocket();
				accepted.ReceiveTimeout = 5000;
				lock (this) {
					// 後の接続が前の接続に代わる
					if (client != null) client.Close();
					client = accepted;
				}
				log.WriteLine("1048: connected from {0}", accepted.RemoteEndPoint);
			}
		}

		private void HttpLoop() {
			while (true) {
				HttpListenerContext context = httpListener.GetContext();
				HttpListenerRequest request = context.Request;
				log.WriteLine("HTTP: {0}{1}", request.Url.AbsolutePath, request.Url.Query);
				HttpListenerBasicIdentity identity = context.User == null ? null : context.User.Identity as HttpListenerBasicIdentity;
				bool authorised = identity != null && identity.Name == username && identity.Password == password;
				context.Response.StatusCode = authorised ? 200 : 401;
				if (!authorised) context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"remote\"");
				log.WriteLine("HTTP: answer {0}", context.Response.StatusCode);
				context.Response.Close();
				if (authorised && request.QueryString["monicom"] == "1") {
					if (status >= 0) {
						SendNotice(2, status);
					} else {
						SendNotice(1, PortToCode(port));
					}
				}
			}
		}
	}
}

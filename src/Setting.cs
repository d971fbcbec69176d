/*
 * Holds the connection and view options and stores them as XML beside the executable through
 * XmlSerializer. Deserialise lets any I/O or format exception reach the caller. Serialise replaces
 * the whole file with the public fields. The class stores the password exactly as given and does
 * no encoding itself.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace rd_monitor
{
	/// <summary>
	/// 設定（XMLファイルに保存）
	/// </summary>
	public class Setting
	{
		public string hostName = "";
		public string username = "";
		/// <summary>
		/// パスワード（ファイル上は "00" + Base64 の形式。変換は Form1 が行う）
		/// </summary>
		public string password = "";
		public int bitrate;
		public int bufferTime;
		public bool displayStatusbar = true;
		public bool topmost = false;
		public bool displayTitlebar = true;

		/// <summary>
		/// 設定ファイルのパス（実行ファイルと同じフォルダ）
		/// </summary>
		public static string FilePath
		{
			get { return Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "setting.xml"); }
		}

		/// <summary>
		/// 設定ファイルを読み込みます。読めない場合は例外を投げます。
		/// </summary>
		public static Setting Deserialise(string path) {
			using (FileStream stream = File.OpenRead(path)) {
				// Elements missing from the file leave the field initialisers in place, so an old
				// file without displayTitlebar still loads it as true.
				return (Setting)new XmlSerializer(typeof(Setting)).Deserialize(stream);
			}
		}

		/// <summary>
		/// 設定ファイルに書き込みます。
		/// </summary>
		public void Serialise(string path) {
			using (FileStream stream = File.Create(path)) {
				new XmlSerializer(typeof(Setting)).Serialize(stream, this);
			}
		}
	}
}

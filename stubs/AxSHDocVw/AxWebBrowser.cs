// Stand-in for AxSHDocVw.AxWebBrowser, the generated wrapper of the system's ActiveX web browser.
// There is no COM here and no page is rendered: the control only shows, as text on itself,
// the address it was last sent to.
using System.ComponentModel;
using System.Windows.Forms;

namespace AxSHDocVw
{
	/// <summary>
	/// ウェブブラウザの代わり：最後に開いたアドレスを表示します。
	/// </summary>
	public class AxWebBrowser : System.Windows.Forms.Label, ISupportInitialize
	{
		private AxHost.State ocxState;
		public AxHost.State OcxState
		{
			get { return ocxState; }
			set { ocxState = value; }
		}

		public void BeginInit() {
		}

		public void EndInit() {
		}

		/// <summary>
		/// 指定のアドレスへ移動します。
		/// </summary>
		public void Navigate2(ref object URL) {
			Text = URL.ToString();
		}
	}
}

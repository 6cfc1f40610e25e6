// Stand-in for Internet Explorer's browser control (the AxSHDocVw/SHDocVw interop assemblies), which
// these machines lack. A plain Control, not an AxHost: under Mono a shown AxHost throws. Navigate
// "loads" the page and raises DocumentComplete; the print preview writes one line naming the page to
// standard output.
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace SHDocVw
{
	public enum OLECMDID
	{
		OLECMDID_PRINTPREVIEW = 7
	}

	public enum OLECMDEXECOPT
	{
		OLECMDEXECOPT_PROMPTUSER = 1
	}
}

namespace AxSHDocVw
{
	public delegate void DWebBrowserEvents2_DocumentCompleteEventHandler(object sender, DWebBrowserEvents2_DocumentCompleteEvent e);

	public class DWebBrowserEvents2_DocumentCompleteEvent
	{
		public object pDisp;
		public object uRL;

		public DWebBrowserEvents2_DocumentCompleteEvent(object pDisp, object uRL)
		{
			this.pDisp = pDisp;
			this.uRL = uRL;
		}
	}

	public class AxWebBrowser : Control, ISupportInitialize
	{
		public bool RegisterAsDropTarget;
		public bool MenuBar;
		public bool StatusBar;
		public AxHost.State OcxState;
		public event DWebBrowserEvents2_DocumentCompleteEventHandler DocumentComplete;

		private string _Url;

		public void BeginInit()
		{
		}

		public void EndInit()
		{
		}

		public void Navigate(string URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers)
		{
			_Url = URL;
			if (DocumentComplete != null)
				DocumentComplete(this, new DWebBrowserEvents2_DocumentCompleteEvent(null, URL));
		}

		public void ExecWB(SHDocVw.OLECMDID cmdID, SHDocVw.OLECMDEXECOPT cmdexecopt, ref object pvaIn, ref object pvaOut)
		{
			if (cmdID == SHDocVw.OLECMDID.OLECMDID_PRINTPREVIEW)
				Console.WriteLine("Print preview: " + _Url);
		}
	}
}

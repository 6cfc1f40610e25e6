using System;

namespace Evnorio.Smcl.UI
{
	/// <summary>
	/// Forwards an event to a handler whose target it holds only weakly, so that long-lived DOM
	/// nodes do not keep short-lived layout rows alive; once the target is collected, it does
	/// nothing. A summary that cannot be evaluated (an SmclException) leaves the row as it is.
	/// Create it once and keep the converted handler, so that -= finds what += added.
	/// </summary>
	public class SafeEventHandler
	{
		public SafeEventHandler(EventHandler handler)
		{
			_Target = new WeakReference(handler.Target);
			_Method = handler.Method;
			_Handler = new EventHandler(Invoke);
		}

		public static explicit operator EventHandler(SafeEventHandler h)
		{
			return h._Handler;
		}

		private void Invoke(object sender, EventArgs e)
		{
			object target = _Target.Target;
			if (target == null)
				return;
			try
			{
				((EventHandler) Delegate.CreateDelegate(typeof (EventHandler), target, _Method))(sender, e);
			}
			catch (SmclException)
			{
			}
		}

		private WeakReference _Target;
		private System.Reflection.MethodInfo _Method;
		private EventHandler _Handler;
	}
}

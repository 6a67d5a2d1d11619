/*
 * A base window that sets a default icon, logs activation and closing, and gives activation back
 * to its owner on close. OnClosing records whether the window was shown modally. OnClosed combines
 * that with the owner chain, the thread's modal state and any PopupWindow tags to decide whether
 * to activate and focus the owner.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace ElvoTra.Base
{
	public class ElvoTraWindow : Window
	{
		private readonly string classNameForLog;
		private bool thisWindowWasModal = false;

		public ElvoTraWindow()
		{
			if (Icon == null)
				Icon = new BitmapImage(new Uri("pack://application:,,,/ElvoTra.Base;component/UI/Icons/Dialog.ico"));

			classNameForLog = GetType().Name;
		}

		public bool DontActivateParentOnClose { get; set; } 

		protected override void OnActivated(EventArgs e)
		{
			Logger.Log("Window Activated: " + classNameForLog + " - " + Title, LogLevel.Info);
			base.OnActivated(e);
		}

		protected override void OnClosed(EventArgs e)
		{
			Logger.Log("Window Closed: " + classNameForLog + " - " + Title, LogLevel.Info);

			if (DontActivateParentOnClose)
			{
				base.OnClosed(e);
				return;
			}

			// If a PopupWindow in Tag asks to skip parent activation and does not force it, the
			// owner is left alone.
			var popupWindow = Tag as PopupWindow;
			if (popupWindow != null && popupWindow.TemporaryDontActivateParentWindow && !popupWindow.TemporaryForceActivateParentWindow)
			{
				//context menu or combo box from PopupWindow
				base.OnClosed(e);
				return;
			}
			
			if (Application.Current != null)
			{
				foreach (Window window in Application.Current.Windows)
				{
					var popupWindowOfOtherWindow = window.Tag as PopupWindow;
					if (popupWindowOfOtherWindow != null)
					{
						// If any other popup-tagged window is active and not forcing parent
						// activation, the owner is not activated.
						if (window.IsActive && !popupWindowOfOtherWindow.TemporaryForceActivateParentWindow)
						{
							//combo box of other window is active and will be closed to activate the window
							base.OnClosed(e);
							return;
						}
					}
				}
			}

			if (Owner != null)
			{
				var topLevelThreadModal = ComponentDispatcher.IsThreadModal;
				bool modalToCloseWindowWasPartOfChain = thisWindowWasModal;

				for (var tmpParent = Owner; tmpParent != null; tmpParent = tmpParent.Owner)
				{
					if (IsModal(tmpParent))
					{
						modalToCloseWindowWasPartOfChain = true;
						break;
					}
				}

				// The owner is activated when the thread is not modal, or when this window or any
				// owner up the chain is modal. Failures are logged as warnings rather than thrown.
				if (!topLevelThreadModal || modalToCloseWindowWasPartOfChain)
				{
					try
					{
						Owner.Activate();
						Owner.Focus();
					}
					catch (Exception ex)
					{
						Logger.Log("ElvoTraWindow: Can't activate/focus owner: " + ex.ToString(), LogLevel.Warning);
					}
				}
			}
			base.OnClosed(e);
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			// Captured while the window is still open, for use in OnClosed.
			thisWindowWasModal = IsModal(this);
			base.OnClosing(e);
		}

		public static bool IsModal(Window w)
		{
			// Reads WPF's non-public _showingAsDialog field through reflection; if the field is
			// not found, the window counts as not modal.
			var member = typeof(Window).GetField("_showingAsDialog", BindingFlags.NonPublic | BindingFlags.Instance);
			var isModal = member?.GetValue(w);
			return isModal != null && (bool)isModal;
		}

		public override string ToString()
		{
			return "ElvoTra Window: " + Title;
		}
	}
}

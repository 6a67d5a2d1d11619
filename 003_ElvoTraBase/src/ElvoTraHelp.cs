/*
 * Provides F1 help for WPF UI by launching a help viewer on a topic and anchor. Elements are
 * tagged with the HelpTopic and HelpAnchor attached properties. The static constructor binds
 * ApplicationCommands.Help for every FrameworkElement. Its handler looks for a topic on the
 * element under the mouse, then its visual parents, then the window content and its descendants,
 * and passes the first topic found to ShowHelpTopic.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using ElvoTra.Base.Persistence;

namespace ElvoTra.Base
{
	public class ElvoTraHelp
	{
		/// <summary>
		/// Both paths are read once, when the type is initialized; ShowHelpTopic throws if either
		/// one is null.
		/// </summary>
		private static readonly string htmlHelpLauncherFileName = ElvoTraDirectories.Instance.ElvoTraHtmlHelpLauncherFile;
		private static readonly string helpFileName = ElvoTraDirectories.Instance.ElvoTraSuiteHelpFile;

		public static readonly DependencyProperty HelpTopicProperty =
		DependencyProperty.RegisterAttached("HelpTopic", typeof(string), typeof(ElvoTraHelp));

		public static readonly DependencyProperty HelpAnchorProperty =
		DependencyProperty.RegisterAttached("HelpAnchor", typeof(string), typeof(ElvoTraHelp));

		public static void ShowHelpTopic(string aTopic, string aAnchor = null)
		{
			Logger.LogWithCall("Topic = " + aTopic + (!string.IsNullOrWhiteSpace(aAnchor) ? ", Anchor = " + aAnchor : ""));

			if (htmlHelpLauncherFileName == null)
				throw new Exception("ElvoTraHtmlHelpLauncherFileName not set. Use ElvoTraHelp.Initialize().");

			if (helpFileName == null)
				throw new Exception("HelpFileName not set. Use ElvoTraHelp.Initialize().");

			if (!string.IsNullOrWhiteSpace(aAnchor))
			{
				//path sytax "c:\help\test.html::/exeample.html#tocH1_03"
				aAnchor = "#" + aAnchor;
			}
			// Example: topic "Setup" with anchor "Step2" gives helpFileName +
			// "::/Setup.html#Step2"; a null anchor adds nothing to the string.
			string topicEntry = helpFileName + "::/" + aTopic + ".html" + aAnchor;
			string param = "-topic \"" + topicEntry + "\"";

			ProcessHelper.StartProcessAndBringToFront(htmlHelpLauncherFileName, param);
		}

		public static Process ShowHelpByFile(string aHelpFile, string aTopic)
		{
			// A null or blank topic opens the help file itself; otherwise "::/" joins the file and
			// the topic.
			if (!string.IsNullOrWhiteSpace(aTopic))
			{
				//path sytax "c:/help/test.html::/exeample.html#tocH1_03"
				aTopic = "::/" + aTopic;
			}

			return ProcessHelper.StartProcessAndBringToFront("hh.exe", aHelpFile + aTopic); 
		}

		static ElvoTraHelp()
		{
			// Registering on FrameworkElement makes Help available on every element, and
			// showHelpCanExecute always allows it.
			CommandManager.RegisterClassCommandBinding(typeof(FrameworkElement), new CommandBinding(ApplicationCommands.Help, showHelpExecuted, showHelpCanExecute));
		}

		public static string GetHelpTopic(DependencyObject obj)
		{
			return (string)obj.GetValue(HelpTopicProperty);
		}

		public static void SetHelpTopic(DependencyObject obj, string value)
		{
			obj.SetValue(HelpTopicProperty, value);
		}

		public static string GetHelpAnchor(DependencyObject obj)
		{
			return (string)obj.GetValue(HelpAnchorProperty);
		}

		public static void SetHelpAnchor(DependencyObject obj, string value)
		{
			obj.SetValue(HelpAnchorProperty, value);
		}

		/// <summary>
		/// Checks every direct child before descending into any of them, so a shallow topic wins
		/// over a deeper one found under an earlier child. The anchor always comes from the same
		/// element as the topic, and both outputs end null if no topic is found.
		/// </summary>
		private static void getHelpTopicFromFirstChild(DependencyObject aElement, out string aHelpTopic, out string aHelpAnchor)
		{
			aHelpTopic = null;
			aHelpAnchor = null;

			if (aElement == null)
				return;

			var childrenCount = VisualTreeHelper.GetChildrenCount(aElement);
			if (childrenCount == 0)
				return;
			
			for (int i = 0; i < childrenCount; i++)
			{
				var child = VisualTreeHelper.GetChild(aElement, i);
				aHelpTopic = GetHelpTopic(child); //Attached properties
				aHelpAnchor = GetHelpAnchor(child);
				if (aHelpTopic != null)
					return;
			}

			for (int i = 0; i < childrenCount; i++)
			{
				getHelpTopicFromFirstChild(VisualTreeHelper.GetChild(aElement, i), out aHelpTopic, out aHelpAnchor);
				if (aHelpTopic != null)
					return;
			}
		}

		private static void getHelpTopicWithParents(DependencyObject aElement, out string aHelpTopic, out string aHelpAnchor)
		{
			aHelpTopic = GetHelpTopic(aElement);
			aHelpAnchor = GetHelpAnchor(aElement);

			var parent = aElement;
			// Stops at the nearest ancestor that has a topic, so inner tags override outer ones.
			while (aHelpTopic == null)
			{
				parent = VisualTreeHelper.GetParent(parent);
				if (parent == null)
					break; //in this case: use top level window (again)

				aHelpTopic = GetHelpTopic(parent);
				aHelpAnchor = GetHelpAnchor(parent);
			}

			// When no ancestor has a topic, the window's content root is checked first, then
			// searched downward with getHelpTopicFromFirstChild.
			if (aHelpTopic == null && aElement != null) 
			{
				var window = Window.GetWindow(aElement);
				if (window != null)
				{
					var windowRootElement = window.Content as DependencyObject;
					if (windowRootElement != null)
					{
						aHelpTopic = GetHelpTopic(windowRootElement);
						aHelpAnchor = GetHelpAnchor(windowRootElement);

						if (aHelpTopic != null)
							return;

						getHelpTopicFromFirstChild(windowRootElement, out aHelpTopic, out aHelpAnchor);
					}
				}
			}
		}

		private static void showHelpCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		private static void showHelpExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			string helpTopic = null;
			string helpAnchor = null;

			var elementUnderMouse = Mouse.DirectlyOver as UIElement;
			if (elementUnderMouse != null)
			{
				var windowUnderMouse = Window.GetWindow(elementUnderMouse);
				// The element under the mouse is used only if its window is active or it has no
				// window, so hovering over an inactive window does not pick up that window's
				// topic.
				if (windowUnderMouse == null || windowUnderMouse.IsActive)
				{
					getHelpTopicWithParents(elementUnderMouse, out helpTopic, out helpAnchor);
				}
			}

			// Otherwise the element the command was raised on is searched the same way; if there
			// is still no topic, no help is shown.
			if (elementUnderMouse == null || helpTopic == null) //use top level window
			{
				elementUnderMouse = sender as UIElement;
				if (elementUnderMouse != null)
				{
					getHelpTopicWithParents(elementUnderMouse, out helpTopic, out helpAnchor);
				}
			}

			if (helpTopic == null)
				return;

			ShowHelpTopic(helpTopic, helpAnchor);
		}
	}
}

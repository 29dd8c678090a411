using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

// The windows of one test are pumped by that test's thread alone.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IPFilterGUI.Tests
{
	static class Ui
	{
		/// <summary>
		/// Points the driver's stand-in at a rule block file of the test's own, not there yet.
		/// </summary>
		public static string NewRuleStore()
		{
			string file = Path.Combine(Path.GetTempPath(), "IPFilterGUI.Tests." + Guid.NewGuid() + ".rules");
			Environment.SetEnvironmentVariable("IPFILTER_RULES", file);
			return file;
		}

		public static T Find<T>(Control form, string name) where T : Control
		{
			return (T)form.Controls.Find(name, true)[0];
		}

		public static void Click(Control form, string name)
		{
			Find<Button>(form, name).PerformClick();
		}

		/// <summary>
		/// Once a modal window that match picks is open, act is run on it from inside its loop.
		/// </summary>
		public static void WhenOpen(Func<Form, bool> match, Action<Form> act)
		{
			Timer timer = new Timer();
			timer.Interval = 100;
			timer.Tick += delegate
			{
				Form open = null;
				foreach (Form form in Application.OpenForms)
					if (form.Visible && match(form))
						open = form;
				if (open == null)
					return;
				timer.Stop();
				act(open);
			};
			timer.Start();
		}
	}
}

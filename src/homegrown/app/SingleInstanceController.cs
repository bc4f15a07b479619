/*
 * Runs a Windows Forms application as a single instance on the Visual Basic application framework.
 * The subclass creates the main form, which parses the first launch's command line. The arguments
 * of any later launch are passed to that same form. The application shuts down once the main form
 * closes.
 */
using System.Collections.ObjectModel;

using Microsoft.VisualBasic.ApplicationServices;


namespace homegrown.app {
	public enum AppParameterCheckResult { Ok, Missing, NotEnoughValues, InvalidArgument }


	public abstract class SingleInstanceController<T> : WindowsFormsApplicationBase where T : BaseApp
	{
		private BaseAppForm<T> mainForm;

		protected abstract BaseAppForm<T> CreateMainForm();
		
		public SingleInstanceController() : base() {
			IsSingleInstance = true;
			ShutdownStyle = ShutdownMode.AfterMainFormCloses;
			StartupNextInstance += new StartupNextInstanceEventHandler(this_StartupNextInstance);
		}

		private string[] getCommandStrings(ReadOnlyCollection<string> args)
		{
			string[] arguments = new string[args.Count];
			for (int i = 0; i < args.Count; i++) {
				arguments[i] = args[i];
			}
			return arguments;
		}

		private void this_StartupNextInstance(object sender, StartupNextInstanceEventArgs e) {
			mainForm.ParseParameters(getCommandStrings(e.CommandLine));
		}

		protected override void OnCreateMainForm()
		{
			// The form is kept in a field so that the StartupNextInstance handler can forward
			// later arguments to it.
			this.mainForm = CreateMainForm();
			this.mainForm.ParseParameters(getCommandStrings(this.CommandLineArgs));

			MainForm = mainForm;
		}

		protected override void OnRun()
		{
			base.OnRun();
		}
	}
}

/*
 * Entry point that picks one of three modes from the command-line arguments after making the
 * executable's folder the working directory. The manager mode sets up the resource provider and
 * runs a message loop until it ends. The update mode downloads an installer, starts it and exits.
 * The default mode wires an adapter, a view and the resource provider into a controller, then
 * hands it the program call taken from a URL-scheme argument or the raw command line. Errors are
 * logged and shown in message boxes.
 */
using System;
using ELVAZO.ILM.Common.Services.Log;
using ELVAZO.NetworkClient.Controller;
using ELVAZO.NetworkClient.DUCPAdapter;
using System.IO;
using System.Windows.Forms;
using ELVAZO.NetworkClient.WindowsFormsView;
using ELVAZO.NetworkClient.WindowsFormsView.Progressbar;
using ELVAZO.NetworkClient.Resources;
using System.Linq;
using System.Reflection;
using System.Drawing;
using System.Threading;
using System.Net;
using System.Diagnostics;

namespace ELVAZO.NetworkClient
{
	internal static class Program
	{
		private static readonly IElvazoClientLog logger = ElvazoClientLogger.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		/// <summary>
		/// Der Haupteinstiegspunkt für die Anwendung.
		/// </summary>
		[STAThread]
		private static void Main(string[] args)
		{
			// Registered first so that failures during the setup below still reach the handler.
			AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

			Cursor.Current = Cursors.AppStarting;

			// Ist für "ELVAZO://" sehr wichtig, da Windows als Arbeitsverzeichnis immer den System Ordner nutzt!
			Directory.SetCurrentDirectory(Path.GetDirectoryName(Application.ExecutablePath));

			// Created before the mode branch because both the manager mode and the session mode
			// use it.
			ResourceProvider resourceProvider = new ResourceProvider();

			logger.Key("VERSION {0} {1} v{2}", Application.ProductName, Application.CompanyName, Assembly.GetExecutingAssembly().GetName().Version.ToString());

			// Matching is by prefix, and when both switches are present the manager switch wins.
			if (args.Any(x => x.StartsWith("/manager")))
			{
				logger.Key("START MANAGER");
				logger.Client("Starte den Sessionmanager...");
				resourceProvider.SetupManager();
				// Runs a message loop without a form, so DestroyManager is reached only after that
				// loop is ended from elsewhere.
				Application.Run();
				resourceProvider.DestroyManager();
				logger.Client("Der Sessionmanager wurde beendet.");
				logger.Key("END");
			}
			else if (args.Any(x => x.StartsWith("/update")))
			{
				logger.Key("START UPDATE");
				logger.Client("Starte ein Client Update...");
				// Takes the first argument after the first "/update" switch that is not itself a
				// switch, so {"/update", "2.1"} gives "2.1". With no such argument it is null.
				string updateNumber = args.SkipWhile(x => !x.StartsWith("/update")).FirstOrDefault(x => !x.StartsWith("/update"));
				LoadUpdate(updateNumber);
				logger.Key("END");
			}
			else
			{
				logger.Key("START SESSION");
				DUCPAdapter.DUCPAdapter adapter = new DUCPAdapter.DUCPAdapter();
				WindowsFormsView.WindowsFormsView view = new WindowsFormsView.WindowsFormsView();
				Controller.NetworkClientController controller = new Controller.NetworkClientController();

				controller.Adapter = adapter;
				controller.View = view;
				controller.ResourceProvider = resourceProvider;

				try
				{
					string programCall = "";
					if (args.Length == 1 && args[0].StartsWith("elvazo:"))
					{
						programCall = args[0].Substring("elvazo://".Length).TrimEnd('/').Replace("%20", " ");
					}
					else
					{
						programCall = Environment.CommandLine;
						// Cuts everything up to the executable name plus one more character, which
						// skips a closing quote. For example, "\"C:\\x\\App.exe\" Foo" becomes
						// "Foo". If the name is at index 0 or is not found, the whole line is
						// kept.
						int index = programCall.IndexOf(AppDomain.CurrentDomain.FriendlyName);
						if (index > 0)
						{
							programCall = programCall.Substring(index + AppDomain.CurrentDomain.FriendlyName.Length + 1).TrimStart();
						}
					}

					controller.StartProgram(programCall);
					logger.Key("END");
				}
				catch (Exception exception)
				{
					Cursor.Current = Cursors.Default;
					logger.Error("ELVAZO Network Client", exception);

					string message = "";

					// For view exceptions the outer message is shown as it is, and only the inner
					// chain is detailed.
					if (exception is WindowsFormsViewException)
					{
						message = exception.Message + Environment.NewLine;

						message += BuildMessageFromException(exception.InnerException);
					}
					else
					{
						message = "In der Verarbeitung ist ein Fehler aufgetreten." + Environment.NewLine;

						message += BuildMessageFromException(exception);
					}
					MessageBox.Show(message, "ELVAZO Network Client", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
			}
		}
		
		private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			// Laut Doku eindeutig, Objekt ist immer vom Typ Exception.
			Exception exception = (e.ExceptionObject as Exception);
			if (exception != null)
			{
				logger.Error("ELVAZO Network Client, AppDomain_UnhandledException", exception);
				MessageBox.Show(exception.Message, "ELVAZO Network Client, AppDomain_UnhandledException", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
			else
			{
				MessageBox.Show("Keine Exception vorhanden.", "ELVAZO Network Client, AppDomain_UnhandledException", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
		}

		/// <summary>
		/// Recurses down the inner-exception chain, outermost first, with one line each in the form
		/// "message [TypeName]".
		/// </summary>
		private static string BuildMessageFromException(Exception exception)
		{
			string message = string.Format("{1} [{0}]{2}", exception.GetType().Name, exception.Message, Environment.NewLine);

			if (exception.InnerException != null)
			{
				message += BuildMessageFromException(exception.InnerException);
			}

			return message;
		}

		/// <summary>
		/// Runs on its own thread with its own message loop. The form is 2 pixels larger than the
		/// control, and with the 1-pixel padding and black background this leaves a thin black
		/// frame.
		/// </summary>
		private static void ShowUpdateProgressBar(object updateVersion)
		{
			Application.EnableVisualStyles();
			Form form = new Form();
			ucProgressbar progressBar = new ucProgressbar();
			progressBar.Title = "ELVAZO Network Client .NET";
			progressBar.Message = string.Format("Das Update {0} wird geladen...", updateVersion);
			progressBar.Size = new Size(540, 133);
			progressBar.Value = 0;
			progressBar.Maximum = 0;
			form.BackColor = Color.Black;
			form.ClientSize = new Size(542, 135);
			form.Controls.Add(progressBar);
			form.FormBorderStyle = FormBorderStyle.None;
			form.Icon = new Icon(Assembly.GetExecutingAssembly().GetManifestResourceStream(typeof(Program).Namespace + ".ELVAZO1.ico"));
			form.StartPosition = FormStartPosition.CenterScreen;
			form.Text = "ELVAZO Network Client";
			form.Padding = new Padding(1);
			form.UseWaitCursor = true;
			Application.Run(form);
		}

		/// <summary>
		/// Diese Funktion lädt das Update vom Server und ruft den ProcessStarter auf, damits das Setup durchgeführt wird und der Hauptprozess beendet wird.
		/// </summary>
		private static void LoadUpdate(object updateVersion)
		{
			try
			{
				// Started before the download so the window is visible while DownloadFile blocks.
				// It is a foreground thread, so only Environment.Exit ends it.
				Thread progressBarThread = new Thread(new ParameterizedThreadStart(ShowUpdateProgressBar));
				progressBarThread.Start(updateVersion);

				string tempMsiPath = Path.Combine(Environment.GetEnvironmentVariable("temp"), @"ELVAZO", @"ElvazoNetworkClientNET.msi");

				// Removes a copy left over from an earlier run.
				if (File.Exists(tempMsiPath))
					File.Delete(tempMsiPath);

				Directory.CreateDirectory(Path.GetDirectoryName(tempMsiPath));

				using (WebClient webClient = new WebClient())
				{
					webClient.DownloadFile(string.Format("http://update-server.example/telnonodotnet/versions/v{0}/ElvazoNetworkClientNET.msi", updateVersion), tempMsiPath);
				}

				ProcessStartInfo startInfo = new ProcessStartInfo(tempMsiPath);
				Process.Start(startInfo);

				// Ends the whole process, including the progress-bar thread, whose form is never
				// closed.
				Environment.Exit(0);
			}
			catch (Exception ex)
			{
				logger.Error("Fehler beim laden des Updates.", ex);
				MessageBox.Show("Fehler beim laden des Updates.", "Update", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				// Also exits on failure, because otherwise the foreground progress thread would
				// keep the process alive.
				Environment.Exit(0);
			}
		}
	}
}

/*
 * Integration tests check the network client against test servers on the loopback interface.
 * Session tests run the controller on its own STA thread, accept its TCP connection, and check
 * that the first line it sends is the program name. They then find the window whose title ends in
 * that name, carry out a conversation, and expect StartProgram to return. Process tests launch the
 * built executable under mono with arguments and environment variables. All waits, accepts, socket
 * reads and polls share one 30-second Timeout.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using ELVAZO.NetworkClient.Controller;
using ELVAZO.NetworkClient.Resources;
using Xunit;

// Die Fenster-Tests teilen sich die Nachrichtenschleifen von Windows Forms
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ELVAZO.NetworkClient.Tests
{
    public class NetworkClientTests
    {
        /// <summary>
        /// A single limit for task waits, accepts, socket reads (through ReceiveTimeout), process
        /// exit and WaitFor polling, so a hung client fails a test instead of blocking the run.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);

        /// <summary>
        /// The built client next to the test assembly, used both to read its own config file and to
        /// launch it.
        /// </summary>
        private static readonly string ClientPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ElvazoNetworkClient.exe");

        [Fact]
        public void StartProgram_ConnectsViewAndServerUntilServerCloses()
        {
            RunSession((form, reader, writer) =>
            {
                writer.WriteLine("Programm AUFTRAG 4711 wurde gestartet.");
                // Controls are told apart by ReadOnly, and Single throws unless the view has
                // exactly one read-only and one editable TextBox.
                TextBox output = form.Controls.OfType<TextBox>().Single(x => x.ReadOnly);
                TextBox input = form.Controls.OfType<TextBox>().Single(x => !x.ReadOnly);
                // Text is read through form.Invoke because the control belongs to the STA thread
                // started by RunOnUiThread.
                WaitFor(() => ((string)form.Invoke(new Func<string>(() => output.Text))).Contains("Programm AUFTRAG 4711 wurde gestartet."));

                // Der Anwender schreibt eine Zeile und drückt Enter
                form.Invoke(new Action(() =>
                {
                    input.Text = "Grüße";
                    // OnKeyDown is protected on Control, so reflection raises Enter without a real
                    // keyboard, and the server must then receive the typed text as a UTF-8 line,
                    // umlaut included.
                    typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(input, new object[] { new KeyEventArgs(Keys.Enter) });
                }));
                Assert.Equal("Grüße", reader.ReadLine());
            });
        }

        [Fact]
        public void StartProgram_ClosesTheConnectionWhenTheUserClosesTheWindow()
        {
            RunSession((form, reader, writer) =>
            {
                form.Invoke(new Action(form.Close));
                // ReadLine returns null only at end of stream, so the window closing must close
                // the socket, and the ReceiveTimeout set in Accept makes a connection left open
                // throw instead of hang.
                Assert.Null(reader.ReadLine());
            });
        }

        /// <summary>
        /// Startet eine Sitzung gegen einen Server im Test, prüft den Programmaufruf, führt das Gespräch
        /// und erwartet, dass StartProgram danach endet
        /// </summary>
        private static void RunSession(Action<Form, StreamReader, StreamWriter> conversation)
        {
            // The port comes from the "host:port" DUCPServer setting, while the listener binds
            // loopback only.
            TcpListener server = new TcpListener(IPAddress.Loopback, Port(ConfigurationManager.AppSettings["DUCPServer"]));
            server.Start();
            try
            {
                NetworkClientController controller = new NetworkClientController();
                controller.Adapter = new DUCPAdapter.DUCPAdapter();
                controller.View = new WindowsFormsView.WindowsFormsView();
                controller.ResourceProvider = new ResourceProvider();

                // StartProgram is expected to return only after the session ends, so it runs on
                // its own thread, and the Task faults if it throws.
                Task session = RunOnUiThread(() => controller.StartProgram("AUFTRAG 4711"));

                using (TcpClient connection = Accept(server))
                {
                    StreamReader reader = new StreamReader(connection.GetStream(), Encoding.UTF8);
                    // UTF8Encoding(false) sends no byte-order mark before the first line, and
                    // AutoFlush pushes each WriteLine out at once.
                    StreamWriter writer = new StreamWriter(connection.GetStream(), new UTF8Encoding(false)) { AutoFlush = true };
                    Assert.Equal("AUFTRAG 4711", reader.ReadLine());

                    Form form = null;
                    // The assignment inside the lambda keeps the matching form once it appears in
                    // Application.OpenForms.
                    WaitFor(() => (form = Application.OpenForms.Cast<Form>().SingleOrDefault(x => x.Text.EndsWith("AUFTRAG 4711"))) != null);
                    conversation(form, reader, writer);
                }

                // By now the using block has disposed the connection, and StartProgram must return
                // within Timeout.
                Assert.True(session.Wait(Timeout), "StartProgram endet nicht mit der Sitzung");
            }
            finally
            {
                // Stopping the listener in finally frees the port even when an assertion fails.
                server.Stop();
            }
        }

        [Fact]
        public void Program_StartsTheSessionOfAnElvazoUrl()
        {
            // The port is read from the executable's own config file, because the client runs as a
            // separate process with its own settings.
            TcpListener server = new TcpListener(IPAddress.Loopback, Port(ConfigurationManager.OpenExeConfiguration(ClientPath).AppSettings.Settings["DUCPServer"].Value));
            server.Start();
            // %20 in the URL must reach the server decoded, as "AUFTRAG 4711".
            Process client = StartClient("elvazo://AUFTRAG%204711/");
            try
            {
                using (TcpClient connection = Accept(server))
                {
                    Assert.Equal("AUFTRAG 4711", new StreamReader(connection.GetStream()).ReadLine());
                }

                // Once the connection is disposed, the process has to exit on its own.
                Assert.True(client.WaitForExit((int)Timeout.TotalMilliseconds), "Der Client endet nicht mit der Sitzung");
            }
            finally
            {
                Stop(client);
                server.Stop();
            }
        }

        [Fact]
        public void SetupManager_ShowsTrayIconWhoseBeendenEndsTheMessageLoop()
        {
            ResourceProvider resourceProvider = new ResourceProvider();
            NotifyIcon managerIcon = null;
            bool shown = false;

            Task manager = RunOnUiThread(() =>
            {
                resourceProvider.SetupManager();
                // managerIcon is a private field, read through reflection so the test can inspect
                // the icon.
                managerIcon = (NotifyIcon)typeof(ResourceProvider).GetField("managerIcon", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(resourceProvider);

                // A Windows Forms Timer ticks on this thread's message loop, so its handler runs
                // only after Application.Run has started.
                System.Windows.Forms.Timer click = new System.Windows.Forms.Timer { Interval = 200 };
                click.Tick += (sender, e) =>
                {
                    // The timer is stopped first so the item is clicked only once.
                    click.Stop();
                    // Visibility is recorded before the click, and the test later asserts that the
                    // icon is hidden after DestroyManager.
                    shown = managerIcon.Visible;
                    managerIcon.ContextMenuStrip.Items.Cast<ToolStripItem>().Single(x => x.Text == "Beenden").PerformClick();
                };
                click.Start();

                // Application.Run without a form runs until something ends the loop, and this test
                // relies on the Beenden click doing so.
                Application.Run();
                resourceProvider.DestroyManager();
            });

            Assert.True(manager.Wait(Timeout), "Beenden beendet die Nachrichtenschleife nicht");
            Assert.True(shown);
            Assert.Equal("ELVAZO Network Client", managerIcon.Text);
            Assert.False(managerIcon.Visible);
        }

        [Fact]
        public void Program_DownloadsTheUpdateThroughTheProxy()
        {
            string temp = Path.Combine(Path.GetTempPath(), "elvazo-update-" + Guid.NewGuid().ToString("N"));
            string msiPath = Path.Combine(temp, "ELVAZO", "ElvazoNetworkClientNET.msi");
            // Binding to port 0 lets the operating system pick a free port, and the listener is
            // stopped again so that HttpListener can use that port.
            TcpListener portFinder = new TcpListener(IPAddress.Loopback, 0);
            portFinder.Start();
            int port = ((IPEndPoint)portFinder.LocalEndpoint).Port;
            portFinder.Stop();

            // Der Test spielt den Update-Server, der Client erreicht ihn über http_proxy
            HttpListener updateServer = new HttpListener();
            updateServer.Prefixes.Add("http://*:" + port + "/");
            updateServer.Start();
            // Answers exactly one request with the body "MSI 9.9" and returns the raw request
            // target.
            Task<string> request = Task.Run(() =>
            {
                HttpListenerContext context = updateServer.GetContext();
                byte[] msi = Encoding.ASCII.GetBytes("MSI 9.9");
                context.Response.OutputStream.Write(msi, 0, msi.Length);
                context.Response.Close();
                return context.Request.RawUrl;
            });

            Directory.CreateDirectory(temp);
            // Environment pairs point temp at the new directory and http_proxy at the listener.
            Process client = StartClient("/update 9.9", "temp", temp, "http_proxy", "http://127.0.0.1:" + port);
            try
            {
                Assert.True(request.Wait(Timeout), "Der Client lädt kein Update");
                // Because the request goes through a proxy, RawUrl holds the full absolute URL,
                // including version v9.9.
                Assert.Equal("http://update-server.example/telnonodotnet/versions/v9.9/ElvazoNetworkClientNET.msi", request.Result);
                // Polls until the file exists under temp/ELVAZO with the served content.
                WaitFor(() => File.Exists(msiPath) && File.ReadAllText(msiPath) == "MSI 9.9");
            }
            finally
            {
                Stop(client);
                updateServer.Close();
                Directory.Delete(temp, true);
            }
        }

        private static int Port(string server)
        {
            // Takes the text after the first colon, e.g. "localhost:5000" gives 5000, and throws
            // if there is no colon.
            return int.Parse(server.Split(':')[1]);
        }

        private static TcpClient Accept(TcpListener server)
        {
            Task<TcpClient> accept = server.AcceptTcpClientAsync();
            Assert.True(accept.Wait(Timeout), "Der Client verbindet sich nicht");
            // Later reads on this connection throw after Timeout instead of blocking forever.
            accept.Result.ReceiveTimeout = (int)Timeout.TotalMilliseconds;
            return accept.Result;
        }

        private static Task RunOnUiThread(Action action)
        {
            TaskCompletionSource<bool> done = new TaskCompletionSource<bool>();
            // The action's outcome is mapped onto the Task: SetResult when it returns,
            // SetException when it throws.
            Thread thread = new Thread(() =>
            {
                try
                {
                    action();
                    done.SetResult(true);
                }
                catch (Exception exception)
                {
                    done.SetException(exception);
                }
            });
            // A background thread left hung does not keep the test process alive.
            thread.IsBackground = true;
            // Windows Forms needs an STA thread, and the apartment state must be set before Start.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return done.Task;
        }

        private static Process StartClient(string arguments, params string[] environment)
        {
            // The path is quoted so that spaces in it survive argument parsing.
            ProcessStartInfo startInfo = new ProcessStartInfo("mono", "\"" + ClientPath + "\" " + arguments);
            startInfo.UseShellExecute = false;
            // environment holds flat name/value pairs, so an odd count throws at environment[i +
            // 1].
            for (int i = 0; i < environment.Length; i += 2)
            {
                startInfo.EnvironmentVariables[environment[i]] = environment[i + 1];
            }
            return Process.Start(startInfo);
        }

        private static void Stop(Process client)
        {
            if (!client.HasExited)
            {
                client.Kill();
            }
        }

        /// <summary>
        /// Checks the condition every 50 ms and fails the test once Timeout has elapsed.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed < Timeout, "Bedingung nicht erfüllt");
                Thread.Sleep(50);
            }
        }
    }
}

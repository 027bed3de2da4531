using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ELVAZO.NetworkClient.DUCPAdapter
{
    /// <summary>
    /// Verbindung zum ELVAZO-Server: eine TCP-Verbindung, Textzeilen in UTF-8
    /// </summary>
    internal class DUCPAdapter
    {
        private TcpClient client;
        private StreamReader reader;
        private StreamWriter writer;

        /// <summary>
        /// Wird für jede Zeile des Servers ausgelöst (im Lese-Thread)
        /// </summary>
        public event EventHandler<string> LineReceived;

        /// <summary>
        /// Wird ausgelöst, wenn die Verbindung geschlossen ist (im Lese-Thread)
        /// </summary>
        public event EventHandler Closed;

        /// <summary>
        /// Verbindet mit dem Server und startet den Lese-Thread
        /// </summary>
        /// <param name="host">Name oder Adresse des Servers</param>
        /// <param name="port">Port des Servers</param>
        public void Connect(string host, int port)
        {
            client = new TcpClient();
            client.Connect(host, port);

            UTF8Encoding encoding = new UTF8Encoding(false);
            reader = new StreamReader(client.GetStream(), encoding);
            writer = new StreamWriter(client.GetStream(), encoding);
            writer.AutoFlush = true;

            Thread readThread = new Thread(ReadLines);
            readThread.IsBackground = true;
            readThread.Start();
        }

        /// <summary>
        /// Sendet eine Zeile an den Server
        /// </summary>
        public void SendLine(string line)
        {
            writer.WriteLine(line);
        }

        /// <summary>
        /// Schließt die Verbindung
        /// </summary>
        public void Close()
        {
            client.Close();
        }

        private void ReadLines()
        {
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    LineReceived?.Invoke(this, line);
                }
            }
            catch (IOException)
            {
                // Verbindung wurde hier geschlossen
            }
            catch (ObjectDisposedException)
            {
                // Verbindung wurde hier geschlossen
            }

            Closed?.Invoke(this, EventArgs.Empty);
        }
    }
}

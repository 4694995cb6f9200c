using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace ZalnodorCATControl.Tests
{
    /// <summary>
    /// Each rigctl job through a TCP client on a RigctlServer that reads and writes a real MainForm.
    /// </summary>
    public class RigctlServerTests : IDisposable
    {
        private readonly MainForm mainForm = new MainForm();
        private readonly ConcurrentQueue<string> raised = new ConcurrentQueue<string>();
        private readonly ConcurrentQueue<string> log = new ConcurrentQueue<string>();
        private readonly Task serverTask;
        private readonly int port = LicenseTests.FreePort();
        private readonly TcpClient client = new TcpClient();
        private readonly StreamReader reader;
        private readonly StreamWriter writer;

        public RigctlServerTests()
        {
            RigctlServer server = new RigctlServer(log.Enqueue, mainForm, port);
            server.OnCommandReceived += (sender, command) => raised.Enqueue(command);
            // Started without the Windows Forms context that the MainForm gave this thread, since
            // nothing pumps its messages here.
            SynchronizationContext formContext = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            serverTask = server.StartAsync(CancellationToken.None);
            SynchronizationContext.SetSynchronizationContext(formContext);
            client.Connect("127.0.0.1", port);
            client.ReceiveTimeout = 10000;
            reader = new StreamReader(client.GetStream(), Encoding.ASCII);
            writer = new StreamWriter(client.GetStream(), Encoding.ASCII) { AutoFlush = true };
        }

        public void Dispose()
        {
            client.Close();
            mainForm.Dispose();
        }

        /// <summary>
        /// Sends one command and gives its answer, so many lines long.
        /// </summary>
        private string Send(string command, int lines = 1)
        {
            writer.WriteLine(command);
            StringBuilder answer = new StringBuilder();
            for (int i = 0; i < lines; i++)
            {
                answer.Append(reader.ReadLine()).Append('\n');
            }
            return answer.ToString();
        }

        private string NextRaised()
        {
            Assert.True(raised.TryDequeue(out string command), "no CAT command was raised");
            return command;
        }

        [Fact]
        public void Frequency()
        {
            Assert.Equal("0\n", Send("f"));
            Assert.Equal("RPRT 0\n", Send("F 14074000"));
            Assert.Equal("FA00014074000;", NextRaised());
            Assert.Equal("14074000\n", Send("f"));
            Assert.Equal("RPRT 0\n", Send("I VFOB 7074000.5"));
            Assert.Equal("FB00007074000;", NextRaised());
            Assert.Equal("7074000\n", Send("i"));
            Assert.Equal("14074000\n", Send("f VFOA"));

            // A decimal point is read as one where the culture writes a comma.
            CultureInfo culture = CultureInfo.DefaultThreadCurrentCulture;
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal("RPRT 0\n", Send("F VFOA 145000000.000000"));
            }
            finally
            {
                CultureInfo.DefaultThreadCurrentCulture = culture;
            }
            Assert.Equal("FA00145000000;", NextRaised());

            Assert.Equal("RPRT -1\n", Send("F 14.07O"));
            Assert.Empty(raised);
            Assert.Contains(log, line => line.Contains("TryParse failed for F 14.07O"));
        }

        [Fact]
        public void Mode()
        {
            Assert.Equal("RPRT 0\n", Send("M USB 2400"));
            Assert.Equal("MD2;", NextRaised());
            Assert.Equal("RPRT 0\n", Send("M VFOB CW 500"));
            Assert.Equal("MD3;", NextRaised());
            Assert.Equal("CW\n", Send("m"));
            Assert.Equal("USB\n", Send("m VFOA"));

            Assert.Equal("RPRT -1\n", Send("M PKTUSB 0"));
            Assert.Empty(raised);
        }

        [Fact]
        public void Vfo()
        {
            Assert.Equal("VFOA\n", Send("v"));
            Assert.Equal("RPRT 0\n", Send("V VFOB"));
            Assert.Equal("FN1;", NextRaised());
            Assert.Equal("VFOB\n", Send("v"));

            Assert.Equal("RPRT -1\n", Send("V None"));
            Assert.Empty(raised);
        }

        [Fact]
        public void Split()
        {
            Assert.Equal("0\nVFOA\n", Send("s", 2));
            Assert.Equal("RPRT 0\n", Send("S 1 VFOB"));
            Assert.Equal("SP1;", NextRaised());
            Assert.Equal("1\nVFOB\n", Send("s", 2));
            Assert.Equal("RPRT 0\n", Send("S 0 VFOB"));
            Assert.Equal("SP0;", NextRaised());
            Assert.Equal("0\nVFOA\n", Send("s", 2));

            Assert.Equal("RPRT 0\n", Send("X VFOB USB 2400"));
            Assert.Equal("FN1;MD2;SP1;", NextRaised());
            Assert.Equal("USB 2400\n", Send("x"));
        }

        [Fact]
        public void Ptt()
        {
            Assert.Equal("0\n", Send("t"));
            Assert.Equal("RPRT 0\n", Send("T 1"));
            Assert.Equal("TX;", NextRaised());
            Assert.Equal("1\n", Send("t"));
            Assert.Equal("RPRT 0\n", Send("T VFOA 0"));
            Assert.Equal("RX;", NextRaised());
            Assert.Equal("0\n", Send("t"));
        }

        [Fact]
        public void KeyerSpeed()
        {
            Assert.Equal("15\n", Send("l KEYSPD"));
            Assert.Equal("RPRT 0\n", Send("L KEYSPD 22"));
            Assert.Equal("22\n", Send("l KEYSPD"));

            Assert.Equal("RPRT -1\n", Send("L KEYSPD"));
            Assert.Equal("RPRT -1\n", Send("l"));
        }

        [Fact]
        public void StateQueriesErrorsAndQuit()
        {
            string[] state = Send("\\dump_state", 36).Split('\n');
            Assert.Equal("0", state[0]);
            Assert.Equal("0xffffffffffffffbf", state[state.Length - 2]);
            Assert.Equal("CHKVFO 1\n", Send("\\chk_vfo"));
            Assert.Equal("1\n", Send("\\get_powerstat"));
            Assert.Equal("DC0;", NextRaised());
            Assert.Equal("0\n", Send("\\get_lock_mode"));

            Assert.Equal("RPRT -1\n", Send("Z 1"));
            Assert.Equal("RPRT -1\n", Send(string.Empty));
            Assert.Contains(log, line => line.Contains("Command Parse failed for Z 1"));

            // Quit ends this client's session only: its connection closes, the server goes on.
            Assert.Equal("RPRT 0\n", Send("q"));
            Assert.Null(reader.ReadLine());
            using (TcpClient next = new TcpClient("127.0.0.1", port))
            {
                StreamWriter nextWriter = new StreamWriter(next.GetStream(), Encoding.ASCII) { AutoFlush = true };
                nextWriter.WriteLine("t");
                Assert.Equal("0", new StreamReader(next.GetStream(), Encoding.ASCII).ReadLine());
            }
            Assert.False(serverTask.IsCompleted);
        }
    }
}

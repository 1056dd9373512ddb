using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Communication.Client.POP3;
using Xunit;

namespace DRATAVELHostProgram.Tests.Communication
{
    /// <summary>
    /// Fetches and deletes mail through the project's POP3 client from a small POP3 listener on
    /// 127.0.0.1 run by the test itself.
    /// </summary>
    public class Pop3ClientTests
    {
        /// <summary>
        /// Answers one session holding one message; returns the lines it read.
        /// </summary>
        private static Task<List<string>> Serve(TcpListener listener)
        {
            // A thread of its own, so a busy thread pool does not delay the greeting past the
            // client's prompt timeout.
            return Task.Factory.StartNew(() =>
            {
                var lines = new List<string>();
                using (var client = listener.AcceptTcpClient())
                using (var stream = client.GetStream())
                {
                    client.ReceiveTimeout = 10000;
                    var reader = new StreamReader(stream, Encoding.ASCII);
                    var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
                    writer.WriteLine("+OK ready");
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        lines.Add(line);
                        if (line == "CAPA") writer.Write("+OK\r\nUSER\r\nUIDL\r\n.\r\n");
                        else if (line == "STAT") writer.WriteLine("+OK 1 24");
                        else if (line == "UIDL") writer.Write("+OK\r\n1 key-1\r\n.\r\n");
                        else if (line == "RETR 1") writer.Write("+OK\r\nSubject: hi\r\n\r\n..dot\r\n.\r\n");
                        else if (line == "QUIT") { writer.WriteLine("+OK bye"); break; }
                        else writer.WriteLine("+OK");
                    }
                }
                return lines;
            }, TaskCreationOptions.LongRunning);
        }

        [Fact]
        public void ListsFetchesAndDeletesMessage()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var served = Serve(listener);

            var client = new Pop3Client { HostName = "127.0.0.1", Port = ((IPEndPoint)listener.LocalEndpoint).Port, UserName = "u", Password = "p" };
            client.Connect();
            var header = Assert.Single(client.GetHeaders());
            Assert.Equal("key-1", header.MessageKey);
            using (var content = client.GetMessage(header))
            {
                Assert.Equal("Subject: hi\r\n\r\n.dot\r\n", new StreamReader(content).ReadToEnd());
            }
            client.Delete(header);
            client.Close();

            Assert.True(served.Wait(10000));
            listener.Stop();
            Assert.Equal(new[] { "CAPA", "USER u", "PASS p", "STAT", "UIDL", "RETR 1", "DELE 1", "QUIT" }, served.Result);
        }

        [Fact]
        public void CloseReturnsAfterRefusedConnect()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var client = new Pop3Client { HostName = "127.0.0.1", Port = port, UserName = "u", Password = "p" };
            Assert.ThrowsAny<System.Exception>(() => client.Connect());
            Assert.True(Task.Run(() => client.Close()).Wait(10000));
            Assert.True(Task.Run(() => client.Close()).Wait(10000));
        }
    }
}

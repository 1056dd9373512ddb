using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Communication.Client.SMTP;
using Xunit;

namespace DRATAVELHostProgram.Tests.Communication
{
    /// <summary>
    /// Sends mail through the project's SMTP client to a small SMTP listener on 127.0.0.1 run by the
    /// test itself.
    /// </summary>
    public class SmtpClientTests
    {
        /// <summary>
        /// Answers one session; replies to RCPT TO with rcptreply. Returns the lines it read.
        /// </summary>
        private static Task<List<string>> Serve(TcpListener listener, string rcptreply)
        {
            return Task.Run(() =>
            {
                var lines = new List<string>();
                using (var client = listener.AcceptTcpClient())
                using (var stream = client.GetStream())
                {
                    client.ReceiveTimeout = 10000;
                    var reader = new StreamReader(stream, Encoding.ASCII);
                    var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
                    writer.WriteLine("220 test ESMTP");
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        lines.Add(line);
                        if (line.StartsWith("EHLO")) writer.Write("250-test\r\n250-SIZE 100000\r\n250 AUTH LOGIN PLAIN\r\n");
                        else if (line.StartsWith("MAIL")) writer.WriteLine("250 ok");
                        else if (line.StartsWith("RCPT")) writer.WriteLine(rcptreply);
                        else if (line == "DATA")
                        {
                            writer.WriteLine("354 go");
                            while ((line = reader.ReadLine()) != null && line != ".") lines.Add(line);
                            lines.Add(".");
                            writer.WriteLine("250 queued");
                        }
                        else if (line == "QUIT") { writer.WriteLine("221 bye"); break; }
                    }
                }
                return lines;
            });
        }

        private static SmtpMessageParameters Message(string text)
        {
            var p = new SmtpMessageParameters
            {
                Sender = new MailAddress("a@example.org"),
                Content = new MemoryStream(Encoding.ASCII.GetBytes(text)),
            };
            p.Recipients.Add(new MailAddress("b@example.org"));
            p.Recipients.Add(new MailAddress("c@example.org"));
            return p;
        }

        [Fact]
        public void SendsMessageToLocalServer()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                var server = Serve(listener, "250 ok");
                using (var smtp = new global::Communication.Client.SMTP.SmtpClient { HostName = "127.0.0.1", Port = ((IPEndPoint)listener.LocalEndpoint).Port })
                {
                    smtp.Connect();
                    Assert.Contains("SIZE", smtp.Capabilities);
                    Assert.Contains("AUTH-PLAIN", smtp.Capabilities);
                    smtp.Send(Message("Subject: hi\r\n\r\n.line with dot\r\nend"));
                    smtp.Quit();
                }
                Assert.True(server.Wait(10000));
                Assert.Equal(new[]
                {
                    "MAIL FROM:<a@example.org>", "RCPT TO:<b@example.org>", "RCPT TO:<c@example.org>", "DATA",
                    "Subject: hi", "", "..line with dot", "end", ".", "QUIT",
                }, server.Result.GetRange(1, server.Result.Count - 1));
            }
            finally { listener.Stop(); }
        }

        [Fact]
        public void RefusedRecipientFailsTheSend()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                var server = Serve(listener, "550 no such user");
                using (var smtp = new global::Communication.Client.SMTP.SmtpClient { HostName = "127.0.0.1", Port = ((IPEndPoint)listener.LocalEndpoint).Port })
                {
                    smtp.Connect();
                    var ex = Assert.ThrowsAny<System.Exception>(() => { smtp.Send(Message("x")); });
                    Assert.Contains("550", ex.ToString());
                }
                Assert.True(server.Wait(10000));
                Assert.DoesNotContain("DATA", server.Result);
            }
            finally { listener.Stop(); }
        }
    }
}

/*
 * Tests UsingNamePipe against a one-shot server on the "SolmeRio" pipe, and NamedPipeServer by
 * capturing console output. AnswerOnce stands in for the service: it waits for one connection,
 * reads one request, writes the given answer, then disposes the server so the client's read ends.
 * It returns the request text so each test can check what the client sent.
 */
using SolmeRio.Util;
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace SolmeRio.Tests
{
    public class PipeTests
    {
        // Answers one request the way the DriverHub service does: read it, answer, close.
        private static async Task<string> AnswerOnce(NamedPipeServerStream server, string answer)
        {
            await server.WaitForConnectionAsync();
            byte[] buffer = new byte[1024];
            int count = await server.ReadAsync(buffer, 0, buffer.Length);
            byte[] reply = Encoding.UTF8.GetBytes(answer);
            await server.WriteAsync(reply, 0, reply.Length);
            // Closing the pipe here is what ends the client's read; without it UsingNamePipe would
            // keep waiting for more data.
            server.Dispose();
            return Encoding.UTF8.GetString(buffer, 0, count);
        }

        [Fact]
        public async Task UsingNamePipeSendsTheRequestAndReturnsTheAnswer()
        {
            // The server stream is constructed before the client runs, so the pipe already exists
            // when UsingNamePipe connects.
            Task<string> request = AnswerOnce(new NamedPipeServerStream("SolmeRio", PipeDirection.InOut), "3");

            // Task.Run keeps the blocking client call off the test's thread while the server task
            // is still pending.
            string answer = await Task.Run(() => new Util.Util().UsingNamePipe("NotifyInfo_GetAvailalbeUpate", "SolmeRio"));

            Assert.Equal("3", answer);
            Assert.Equal("NotifyInfo_GetAvailalbeUpate", await request);
        }

        [Fact]
        public async Task UsingNamePipeGivesNoneForAnEmptyAnswer()
        {
            Task<string> request = AnswerOnce(new NamedPipeServerStream("SolmeRio", PipeDirection.InOut), "");

            string answer = await Task.Run(() => new Util.Util().UsingNamePipe("NotifyInfo_IsShown", "SolmeRio"));

            // An empty reply from the server comes back from UsingNamePipe as "none"; awaiting the
            // request lets the server task finish before the test ends.
            Assert.Equal("none", answer);
            await request;
        }

        [Fact]
        public async Task NamedPipeServerPrintsEachMessage()
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                // The listener is started without awaiting, so it keeps running in the background
                // while the client connects to "MyPipe".
                _ = new NamedPipeServer().StartListeningAsync();
                using (var client = new NamedPipeClientStream(".", "MyPipe", PipeDirection.InOut))
                {
                    client.Connect(5000);
                    byte[] message = Encoding.UTF8.GetBytes("hello");
                    client.Write(message, 0, message.Length);
                }
                // The server prints on its own task, so this polls up to 50 times at 100 ms, about
                // five seconds, before asserting.
                for (int i = 0; i < 50 && !output.ToString().Contains("Received: hello"); i++)
                {
                    await Task.Delay(100);
                }

                Assert.Contains("Received: hello", output.ToString());
            }
            finally
            {
                // Restores the real console so later tests do not write into this test's
                // StringWriter.
                Console.SetOut(console);
            }
        }
    }
}

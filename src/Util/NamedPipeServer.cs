/*
 * Runs an endless named-pipe server on the pipe "MyPipe", serving one client at a time and
 * printing each chunk it reads as UTF-8 text to the console. StartListeningAsync waits for a
 * connection and hands the stream to HandleClientAsync until the client disconnects. It then
 * disposes that pipe instance and creates a new one for the next client.
 */
using System;
using System.IO.Pipes;
using System.Text;
using System.Threading.Tasks;

namespace SolmeRio.Util
{
    public class NamedPipeServer
    {
        public async Task StartListeningAsync()
        {
            while (true)
            {
                // 建立 NamedPipeServerStream 等待客戶端連線
                using (var server = new NamedPipeServerStream("MyPipe", PipeDirection.InOut))
                {
                    Console.WriteLine("Waiting for client connection...");
                    await server.WaitForConnectionAsync();
                    Console.WriteLine("Client connected.");
                    await HandleClientAsync(server);
                }
            }
        }

        private async Task HandleClientAsync(NamedPipeServerStream server)
        {
            byte[] buffer = new byte[1024];
            while (true)
            {
                int count = await server.ReadAsync(buffer, 0, buffer.Length);
                if (count <= 0)
                {
                    break; // 客戶端斷開連線
                }
                // Each chunk is at most 1024 bytes and is decoded on its own.
                string receivedMessage = Encoding.UTF8.GetString(buffer, 0, count);
                Console.WriteLine("Received: " + receivedMessage);
            }
        }
    }
}

// Stand-in for the DriverHub service (ADU.exe), another program that is not rebuilt here. It
// answers the tray's requests on the pipe "SolmeRio" from its options, and sends each line typed
// on its standard input to the tray's own pipe "SolmeRioUI".
using System;
using System.IO.Pipes;
using System.Text;
using System.Threading.Tasks;

namespace ADU
{
    class Program
    {
        static string updates = "0";
        static string check = "0";
        static string timer = "0";

        static void Main(string[] args)
        {
            // Options that take a value skip past it with i++, as the tray's own do.
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if ("-updates" == args[i])
                {
                    updates = args[++i];
                }
                else if ("-check" == args[i])
                {
                    check = args[++i];
                }
                else if ("-timer" == args[i])
                {
                    timer = args[++i];
                }
            }
            Task serving = Task.Run(() => Serve());

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                try
                {
                    Console.WriteLine("SolmeRioUI: " + Send(line));
                }
                catch (Exception ex)
                {
                    Console.WriteLine("SolmeRioUI not reached: " + ex.Message);
                }
            }
            serving.Wait();
        }

        static string Answer(string request)
        {
            switch (request)
            {
                case "NotifyInfo_GetLastestItems":
                    return check;
                case "NotifyInfo_GetAvailalbeUpate":
                case "NotifyInfo_CheckAvailalbeUpate":
                    return updates;
                case "NotifyInfo_GetTimer":
                    return timer;
                case "NotifyInfo_IsShown":
                    return "OK";
                default:
                    return "";
            }
        }

        // One request a connection; closing it ends the client's read.
        static async Task Serve()
        {
            while (true)
            {
                using (var server = new NamedPipeServerStream("SolmeRio", PipeDirection.InOut))
                {
                    try
                    {
                        await server.WaitForConnectionAsync();
                        byte[] buffer = new byte[1024];
                        int count = await server.ReadAsync(buffer, 0, buffer.Length);
                        string request = Encoding.UTF8.GetString(buffer, 0, count);
                        string answer = Answer(request);
                        Console.WriteLine(request + " -> " + answer);
                        byte[] reply = Encoding.UTF8.GetBytes(answer);
                        await server.WriteAsync(reply, 0, reply.Length);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("SolmeRio: " + ex.Message);
                    }
                }
            }
        }

        // The tray answers each message with OK and keeps the connection until it is closed.
        static string Send(string message)
        {
            using (var client = new NamedPipeClientStream(".", "SolmeRioUI", PipeDirection.InOut))
            {
                client.Connect(5000);
                byte[] bytes = Encoding.UTF8.GetBytes(message);
                client.Write(bytes, 0, bytes.Length);
                byte[] buffer = new byte[1024];
                int count = client.Read(buffer, 0, buffer.Length);
                return Encoding.UTF8.GetString(buffer, 0, count);
            }
        }
    }
}

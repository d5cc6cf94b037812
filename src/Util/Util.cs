/*
 * A pipe client that sends one request string to a named pipe server on this machine and returns
 * the server's whole reply, or "none" if the reply is empty.
 */
using System;
using System.IO;
using System.Windows.Threading;
using System.IO.Pipes;
using System.Security.Principal;
using System.Windows.Shell;
using System.Security.AccessControl;
using Microsoft.Win32;

namespace SolmeRio.Util
{
    internal class Util
    {
        public string UsingNamePipe(string strmode, string pipename)
        {
            using NamedPipeClientStream pipeClient = new NamedPipeClientStream(".", pipename, PipeDirection.InOut, PipeOptions.None, TokenImpersonationLevel.Impersonation);

            Console.WriteLine("Connecting to server...\n");
            pipeClient.Connect();
            string result = "none";

            StreamWriter sw = new StreamWriter(pipeClient);
            StreamReader sr = new StreamReader(pipeClient);

            sw.Write(strmode);
            sw.Flush();

            // ReadToEnd returns only after the server closes its end, so the server must close the
            // pipe after replying.
            string feedback = sr.ReadToEnd();
            if (feedback != "")
            {
                result = feedback;
            }
            pipeClient.Close();

            return result;
        }
    }
}

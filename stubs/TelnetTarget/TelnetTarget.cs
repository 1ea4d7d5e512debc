// STAND-IN: the telnet server of a target device (Windows CE or Linux), which can't be had here.
// It listens on 127.0.0.1 only, negotiates telnet options, asks for the login and password when it
// is given a user and password, shows a prompt, and prints the command line it receives.
//   mono TelnetTarget.exe PORT [USER PASSWORD]
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace TelnetTarget
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("Telnet stand-in listening on 127.0.0.1:" + args[0]);
            while (true)
            {
                string command = Serve(listener, args.Length > 2 ? args[1] : null, args.Length > 2 ? args[2] : null);
                Console.WriteLine(command == null ? "Session ended without a command" : "Received command: " + command);
            }
        }

        // Serves one session; returns the command line received at the prompt, or null
        public static string Serve(TcpListener listener, string user, string password)
        {
            using (TcpClient client = listener.AcceptTcpClient())
            {
                NetworkStream stream = client.GetStream();
                stream.ReadTimeout = 10000;
                // IAC WILL ECHO, IAC WILL SUPPRESS-GO-AHEAD; then wait for the answer
                stream.Write(new byte[] { 0xFF, 0xFB, 0x01, 0xFF, 0xFB, 0x03 }, 0, 6);
                stream.Read(new byte[64], 0, 64);
                if (user != null)
                {
                    string login = Ask(stream, "login: ");
                    string given = Ask(stream, "Password: ");
                    if (login != user || given != password)
                    {
                        Send(stream, "\r\nLogin incorrect\r\n");
                        return null;
                    }
                }
                return Ask(stream, "\r\n\\> ");
            }
        }

        private static string Ask(NetworkStream stream, string prompt)
        {
            Send(stream, prompt);
            StringBuilder line = new StringBuilder();
            int c;
            while ((c = stream.ReadByte()) != -1 && c != '\n')
            {
                if (c != '\r')
                {
                    line.Append((char)c);
                }
            }
            return (c == -1 && line.Length == 0) ? null : line.ToString();
        }

        private static void Send(NetworkStream stream, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}

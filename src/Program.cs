/*
 * Hosts one Server instance over .NET Remoting: it opens a TCP channel on the port from the first
 * argument or DefaultPort, publishes the instance at the "Server" URI, prints its address and
 * summary, and then blocks until a line is read from standard input.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;

namespace KomiGo
{
    /// <summary>サーバーの起動</summary>
    public class Program
    {
        /// <summary>ポート番号の既定値</summary>
        public const Int32 DefaultPort = 8086;

        /// <summary>TcpChannelでServerを公開し、Enterが押されるまで待つ</summary>
        /// <param name="args">ポート番号（省略時はDefaultPort）</param>
        public static void Main(String[] args)
        {
            // A non-numeric first argument makes Int32.Parse throw before any channel is opened.
            Int32 port = (args.Length > 0 ? Int32.Parse(args[0]) : DefaultPort);
            ChannelServices.RegisterChannel(new TcpChannel(port), false);
            Server server = new Server();
            RemotingServices.Marshal(server, "Server");
            Console.WriteLine("tcp://{0}:{1}/Server", Environment.MachineName, port);
            Console.WriteLine(server.Info);
            Console.WriteLine("Enterで終了します");
            Console.ReadLine();
        }
    }
}

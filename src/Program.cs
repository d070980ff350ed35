/*
 * Console entry point that starts a networked TcpServer, which logs to gamelink.log and serves
 * clients on the calling thread.
 */
using System;
using System.Net.Sockets;
using System.Runtime.InteropServices ;

[Guid("F9168C5E-CEB2-4faa-B6BF-329BF39FA1E4")]
internal interface IMyInterface
{
    void MyMethod();
}

namespace gamelink
{
    class Program
    {
        static void Main(string[] args)
        {
            // A missing argument gives 0, which TcpServer turns into its default port.
            int port = args.Length > 0 ? int.Parse(args[0]) : 0;
            new TcpServer(port, true, "gamelink.log", false, null, null).run();
        }
    }
}

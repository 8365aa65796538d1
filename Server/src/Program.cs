/*
 * Hosts one shared CommonServerUse instance over HTTP on port 8080 under the name King, the
 * address the console client calls. OnChange messages are written to the console, and the server
 * keeps serving until Enter is pressed.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;
using ServerBLL;

namespace Server
{
    class Program
    {
        static void Main(string[] args)
        {
            ChannelServices.RegisterChannel(new HttpChannel(8080), false);
            RemotingConfiguration.RegisterWellKnownServiceType(typeof(CommonServerUse), "King", WellKnownObjectMode.Singleton);
            CommonServerUse.OnChange += Console.WriteLine;
            Console.WriteLine("服务端已启动，按回车键退出服务端");
            Console.ReadLine();
        }
    }
}

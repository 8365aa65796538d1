/*
 * Connects through a .NET Remoting HTTP channel to a remote IShare object and sends each console
 * line to its Say method until "exit" or end of input.
 */
using ICommon;
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;

namespace ConsoleClient
{
    class Program
    {
        static void Main(string[] args)
        {
            // Port 0 lets the channel pick any free local port.
            HttpChannel channel = new HttpChannel(0);
            ChannelServices.RegisterChannel(channel, false);
            IShare service = (IShare)Activator.GetObject(typeof(IShare), "http://localhost:8080/King");//创建类型为IShare的对象，这个对象的实例保存在http://localhost:8080/King上面。
            Console.WriteLine("客户端已启动，输入exit退出客户端");
            var msg = Console.ReadLine();
            // ReadLine returns null at end of input, which also ends the loop.
            while(msg != null && msg!= "exit")
            {
                service.Say(msg);
                msg = Console.ReadLine();
            }
            Console.ReadKey();
        }
    }
}

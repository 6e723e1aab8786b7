// Command line of the stand-in telematics server (see Server.cs).
using System;
using System.Linq;
using DorveDex.RPC;

namespace DorraDorServer
{
    /// <summary>
    /// DorraDorServer [port] [extensions] [login] [password] [dbra-port], then commands on standard input:
    /// "data FILE.csv", "cmd NAME [PART ...]", "quit".
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            string Arg(int i, string fallback) => args.Length > i ? args[i] : fallback;
            Server server = new Server(int.Parse(Arg(0, "9011")), Arg(1, "Imei,DeflateCompression,DBRA,GeoZones"), Arg(2, "dorvedex"), Arg(3, "dorvedex"));
            if (args.Length > 4)
            {
                server.ListenDbra(int.Parse(args[4]));
            }
            Console.WriteLine("listening on {0}", server.Port);
            string line;
            while ((line = Console.ReadLine()) != null && line != "quit")
            {
                string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    if (words.Length == 2 && words[0] == "data")
                    {
                        server.SendData(Server.ReadCsv(words[1]));
                    }
                    else if (words.Length >= 2 && words[0] == "cmd")
                    {
                        GetDescriptionsParams parts = new GetDescriptionsParams();
                        parts.Parts.Add(words.Skip(2).Select(w => (GetDescriptionsParams.Types.PartType)Enum.Parse(typeof(GetDescriptionsParams.Types.PartType), w)));
                        server.SendCmdReq(words[1], words[1] == "GetDescriptions" ? parts : null);
                    }
                    else if (words.Length > 0)
                    {
                        Console.WriteLine("commands: data FILE.csv | cmd NAME [PART ...] | quit");
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            }
        }
    }
}

// Stand-in of the host's executable (MicroStation CONNECT): opens a design file, loads an add-in as the host does,
// runs key-ins through the add-in's commands.xml, saves the design file and prints the active model's elements.
using System;
using System.Linq;
using System.Reflection;
using Bentley.MstnPlatformNET;

namespace MicroStation
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: MicroStation.exe <add-in.dll> <design file> <key-in> [<key-in>...]");
                return 2;
            }
            var session = Session.Instance;
            session.OpenDesignFile(args[1]);
            var status = session.LoadAddIn(Assembly.LoadFrom(args[0]));
            if (status != 0) return status;
            foreach (var keyin in args.Skip(2)) session.Keyin(keyin);
            session.GetActiveDgnFile().Save();
            foreach (var e in session.GetActiveDgnModel().GetGraphicElements())
            {
                var angle = Math.Atan2(e.Rotation[1, 0], e.Rotation[0, 0]) * 180 / Math.PI;
                var items = string.Join(" ", e.ItemInstances.SelectMany(i => i.Values.Select(v => i.ClassName + "." + v.Key + "=" + v.Value)));
                Console.WriteLine("{0} {1} origin=({2}) angle={3:0.##} level={4} {5}", e.ElementType, e.Name, e.Origin, angle, e.Level, items);
            }
            return 0;
        }
    }
}

// The phone stand-in's program: starts the app as a phone would and prints what its first screen shows.
using System;

namespace Phone
{
    static class Program
    {
        static void Main(string[] args)
        {
            Device.Start(args.Length > 0 ? args[0] : "Android");
            Device.Settle();
            Console.Write(Device.Describe(Device.Page));
            foreach (var popup in Device.Popups)
                Console.Write("-- popup --" + Environment.NewLine + Device.Describe(popup));
            Console.WriteLine("Menu: " + string.Join(", ", Device.Menu()));
        }
    }
}

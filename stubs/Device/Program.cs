// The phone's console: stands in for a user at an Android device. `dotnet run --project stubs/Device
// -- <app> [--data DIR]` starts the app (Phone.cs), prints its screen, and then runs one command a
// line from standard input, printing the screen after each.
using System;

namespace Device
{
    static class Program
    {
        static int Main(string[] args)
        {
            string app = null, data = null;
            for (var i = 0; i < args.Length; i++)
            {
                if (args[i] == "--data" && i + 1 < args.Length)
                {
                    data = args[++i];
                }
                else
                {
                    app = args[i];
                }
            }

            Phone phone;
            try
            {
                phone = Phone.Start(app, data);
            }
            catch (ArgumentException ex)
            {
                Console.Error.WriteLine(ex.Message);
                Console.Error.WriteLine("usage: Device <" + string.Join("|", Phone.Heads.Keys) + "> [--data DIR]");
                return 2;
            }

            Console.WriteLine(phone.Screen());
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length == 0)
                {
                    continue;
                }

                try
                {
                    phone.Send(line);
                }
                catch (ArgumentException ex)
                {
                    Console.WriteLine("? " + ex.Message);
                    continue;
                }
                catch (Exception ex)
                {
                    // The app failed in a lifecycle call; the phone reports it and goes on.
                    Console.Error.WriteLine("Unhandled exception in the app: " + ex);
                }

                if (line.Trim() == "quit")
                {
                    break;
                }

                Console.WriteLine(phone.Screen());
            }

            phone.Dispose();
            return 0;
        }
    }
}

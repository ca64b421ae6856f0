// The Device's console: starts the app, prints its screen and takes one command a line.
using System;

namespace Device
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var host = new Host();
            int shown = 0;
            Action print = () =>
            {
                for (; shown < host.Log.Count; shown++) Console.WriteLine(host.Log[shown]);
            };
            host.AskUser = message =>
            {
                print();
                Console.Write("ok or cancel? ");
                var answer = Console.ReadLine();
                return answer == null || !answer.Trim().Equals("cancel", StringComparison.OrdinalIgnoreCase);
            };
            host.Start();
            print();
            Console.WriteLine(host.Screen());
            Console.WriteLine("--");
            string line;
            while (!host.Ended && (line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length == 0) continue;
                string screen;
                try { screen = host.Do(line); }
                catch (Exception ex) { screen = "(" + ex.Message + ")"; Console.Error.WriteLine(ex); }
                print();
                Console.WriteLine(screen);
                Console.WriteLine("--");
            }
            if (!host.Ended) host.Quit();
            // The app's process ends with the app, whatever threads it still has, as on the phone.
            Environment.Exit(0);
            return 0;
        }
    }
}

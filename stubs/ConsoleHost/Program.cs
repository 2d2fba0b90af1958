// The start of Spicy on this machine: the console host stands in for the phone. It shows the
// current screen, then reads one command a line until "quit" or the end of input.
using System;

namespace ConsoleHost
{
    public static class Program
    {
        public static void Main()
        {
            using var host = new PhoneHost();
            Console.WriteLine(host.Start());
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                if (line.Trim().Length == 0) continue;
                Console.WriteLine("> " + line.Trim());
                Console.WriteLine(host.Execute(line));
            }
        }
    }
}

// The start: one client peer on the "Client" scene, then the console's commands, one a line, from standard input.
using System;

namespace Example
{
    public static class Program
    {
        public static void Main()
        {
            var host = new Host();
            Console.WriteLine("Commands: click NAME, type NAME TEXT, slide NAME VALUE, pick NAME INDEX, key KEY [SECONDS], mouse BUTTON [SECONDS], axis NAME VALUE [SECONDS], touch NAME [SECONDS], wait SECONDS, screen, client N [touch], lang ru|en, master on|off, quit");
            string line;
            while ((line = Console.ReadLine()) != null && host.Execute(line)) { }
        }
    }
}

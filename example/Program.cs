using System;

// Starts the game at MainMenu, or at the scene named on the command line, and plays typed lines.
var host = new Host(Console.Out);
host.Start(args.Length > 0 ? args[0] : "MainMenu");
string line;
while ((line = Console.ReadLine()) != null)
{
    if (!host.Run(line)) return;
}
host.Quit();

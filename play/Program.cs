// The console start: builds the scene, then reads commands (show, click PATH, tap PATH, type PATH
// TEXT, touch NAME, key NAME, network on|off, wait SECONDS, quit) from standard input and prints
// the screen after each.
using System;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        var host = new Host();
        Console.WriteLine(host.Start());
        string line;
        while (!Loop.Quit && (line = Console.ReadLine()) != null)
        {
            if (line.Trim() != "") Console.WriteLine(host.Run(line.Trim()));
        }
        return 0;
    }
}

// Starts the game (optionally with a PlayerPrefs file, so that a second start sees the first one's
// progress) and reads one command a line from standard input.
using System;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        // UTF-8 output keeps non-ASCII label text intact on the console.
        Console.OutputEncoding = System.Text.Encoding.UTF8;
        // The optional first argument is the PlayerPrefs file, so a second start can see the
        // progress of the first.
        Scene.Load(args.Length > 0 ? args[0] : null);
        // One Player.Run step happens before the ready line, so the first command sees the scene
        // after that step.
        Player.Run(1);
        Console.WriteLine("ready: tap PATH | key NAME | drag PATH DX | wait SECONDS | show [PATH] | pause | resume | quit");
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // Blank lines are skipped without output.
            if (line.Trim() == "")
            {
                continue;
            }
            string output = Commands.Run(line);
            if (output != "")
            {
                Console.WriteLine(output);
            }
            // The loop ends after quit's output has been printed, or at end of input.
            if (line.Trim().Split(' ')[0] == "quit")
            {
                break;
            }
        }
    }
}

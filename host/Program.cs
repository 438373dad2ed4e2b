using System;
using System.IO;

// The start: dotnet run --project host -- <saves folder> [scene to open first] [--resave]
// Reads one command a line from standard input until it ends; "help" lists them.
public static class Program
{
    public static int Main(string[] _args)
    {
        if (_args.Length == 0)
        {
            Console.Error.WriteLine("usage: host <saves folder> [scene to open first] [--resave]");
            return 2;
        }

        bool resave = Array.IndexOf(_args, "--resave") >= 0;
        string firstScene = _args.Length > 1 && _args[1] != "--resave" ? _args[1] : null;
        Directory.CreateDirectory(_args[0]);

        var game = new GameHost(Path.GetFullPath(_args[0]), resave);
        game.Boot(firstScene);
        Console.WriteLine("ready");

        string line;
        while ((line = Console.ReadLine()) != null && !game.quit)
        {
            string output = game.Run(line);
            if (output.Length > 0) Console.Write(output);
        }
        return 0;
    }
}

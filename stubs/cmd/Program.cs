// Stand-in for cmd.exe's "/c <command line>": the program named first is looked up as cmd looks it
// up (the current folder, then each PATH folder, with the extensions of PATHEXT), run with the rest
// of the line as its arguments, and its output and exit code passed on.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Cmd
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2 || !args[0].Equals("/c", StringComparison.OrdinalIgnoreCase))
            {
                Console.Error.WriteLine("usage: cmd /c <command line>");
                return 1;
            }
            string program = Resolve(args[1]);
            if (program == null)
            {
                Console.WriteLine($"'{args[1]}' is not recognized as an internal or external command, operable program or batch file.");
                return 9009;
            }
            ProcessStartInfo start = new ProcessStartInfo(program, string.Join(" ", args.Skip(2)))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (Process process = Process.Start(start))
            {
                Console.Write(process.StandardOutput.ReadToEnd());
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        private static string Resolve(string name)
        {
            string[] extensions = (Environment.GetEnvironmentVariable("PATHEXT") ?? ".COM;.EXE;.BAT;.CMD").Split(';');
            string[] folders = new[] { Environment.CurrentDirectory }
                .Concat((Environment.GetEnvironmentVariable("PATH") ?? string.Empty).Split(Path.PathSeparator)).ToArray();
            foreach (string folder in folders.Where(f => f.Length > 0))
            {
                foreach (string extension in Path.HasExtension(name) ? new[] { string.Empty } : extensions)
                {
                    string candidate = Path.Combine(folder, name + extension.ToLowerInvariant());
                    if (File.Exists(candidate))
                    {
                        return candidate;
                    }
                }
            }
            return null;
        }
    }
}

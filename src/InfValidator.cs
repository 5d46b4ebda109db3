/*
 * Runs the external InfValidator.exe on a directory and reports whether it exited with code 0,
 * together with every line it wrote to standard output. The universal-only flag follows the quoted
 * directory as a second argument, "True" or "False".
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Microsoft.UniversalStore.HardwareWorkflow.InfReader
{
    public sealed class InfValidator
    {
        public InfValidator(bool universalOnly)
        {
            UniversalOnly = universalOnly;
        }

        private bool UniversalOnly { get; set; }

        public async Task<Tuple<bool, IEnumerable<string>>> ValidateAsync(string directory)
        {
            if (String.IsNullOrWhiteSpace(directory)) { throw new ArgumentNullException("directory"); }

            using var process = new Process
            {
                StartInfo =
                {
                    FileName = "InfValidator.exe",
                    Arguments = QuoteArgument(directory) + " " + UniversalOnly.ToString(),
                    UseShellExecute = false,
                    RedirectStandardOutput = true
                }
            };

            process.Start();

            var notes = new List<string>();

            // All output is read before WaitForExit so the child cannot block on a full stdout
            // pipe.
            while (!process.StandardOutput.EndOfStream)
            {
                notes.Add(await process.StandardOutput.ReadLineAsync());
            }

            process.WaitForExit();

            return Tuple.Create(process.ExitCode == 0, notes.AsEnumerable());

        }

        /// <summary>
        /// Quotes for Windows argument parsing: backslashes stay literal except before a quote,
        /// where they are doubled and one more escapes the quote, and trailing ones are doubled
        /// before the closing quote; e.g. C:\dir\ becomes "C:\dir\\" and a"b becomes "a\"b".
        /// </summary>
        private static string QuoteArgument(string argument)
        {
            var builder = new StringBuilder("\"");
            var backslashes = 0;

            foreach (var c in argument)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }

                builder.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
                builder.Append(c);
                backslashes = 0;
            }

            builder.Append('\\', backslashes * 2).Append('"');
            return builder.ToString();
        }
    }
}

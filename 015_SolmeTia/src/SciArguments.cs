using System;
using System.Collections.Generic;

namespace SolmeTia
{
    /// <summary>
    /// The launch switches of the process's command line: "-name value" (also "--name value" or
    /// "/name value"), or "-name=value" / "/name:value" in one argument. The argument after a
    /// switch is always its value, so a value may itself start with "-" or "/". Names are not case
    /// sensitive; a value holding spaces is quoted. A switch that is not given reads as null.
    /// </summary>
    public class SciArguments
    {
        private Dictionary<string, string> parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public SciArguments()
        {
            string[] args = Environment.GetCommandLineArgs();
            for (int i = 1; i < args.Length; i++)
            {
                string name = args[i].TrimStart('-', '/');
                if (name.Length == args[i].Length || name.Length == 0)
                {
                    continue;
                }
                int sep = name.IndexOfAny(new char[] { '=', ':' });
                if (sep > 0)
                {
                    parameters[name.Substring(0, sep)] = name.Substring(sep + 1);
                }
                else
                {
                    parameters[name] = (i + 1 < args.Length) ? args[++i] : string.Empty;
                }
            }
        }

        public string this[string param]
        {
            get
            {
                string value;
                return parameters.TryGetValue(param, out value) ? value : null;
            }
        }
    }
}

using System;
using SyroTec.Common;
using SyroTec.Utils;

namespace MelbeMex.CommandLines
{
    /// <summary>
    /// Reads the whole command line (one argument): the command, then ';'-separated options
    /// "key=value" (user, pass, host, port, owner, accession, studykey, mrn; keys ignore case) and
    /// the switch "notitleoption", e.g.
    /// "launchstudy;user=jdoe;pass=secret;host=pacs1;port=104;owner=OWN;accession=A123".
    /// A command line that is neither a command word nor holds a ';' arrives encrypted; it is
    /// decrypted by the server library, and a failure there is a decrypterror. An unknown command,
    /// key or switch, or a key the command does not take, is an unknownoption; an empty command or
    /// key, or a port that is no number, is a parseexception. On an error activeModule stays null
    /// and activeCommand carries the error's name.
    /// </summary>
    public class CommandLineFactory
    {
        public CommandParseErrors commandErrors { get; private set; }

        public CommandModule activeCommand { get; private set; }

        public CommandSwitch activeSwitch { get; private set; }

        public ICommandModule activeModule { get; private set; }

        public CommandLineFactory(string commandLine)
        {
            try
            {
                string text = (commandLine ?? string.Empty).Trim();
                CommandModule module;
                if (text.Length > 0 && text.IndexOf(';') < 0 && !TryGetName(text, out module))
                {
                    text = Decrypt(text);
                    if (text == null)
                    {
                        SetError(CommandParseErrors.decrypterror);
                        return;
                    }
                }
                Parse(text);
            }
            catch (Exception)
            {
                SetError(CommandParseErrors.parseexception);
            }
        }

        private void Parse(string text)
        {
            string[] tokens = text.Split(';');
            string name = tokens[0].Trim();
            if (name.Length == 0)
            {
                SetError(CommandParseErrors.parseexception);
                return;
            }
            CommandModule module;
            ICommandModule cm = TryGetName(name, out module) ? CreateModule(module) : null;
            if (cm == null)
            {
                SetError(CommandParseErrors.unknownoption);
                return;
            }
            CommandSwitch sw = CommandSwitch.none;
            for (int i = 1; i < tokens.Length; i++)
            {
                string token = tokens[i].Trim();
                if (token.Length == 0)
                    continue;
                int pos = token.IndexOf('=');
                if (pos == 0)
                {
                    SetError(CommandParseErrors.parseexception);
                    return;
                }
                if (pos < 0)
                {
                    if (!TryGetName(token, out sw) || sw == CommandSwitch.none)
                    {
                        SetError(CommandParseErrors.unknownoption);
                        return;
                    }
                    continue;
                }
                if (!SetOption(cm, token.Substring(0, pos).Trim().ToLowerInvariant(), token.Substring(pos + 1).Trim()))
                {
                    SetError(CommandParseErrors.unknownoption);
                    return;
                }
            }
            activeCommand = module;
            activeSwitch = sw;
            activeModule = cm;
        }

        /// <summary>
        /// The module of each command; none and the error names are no commands.
        /// </summary>
        private static ICommandModule CreateModule(CommandModule module)
        {
            switch (module)
            {
            case CommandModule.launchstudy:
            case CommandModule.reportandminimize:
                return new StudyCommandModule(true);
            case CommandModule.report:
                return new StudyCommandModule(false);
            case CommandModule.list:
            case CommandModule.listandminimize:
                return new ListCommandModule();
            case CommandModule.makemedia:
            case CommandModule.managestudy:
            case CommandModule.addfile:
                return new StudyKeyCommandModule();
            case CommandModule.logoff:
            case CommandModule.minimize:
            case CommandModule.restore:
            case CommandModule.closestudy:
                return new DashboardCommandModule();
            }
            return null;
        }

        /// <summary>
        /// False for a key the command does not take. A port that is no number throws.
        /// </summary>
        private static bool SetOption(ICommandModule cm, string key, string value)
        {
            switch (key)
            {
            case "user":
                if (!cm.supportsUser()) return false;
                cm.setUser(value);
                return true;
            case "pass":
                if (!cm.supportsPassword()) return false;
                cm.setPass(value);
                return true;
            case "host":
                if (!cm.supportsHost()) return false;
                cm.setHost(value);
                return true;
            case "port":
                if (!cm.supportsPort()) return false;
                cm.setPort(int.Parse(value));
                return true;
            case "owner":
                if (!cm.supportsOwner()) return false;
                cm.setOwner(value);
                return true;
            case "accession":
                if (!cm.supportsAccession()) return false;
                cm.setAccession(value);
                return true;
            case "studykey":
                if (!cm.supportsStudyKey()) return false;
                cm.setStudyKey(value);
                return true;
            case "mrn":
                if (!cm.supportsMRN()) return false;
                cm.setMRN(value);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The enum value named by the word, ignoring case (a number names none).
        /// </summary>
        private static bool TryGetName<T>(string word, out T value) where T : struct
        {
            foreach (string name in Enum.GetNames(typeof(T)))
            {
                if (name.Equals(word, StringComparison.OrdinalIgnoreCase))
                {
                    value = (T)Enum.Parse(typeof(T), name);
                    return true;
                }
            }
            value = default(T);
            return false;
        }

        /// <summary>
        /// The plain text of an encrypted command line, or null when the server library cannot
        /// decrypt it.
        /// </summary>
        private static string Decrypt(string encrypted)
        {
            try
            {
                byte[] output = new byte[encrypted.Length + 260];
                JalmetixQRC.ExternFunctions.pqr_DecryptString(encrypted, output);
                string text = Functions.ConvertBytesToString(output).Trim();
                return text.Length == 0 ? null : text;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private void SetError(CommandParseErrors error)
        {
            commandErrors = error;
            activeCommand = (CommandModule)Enum.Parse(typeof(CommandModule), error.ToString());
            activeSwitch = CommandSwitch.none;
            activeModule = null;
        }
    }
}

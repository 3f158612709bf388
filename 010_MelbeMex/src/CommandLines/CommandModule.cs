/*
 * Defines enumerations for the command-line modules, switches and parse error outcomes.
 */
namespace MelbeMex.CommandLines
{
    public enum CommandModule
    {
        /// <summary>
        /// This is the zero value, so an unset CommandModule defaults to none.
        /// </summary>
        none,
        launchstudy,
        reportandminimize,
        report,
        makemedia,
        managestudy,
        addfile,
        logoff,
        minimize,
        restore,
        listandminimize,
        closestudy,
        list,
        /// <summary>
        /// These three reuse the CommandParseErrors member names.
        /// </summary>
        decrypterror,
        unknownoption,
        parseexception
    }
    public enum CommandSwitch
    {
        none,
        notitleoption
    }
    public enum CommandParseErrors
    {
        noerrors,
        decrypterror,
        unknownoption,
        parseexception
    }
}

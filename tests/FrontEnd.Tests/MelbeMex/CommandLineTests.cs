/*
 * Feeds command lines to CommandLineFactory and checks what it derives: the parse error state, the
 * chosen command, the trailing switch, and a module whose getters return the parsed values. A
 * successful parse leaves an active module. That module's checksForRunning result says whether the
 * command goes to a dashboard that is already running. A failed parse leaves no module and shows
 * the error both in commandErrors and, by name, in activeCommand.
 */
using MelbeMex.CommandLines;
using Xunit;

namespace FrontEnd.Tests.MelbeMex
{
    // App (a WPF Application) forwards commands by mailslot and MainWindow names new server sections;
    // both are WPF types Mono can't load, so only the command-line parsing they start from is tested.
    public class CommandLineTests
    {
        [Fact]
        public void LaunchStudyLineGivesModuleCommandSwitchAndValues()
        {
            // The command and key names are matched without regard to case. Surrounding spaces and
            // an empty field between two ';' are tolerated. A value keeps everything after its
            // key's first '=', so pass reads back as 'a=b'. PORT comes back as the int 104.
            CommandLineFactory clf = new CommandLineFactory(" LaunchStudy;user=jdoe;pass=a=b;host=pacs1;PORT=104;owner=OWN;accession=A12;;notitleoption ");

            Assert.Equal(CommandParseErrors.noerrors, clf.commandErrors);
            Assert.Equal(CommandModule.launchstudy, clf.activeCommand);
            Assert.Equal(CommandSwitch.notitleoption, clf.activeSwitch);
            ICommandModule m = clf.activeModule;
            Assert.Equal(new object[] { "jdoe", "a=b", "pacs1", 104, "OWN", "A12", true },
                new object[] { m.getUser(), m.getPass(), m.getHost(), m.getPort(), m.getOwner(), m.getAccession(), m.checksForRunning() });
        }

        /// <summary>
        /// Of these four commands, only listandminimize and logoff report that they check for a
        /// running dashboard. A line with no switch leaves activeSwitch at none.
        /// </summary>
        [Theory]
        [InlineData("report;studykey=7", CommandModule.report, false)]
        [InlineData("listandminimize;owner=O;mrn=sciblank", CommandModule.listandminimize, true)]
        [InlineData("makemedia;studykey=7", CommandModule.makemedia, false)]
        [InlineData("logoff;user=u;host=h", CommandModule.logoff, true)]
        public void EachCommandForwardsToARunningDashboardOrNot(string line, CommandModule command, bool forwards)
        {
            CommandLineFactory clf = new CommandLineFactory(line);

            Assert.Equal(command, clf.activeCommand);
            Assert.Equal(CommandSwitch.none, clf.activeSwitch);
            Assert.Equal(forwards, clf.activeModule.checksForRunning());
        }

        /// <summary>
        /// openstudy and makemedia reject keys they do not take. A non-numeric port and an empty
        /// key both end in a parse exception rather than an unknown option.
        /// </summary>
        [Theory]
        [InlineData("openstudy;user=u", CommandParseErrors.unknownoption)]
        [InlineData("makemedia;accession=A12", CommandParseErrors.unknownoption)]
        [InlineData("launchstudy;port=104a", CommandParseErrors.parseexception)]
        [InlineData("launchstudy;=x", CommandParseErrors.parseexception)]
        // Neither a command nor ';': read as encrypted; the server library that decrypts is absent here.
        [InlineData("Q2lwaGVyVGV4dA", CommandParseErrors.decrypterror)]
        public void EachParseErrorLeavesNoModule(string line, CommandParseErrors error)
        {
            CommandLineFactory clf = new CommandLineFactory(line);

            Assert.Equal(error, clf.commandErrors);
            Assert.Equal(error.ToString(), clf.activeCommand.ToString());
            Assert.Null(clf.activeModule);
        }
    }
}

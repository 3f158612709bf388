using System;

namespace MelbeMex.CommandLines
{
    /// <summary>
    /// launchstudy, report, reportandminimize: one study, by owner and accession or by study key.
    /// </summary>
    public class StudyCommandModule : CommandModuleBase
    {
        public StudyCommandModule(Boolean checkRunning) : base(checkRunning) { }

        public override Boolean supportsOwner() { return true; }
        public override Boolean supportsAccession() { return true; }
        public override Boolean supportsStudyKey() { return true; }
    }
}

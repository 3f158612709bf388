using System;

namespace MelbeMex.CommandLines
{
    /// <summary>
    /// makemedia, managestudy, addfile: one study by its study key, in a process of its own.
    /// </summary>
    public class StudyKeyCommandModule : CommandModuleBase
    {
        public StudyKeyCommandModule() : base(false) { }

        public override Boolean supportsStudyKey() { return true; }
    }
}

using System;

namespace MelbeMex.CommandLines
{
    /// <summary>
    /// list, listandminimize: the studies of a patient, by MRN (with its owner).
    /// </summary>
    public class ListCommandModule : CommandModuleBase
    {
        public ListCommandModule() : base(true) { }

        public override Boolean supportsOwner() { return true; }
        public override Boolean supportsMRN() { return true; }
    }
}

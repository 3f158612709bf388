namespace SRExchange {

    public class CopyPriorsUtils {

        private SrExchange srX;

        /// <summary>
        /// All reads and writes through this instance go to the current report passed in here; the
        /// prior is supplied per call.
        /// </summary>
        internal CopyPriorsUtils(SrExchange srXCurrent) {
            srX = srXCurrent;
        }

        /// <summary>
        /// write a section from anotherSrX's .ini into this .ini
        /// this is used to copy a section of XML prior instructions
        /// </summary>
        /// <param name="sectionName"></param>
        /// <param name="srXPrior"></param>
        public void AddSection(string sectionName, SrExchange srXPrior) {

            // write section to this .ini
            srX.iniFile.AddSection(sectionName);
            // write all the values from the other file
            foreach (string item in srXPrior.iniFile.GetRawSection(sectionName)) {
                // Each raw item must contain '=', or IndexOf returns -1 and Substring throws; the
                // split is at the first '=', so "a=b=c" gives key "a" and value "b=c".
                string key = item.Substring(0, item.IndexOf('='));
                string value = item.Substring(item.IndexOf('=') + 1);
                // WriteValue takes the key before the section name.
                srX.iniFile.WriteValue(key, sectionName, value);
            }
            
        }

        /// <summary>
        /// remove a section from the .ini
        /// </summary>
        /// <param name="sectionName"></param>
        public void RemoveSection(string sectionName) {

            // remove section from this .ini
            srX.iniFile.RemoveSection(sectionName);
        }

        /// <summary>
        /// write a simple value from anotherSrX file into the current 
        /// </summary>
        /// <param name="setting">name of MARKS section value to write e.g. "MarkImage",
        ///                       eventually should support write of any simple scalar setting 
        ///                       or copy settings where the value is a list
        /// </param>
        /// <param name="srXPrior">prior to copy from</param> 
        public void WriteSetting(string setting, SrExchange srXPrior) {

            // write the property from the prior out to this
            switch (setting) {
                case "MarkImage":
                    srX.MarkImage = srXPrior.MarkImage;
                    break;
                case "MarkDescription":
                    srX.MarkDescription = srXPrior.MarkDescription;
                    break;
                // Setting names other than these two are ignored without error, and nothing is
                // written.
                default:
                    break;
            }
        }
   
        /// <summary>
        /// this is a property used to pass on the path to the prior for generating the coretree
        /// eventually this property will determine from which prior to copy images for markup
        /// (e.g. if multiple priors of the same type have been requested e.g. coretree pre AND postdisco
        /// then this needs to be set because otherwise it will never be clear which image to copy into
        /// the mark images)
        /// Cath lab can pass the path of the selected prior to this instance in the selected prior property
        /// so we can figure out which to copy into marks if theres a choice
        /// </summary>
        public string SelectedPriorPath {
            get; set; 
        }


        /// <summary>
        /// write setting directly 
        /// this is the same WriteSetting but writes a direct value (?necessary due to difficulty using srXP vs srX)
        /// </summary>
        /// <param name="setting"></param>
        /// <param name="sValue"></param>
        public void WriteSettingDirect(string setting, string sValue) {
            switch (setting) {
                case "MarkImage":
                    srX.MarkImage = sValue;
                    break;
                case "MarkDescription":
                    srX.MarkDescription = sValue;
                    break;
                default:
                    break;
            }
        }






        // eventually should delete and make more generic, but this works fine too
        public void WriteInternalSetting(string setting, bool newValue) {
            // Only "vascular" is recognised; any other name leaves srX unchanged.
            if (setting == "vascular") {
                srX.vascular = newValue;
            }
        }





        // vascular is included because we want that to update for cm3 vascular studies
        public void InitCorTree(System.Action<string> msgHook = null) {
            // The ini is saved before cortree.Init, so sections and settings copied in earlier are
            // on file when the tree is initialised.
            srX.iniFile.Save("");
            srX.cortree.Init();
            // The vascular flag, set through WriteInternalSetting, picks which set of JPG files is
            // generated.
            if (srX.vascular) {
                srX.cortree.GenerateVascularJPGFiles(true);
            } else {
                srX.cortree.GenerateJPGFiles();
            }
            srX.Save(true, "", false);
        }

        /// <summary>
        /// determine whether the data for copy prior includes a mark image
        /// </summary>
        /// <returns></returns>
        
        public bool HasMarkImage() {

            // Only the presence of the key is checked, not its value.
            return (srX.requestedCopyPrior.ContainsKey("PIMG_MarkImage"));

        }

        /// <summary>
        /// determine whether the data for copy prior includes a coretree image
        /// </summary>
        /// <returns></returns>
        public bool HasCoreTreeImage() {
            // True if either the pre or the post coronary tree image was requested.
            return (srX.requestedCopyPrior.ContainsKey("PIMG_Coronary_Tree_Pre") || srX.requestedCopyPrior.ContainsKey("PIMG_Coronary_Tree_Post"));
        }

    }
}

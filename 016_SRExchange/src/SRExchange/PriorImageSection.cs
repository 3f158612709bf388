/*
 * Maps a prior-image section name onto a pimagetype value and reports that the section does not
 * support to-do items.
 */
using System.Windows;
using System.Windows.Controls;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace SRExchange
{
    public class PriorImageSection : RptSection
    {
        public pimagetype myType;
        public enum pimagetype
        {
            markimage,
            cortreepre,
            cortreepost,
            unknown
        };

        /// <summary>
        /// The three names are matched exactly and case-sensitively. Any other name leaves myType
        /// at its field default, markimage, rather than unknown.
        /// </summary>
        public PriorImageSection(SrExchange srx, string sectionIn, bool opt, bool selected_in, string entryValue) : base(srx, SectType.priorimage, sectionIn, opt)
        {
            if (sectionIn == "PIMG_MarkImage")
            {
                myType = pimagetype.markimage;
            }
            else if (sectionIn == "Coronary_Tree_Pre")
            {
                myType = pimagetype.cortreepre;
            }
            else if (sectionIn == "Coronary_Tree_Post")
            {
                myType = pimagetype.cortreepost;
            }
        }

        public override bool SupportsToDo()
        {
            return false;
        }
    }
}

/*
 * Copies OB ultrasound results from a ZTable.OB record into this SrExchange's patient fields and
 * into the report entries of up to three measurement groups, one per fetus lettered A, B and C.
 * InitOBFields first updates scalar state such as height, weight, staff names, dates and
 * plurality. If mainOB is set, it then finds the measurement groups in rptGroups order and
 * overwrites entries in each, finding them by their menuString. For each group it passes the OB2
 * sub-record to InitOB2Fields and, unless in designer mode or with OB calculation turned off,
 * fills ratio entries through SetOBPercentRatioFields, which reads ZTable.OB fields by reflection.
 * GetOB2Field builds a ZTable.OB2 field name from a report label, a fetus letter and GA/percent
 * flags, and returns the matching FieldInfo.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace SRExchange
{
    public partial class SrExchange : IDisposable
    {
        /// <summary>
        /// Traverse the ultrasound results that came back from WebIdentity, 
        /// and store it in the OB, so that QPanel logic can use the OB when got new data from uaDB.
        /// </summary>
        /// <param name="ob_in">The data comes back from uaDB REST webService (WebIdentity). </param>
        public void InitOBFields(ZTable.OB ob_in)
        {
            // Height and weight are taken only as a pair; if either is missing, both keep their
            // old values and the unit flag stays as it was. When they are taken, isUnitInImperial
            // is forced to false so the new values are treated as metric.
            if (ob_in.HeightCm.HasValue && ob_in.WeightKg.HasValue) {
                patientHeight = ob_in.HeightCm.Value;
                patientWeight = ob_in.WeightKg.Value;
                isUnitInImperial = false;
            }

            // if ob_in has ordering doc, physician, etc.
            if (!String.IsNullOrEmpty(ob_in.OrderingPhys)) {
                // A null or empty name in the source never clears a physician or technician
                // already held; only a non-empty value replaces it.
                orderPhys = ob_in.OrderingPhys;
            }
            if (!String.IsNullOrEmpty(ob_in.Tech)) {
                technician = ob_in.Tech;
            }

            // replace the LMP CD EDD etc
            if (ob_in.LMP.HasValue) {
                // Each date or GA field is replaced only when the source has a value, so a missing
                // LMP, CD, EDD or GA keeps what was there. The nullable itself is assigned, not
                // its Value.
                LMP = ob_in.LMP;
            }
            if (ob_in.CD.HasValue) {
                CD = ob_in.CD;
            }
            if (ob_in.EDDbyModality.HasValue) {
                EDDbyModality = ob_in.EDDbyModality;
            }
            if (ob_in.GAbyModality.HasValue) {
                GAbyModality = ob_in.GAbyModality;
            }

            // A positive count is applied unless the user has overridden plurality. Zero is
            // treated as one fetus, and 1 is also written back into ob_in, so later readers of the
            // same record see 1. A negative count changes nothing. For example, Plurality 2 with
            // no override sets plurality to 2; Plurality 0 sets both plurality and ob_in.Plurality
            // to 1.
            if (ob_in.Plurality > 0) {
                // once it is modified manually, it will stay.
                if (!pluralityUserOverride) {
                    plurality = ob_in.Plurality;
                }
            } else if (ob_in.Plurality == 0) {
                plurality = ob_in.Plurality = 1;
            }

            // Returning here skips every report-entry update, but the scalar fields above have
            // already been changed by this point.
            if (mainOB == null) //mainOB is null when called from DicomSRObserer
                return;

            // groupOBs is a deferred query, so each Count() and ElementAt() below walks rptGroups
            // again. The first, second and third measurement sections in rptGroups order are
            // treated as fetus A, B and C; a fourth or later measurement group is left untouched.
            IEnumerable<RptGroup> groupOBs = mainOB.rptGroups.Where(g => (g.secType == RptSection.SectType.measurment));
            // Group A is handled when at least one measurement group exists. The B and C blocks
            // repeat these steps with the _B and _C fields of ob_in and differ only in the group
            // index and letter.
            if (groupOBs.Count() >= 1) {
                // retrieve group A ob measurements 
                RptGroup groupOBA = groupOBs.ElementAt(0);
                // The entry list is fetched once per group and searched with FirstOrDefault. Only
                // the first entry with a given menuString is updated, and a label absent from the
                // group simply skips that measurement.
                List<RptEntry> groupOBA_entries = groupOBA.rptAllEntries();
                RptEntry rptEntryGAbyUS = groupOBA_entries.FirstOrDefault(e => e.menuString == "GA by US");
                // GA by US is cleared here and given a value only near the end of the block, after
                // the biometry entries. If GAbyUS_A is null it stays null rather than keeping an
                // earlier value.
                if (rptEntryGAbyUS != null) {
                    rptEntryGAbyUS.GAdays = null;
                }
                RptEntry rptEntry = groupOBA_entries.FirstOrDefault(e => e.menuString == "Fetal HR");
                if (rptEntry != null) {
                    // Heart rate carries only an input value. A missing HR_A clears the entry to
                    // null, and ToString formats the number with the current culture.
                    rptEntry.inputValue = ob_in.HR_A.HasValue ? ob_in.HR_A.Value.ToString() : null;
                }
                rptEntry = groupOBA_entries.FirstOrDefault(e => e.menuString == "CRL");
                if (rptEntry != null) {
                    // GAdays and percentile are cleared before the input value is written, then
                    // refilled only when ob_in has them, so nothing from an earlier call survives.
                    // For example, CRL_A 45.2 with CRL_GA_A 80 and no CRL_Percent_A gives input
                    // "45.2" (under a culture using a dot), GAdays 80 and percentile null.
                    rptEntry.GAdays = null;
                    rptEntry.percentile = null;
                    rptEntry.inputValue = ob_in.CRL_A.HasValue ? ob_in.CRL_A.Value.ToString() : null;
                    if (ob_in.CRL_GA_A.HasValue) {
                        rptEntry.GAdays = ob_in.CRL_GA_A.Value;
                    }
                    if (ob_in.CRL_Percent_A.HasValue) {
                        rptEntry.percentile = ob_in.CRL_Percent_A.Value;
                    }
                }
                // BPD, HC, AC, FL, HL and TL follow the same clear-then-fill steps as CRL, each
                // with its own _A measurement, GA and percent fields.
                rptEntry = groupOBA_entries.FirstOrDefault(e => e.menuString == "BPD");
                if (rptEntry != null) {
                    rptEntry.GAdays = null;
                    rptEntry.percentile = null;
                    rptEntry.inputValue = ob_in.BPD_A.HasValue ? ob_in.BPD_A.Value.ToString() : null;
                    if (ob_in.BPD_GA_A.HasValue) {
                        rptEntry.GAdays = ob_in.BPD_GA_A.Value;
                    }
                    if (ob_in.BPD_Percent_A.HasValue) {
                        rptEntry.percentile = ob_in.BPD_Percent_A.Value;
                    }
                }
                rptEntry = groupOBA_entries.FirstOrDefault(e => e.menuString == "HC");
                if (rptEntry != null) {
                    rptEntry.GAdays = null;
                    rptEntry.percentile = null;
                    rptEntry.inputValue = ob_in.HC_A.HasValue ? ob_in.HC_A.Value.ToString() : null;
                    if (ob_in.HC_GA_A.HasValue) {
                        rptEntry.GAdays = ob_in.HC_GA_A.Value;
                    }
                    if (ob_in.HC_Percent_A.HasValue) {
                        rptEntry.percentile = ob_in.HC_Percent_A.Value;
                    }
                }
                rptEntry = groupOBA_entries.FirstOrDefault(e => e.menuString == "AC");
                if (rptEntry != null) {
                    rptEntry.GAdays = null;
                    rptEntry.percentile = null;
                    rptEntry.inputValue = ob_in.AC_A.HasValue ? ob_in.AC_A.Value.ToString() : null;
                    if (ob_in.AC_GA_A.HasValue) {
                        rptEntry.GAdays = ob_in.AC_GA_A.Value;
                    }
                    if (ob_in.AC_Percent_A.HasValue) {
                        rptEntry.percentile = ob_in.AC_Percent_A.Value;
                    }
                }
                rptEntry = groupOBA_entries.FirstOrDefault(e => e.menuString == "FL");
                if (rptEntry != null) {
                    rptEntry.GAdays = null;
                    rptEntry.percentile = null;
                    rptEntry.inputValue = ob_in.FL_A.HasValue ? ob_in.FL_A.Value.ToString() : null;
                    if (ob_in.FL_GA_A.HasValue) {
                        rptEntry.GAdays = ob_in.FL_GA_A.Value;
                    }
                    if (ob_in.FL_Percent_A.HasValue) {
                        rptEntry.percentile = ob_in.FL_Percent_A.Value;
                    }
                }
                rptEntry = groupOBA_entries.FirstOrDefault(e => e.menuString == "HL");
                if (rptEntry != null) {
                    rptEntry.GAdays = null;
                    rptEntry.percentile = null;
                    rptEntry.inputValue = ob_in.HL_A.HasValue ? ob_in.HL_A.Value.ToString() : null;
                    if (ob_in.HL_GA_A.HasValue) {
                        rptEntry.GAdays = ob_in.HL_GA_A.Value;
                    }
                    if (ob_in.HL_Percent_A.HasValue) {
                        rptEntry.percentile = ob_in.HL_Percent_A.Value;
                    }
                }
                rptEntry = groupOBA_entries.FirstOrDefault(e => e.menuString == "TL");
                if (rptEntry != null) {
                    rptEntry.GAdays = null;
                    rptEntry.percentile = null;
                    rptEntry.inputValue = ob_in.TL_A.HasValue ? ob_in.TL_A.Value.ToString() : null;
                    if (ob_in.TL_GA_A.HasValue) {
                        rptEntry.GAdays = ob_in.TL_GA_A.Value;
                    }
                    if (ob_in.TL_Percent_A.HasValue) {
                        rptEntry.percentile = ob_in.TL_Percent_A.Value;
                    }
                }
                rptEntry = groupOBA_entries.FirstOrDefault(e => e.menuString == "OFD");
                if (rptEntry != null) {
                    // OFD carries only an input value; no GA or percentile is read or cleared for
                    // it.
                    rptEntry.inputValue = ob_in.OFD_A.HasValue ? ob_in.OFD_A.Value.ToString() : null;
                }
                rptEntry = groupOBA_entries.FirstOrDefault(e => e.menuString == "EFW");
                if (rptEntry != null) {
                    // EFW gets a percentile but no GA, so its GAdays is neither cleared nor set
                    // here.
                    rptEntry.percentile = null;
                    rptEntry.inputValue = ob_in.EFW_A.HasValue ? ob_in.EFW_A.Value.ToString() : null;
                    if (ob_in.EFW_Percent_A.HasValue) {
                        rptEntry.percentile = ob_in.EFW_Percent_A.Value;
                    }
                }
                if (rptEntryGAbyUS != null && ob_in.GAbyUS_A.HasValue) {
                    rptEntryGAbyUS.GAdays = ob_in.GAbyUS_A.Value;
                }
                rptEntry = groupOBA_entries.FirstOrDefault(e => e.menuString == "EDD by US");
                if (rptEntry != null) {
                    if (ob_in.EDDbyUS_A.HasValue) {
                        // EDD by US is stored as text: two-digit day, abbreviated month name and
                        // four-digit year, joined by hyphens. The month name follows the current
                        // culture. A missing EDD clears the entry.
                        rptEntry.inputValue = ob_in.EDDbyUS_A.Value.ToString("dd-MMM-yyyy");
                    } else {
                        rptEntry.inputValue = null;
                    }
                }
                if (ob_in.ob2 != null) {
                    // The OB2 sub-record is applied to this group with its fetus letter after the
                    // main fields are written, so any entry it also writes ends up with its value.
                    InitOB2Fields(ob_in.ob2, groupOBA, "A");
                }

                // Ratio entries are skipped in designer mode. Otherwise they are filled when
                // enableOBCalculation is unset (null counts as enabled) or true.
                if (!designerMode) {
                    // set OB percent ratio fields
                    if (!enableOBCalculation.HasValue || enableOBCalculation.Value == true) {
                        SetOBPercentRatioFields(ob_in, groupOBA, "A");
                    }
                }
            }

            // Group B repeats the group A steps on the second measurement group with the _B
            // fields. It runs only when two or more measurement groups exist.
            if (groupOBs.Count() >= 2) {
                // retrieve group B ob measurements 
                RptGroup groupOBB = groupOBs.ElementAt(1);
                List<RptEntry> groupOBB_entries = groupOBB.rptAllEntries();
                // As in group A, GA by US for fetus B is cleared first and set only if GAbyUS_B
                // has a value, further down.
                RptEntry rptEntryGAbyUS = groupOBB_entries.FirstOrDefault(e => e.menuString == "GA by US");
                if (rptEntryGAbyUS != null) {
                    rptEntryGAbyUS.GAdays = null;
                }
                RptEntry rptEntry = groupOBB_entries.FirstOrDefault(e => e.menuString == "Fetal HR");
                if (rptEntry != null) {
                    rptEntry.inputValue = ob_in.HR_B.HasValue ? ob_in.HR_B.Value.ToString() : null;
                }
                rptEntry = groupOBB_entries.FirstOrDefault(e => e.menuString == "CRL");
                if (rptEntry != null) {
                    rptEntry.GAdays = null;
                    rptEntry.percentile = null;
                    rptEntry.inputValue = ob_in.CRL_B.HasValue ? ob_in.CRL_B.Value.ToString() : null;
                    if (ob_in.CRL_GA_B.HasValue) {
                        rptEntry.GAdays = ob_in.CRL_GA_B.Value;
                    }
                    if (ob_in.CRL_Percent_B.HasValue) {
                        rptEntry.percentile = ob_in.CRL_Percent_B.Value;
                    }
                }
                rptEntry = groupOBB_entries.FirstOrDefault(e => e.menuString == "BPD");
                if (rptEntry != null) {
                    rptEntry.GAdays = null;
                    rptEntry.percentile = null;
                    rptEntry.inputValue = ob_in.BPD_B.HasValue ? ob_in.BPD_B.Value.ToString() : null;
                    if (ob_in.BPD_GA_B.HasValue) {
                        rptEntry.GAdays = ob_in.BPD_GA_B.Value;
                    }
                    if (ob_in.BPD_Percent_B.HasValue) {
                        rptEntry.percentile = ob_in.BPD_Percent_B.Value;
                    }
                }
                rptEntry = groupOBB_entries.FirstOrDefault(e => e.menuString == "HC");
                if (rptEntry != null) {
                    rptEntry.GAdays = null;
                    rptEntry.percentile = null;
                    rptEntry.inputValue = ob_in.HC_B.HasValue ? ob_in.HC_B.Value.ToString() : null;
                    if (ob_in.HC_GA_B.HasValue) {
                        rptEntry.GAdays = ob_in.HC_GA_B.Value;
                    }
                    if (ob_in.HC_Percent_B.HasValue) {
                        rptEntry.percentile = ob_in.HC_Percent_B.Value;
                    }
                }
                rptEntry = groupOBB_entries.FirstOrDefault(e => e.menuString == "AC");
                if (rptEntry != null) {
                    rptEntry.GAdays = null;
                    rptEntry.percentile = null;
                    rptEntry.inputValue = ob_in.AC_B.HasValue ? ob_in.AC_B.Value.ToString() : null;
                    if (ob_in.AC_GA_B.HasValue) {
                        rptEntry.GAdays = ob_in.AC_GA_B.Value;
                    }
                    if (ob_in.AC_Percent_B.HasValue) {
                        rptEntry.percentile = ob_in.AC_Percent_B.Value;
                    }
                }
                rptEntry = groupOBB_entries.FirstOrDefault(e => e.menuString == "FL");
                if (rptEntry != null) {
                    rptEntry.GAdays = null;
                    rptEntry.percentile = null;
                    rptEntry.inputValue = ob_in.FL_B.HasValue ? ob_in.FL_B.Value.ToString() : null;
                    if (ob_in.FL_GA_B.HasValue) {
                        rptEntry.GAdays = ob_in.FL_GA_B.Value;
                    }
                    if (ob_in.FL_Percent_B.HasValue) {
                        rptEntry.percentile = ob_in.FL_Percent_B.Value;
                    }
                }
                rptEntry = groupOBB_entries.FirstOrDefault(e => e.menuString == "HL");
                if (rptEntry != null) {
                    rptEntry.GAdays = null;
                    rptEntry.percentile = null;
                    rptEntry.inputValue = ob_in.HL_B.HasValue ? ob_in.HL_B.Value.ToString() : null;
                    if (ob_in.HL_GA_B.HasValue) {
                        rptEntry.GAdays = ob_in.HL_GA_B.Value;
                    }
                    if (ob_in.HL_Percent_B.HasValue) {
                        rptEntry.percentile = ob_in.HL_Percent_B.Value;
                    }
                }
                rptEntry = groupOBB_entries.FirstOrDefault(e => e.menuString == "TL");
                if (rptEntry != null) {
                    rptEntry.GAdays = null;
                    rptEntry.percentile = null;
                    rptEntry.inputValue = ob_in.TL_B.HasValue ? ob_in.TL_B.Value.ToString() : null;
                    if (ob_in.TL_GA_B.HasValue) {
                        rptEntry.GAdays = ob_in.TL_GA_B.Value;
                    }
                    if (ob_in.TL_Percent_B.HasValue) {
                        rptEntry.percentile = ob_in.TL_Percent_B.Value;
                    }
                }
                rptEntry = groupOBB_entries.FirstOrDefault(e => e.menuString == "OFD");
                if (rptEntry != null) {
                    rptEntry.inputValue = ob_in.OFD_B.HasValue ? ob_in.OFD_B.Value.ToString() : null;
                }
                rptEntry = groupOBB_entries.FirstOrDefault(e => e.menuString == "EFW");
                if (rptEntry != null) {
                    rptEntry.percentile = null;
                    rptEntry.inputValue = ob_in.EFW_B.HasValue ? ob_in.EFW_B.Value.ToString() : null;
                    if (ob_in.EFW_Percent_B.HasValue) {
                        rptEntry.percentile = ob_in.EFW_Percent_B.Value;
                    }
                }
                if (rptEntryGAbyUS != null && ob_in.GAbyUS_B.HasValue) {
                    rptEntryGAbyUS.GAdays = ob_in.GAbyUS_B.Value;
                }
                rptEntry = groupOBB_entries.FirstOrDefault(e => e.menuString == "EDD by US");
                if (rptEntry != null) {
                    if (ob_in.EDDbyUS_B.HasValue) {
                        rptEntry.inputValue = ob_in.EDDbyUS_B.Value.ToString("dd-MMM-yyyy");
                    } else {
                        rptEntry.inputValue = null;
                    }
                }
                if (ob_in.ob2 != null) {
                    InitOB2Fields(ob_in.ob2, groupOBB, "B");
                }

                if (!designerMode) {
                    // set OB percent ratio fields
                    if (!enableOBCalculation.HasValue || enableOBCalculation.Value == true) {
                        SetOBPercentRatioFields(ob_in, groupOBB, "B");
                    }
                }
            }

            // Group C is the third measurement group and uses the _C fields. It is reached only
            // when three or more measurement groups exist.
            if (groupOBs.Count() >= 3) {
                // retrieve group C ob measurements 
                RptGroup groupOBC = groupOBs.ElementAt(2);
                List<RptEntry> groupOBC_entries = groupOBC.rptAllEntries();
                RptEntry rptEntryGAbyUS = groupOBC_entries.FirstOrDefault(e => e.menuString == "GA by US");
                if (rptEntryGAbyUS != null) {
                    rptEntryGAbyUS.GAdays = null;
                }
                RptEntry rptEntry = groupOBC_entries.FirstOrDefault(e => e.menuString == "Fetal HR");
                if (rptEntry != null) {
                    rptEntry.inputValue = ob_in.HR_C.HasValue ? ob_in.HR_C.Value.ToString() : null;
                }
                rptEntry = groupOBC_entries.FirstOrDefault(e => e.menuString == "CRL");
                if (rptEntry != null) {
                    rptEntry.GAdays = null;
                    rptEntry.percentile = null;
                    rptEntry.inputValue = ob_in.CRL_C.HasValue ? ob_in.CRL_C.Value.ToString() : null;
                    if (ob_in.CRL_GA_C.HasValue) {
                        rptEntry.GAdays = ob_in.CRL_GA_C.Value;
                    }
                    if (ob_in.CRL_Percent_C.HasValue) {
                        rptEntry.percentile = ob_in.CRL_Percent_C.Value;
                    }
                }
                rptEntry = groupOBC_entries.FirstOrDefault(e => e.menuString == "BPD");
                if (rptEntry != null) {
                    rptEntry.GAdays = null;
                    rptEntry.percentile = null;
                    rptEntry.inputValue = ob_in.BPD_C.HasValue ? ob_in.BPD_C.Value.ToString() : null;
                    if (ob_in.BPD_GA_C.HasValue) {
                        rptEntry.GAdays = ob_in.BPD_GA_C.Value;
                    }
                    if (ob_in.BPD_Percent_C.HasValue) {
                        rptEntry.percentile = ob_in.BPD_Percent_C.Value;
                    }
                }
                rptEntry = groupOBC_entries.FirstOrDefault(e => e.menuString == "HC");
                if (rptEntry != null) {
                    rptEntry.GAdays = null;
                    rptEntry.percentile = null;
                    rptEntry.inputValue = ob_in.HC_C.HasValue ? ob_in.HC_C.Value.ToString() : null;
                    if (ob_in.HC_GA_C.HasValue) {
                        rptEntry.GAdays = ob_in.HC_GA_C.Value;
                    }
                    if (ob_in.HC_Percent_C.HasValue) {
                        rptEntry.percentile = ob_in.HC_Percent_C.Value;
                    }
                }
                rptEntry = groupOBC_entries.FirstOrDefault(e => e.menuString == "AC");
                if (rptEntry != null) {
                    rptEntry.GAdays = null;
                    rptEntry.percentile = null;
                    rptEntry.inputValue = ob_in.AC_C.HasValue ? ob_in.AC_C.Value.ToString() : null;
                    if (ob_in.AC_GA_C.HasValue) {
                        rptEntry.GAdays = ob_in.AC_GA_C.Value;
                    }
                    if (ob_in.AC_Percent_C.HasValue) {
                        rptEntry.percentile = ob_in.AC_Percent_C.Value;
                    }
                }
                rptEntry = groupOBC_entries.FirstOrDefault(e => e.menuString == "FL");
                if (rptEntry != null) {
                    rptEntry.GAdays = null;
                    rptEntry.percentile = null;
                    rptEntry.inputValue = ob_in.FL_C.HasValue ? ob_in.FL_C.Value.ToString() : null;
                    if (ob_in.FL_GA_C.HasValue) {
                        rptEntry.GAdays = ob_in.FL_GA_C.Value;
                    }
                    if (ob_in.FL_Percent_C.HasValue) {
                        rptEntry.percentile = ob_in.FL_Percent_C.Value;
                    }
                }
                rptEntry = groupOBC_entries.FirstOrDefault(e => e.menuString == "HL");
                if (rptEntry != null) {
                    rptEntry.GAdays = null;
                    rptEntry.percentile = null;
                    rptEntry.inputValue = ob_in.HL_C.HasValue ? ob_in.HL_C.Value.ToString() : null;
                    if (ob_in.HL_GA_C.HasValue) {
                        rptEntry.GAdays = ob_in.HL_GA_C.Value;
                    }
                    if (ob_in.HL_Percent_C.HasValue) {
                        rptEntry.percentile = ob_in.HL_Percent_C.Value;
                    }
                }
                rptEntry = groupOBC_entries.FirstOrDefault(e => e.menuString == "TL");
                if (rptEntry != null) {
                    rptEntry.GAdays = null;
                    rptEntry.percentile = null;
                    rptEntry.inputValue = ob_in.TL_C.HasValue ? ob_in.TL_C.Value.ToString() : null;
                    if (ob_in.TL_GA_C.HasValue) {
                        rptEntry.GAdays = ob_in.TL_GA_C.Value;
                    }
                    if (ob_in.TL_Percent_C.HasValue) {
                        rptEntry.percentile = ob_in.TL_Percent_C.Value;
                    }
                }
                rptEntry = groupOBC_entries.FirstOrDefault(e => e.menuString == "OFD");
                if (rptEntry != null) {
                    rptEntry.inputValue = ob_in.OFD_C.HasValue ? ob_in.OFD_C.Value.ToString() : null;
                }
                rptEntry = groupOBC_entries.FirstOrDefault(e => e.menuString == "EFW");
                if (rptEntry != null) {
                    rptEntry.percentile = null;
                    rptEntry.inputValue = ob_in.EFW_C.HasValue ? ob_in.EFW_C.Value.ToString() : null;
                    if (ob_in.EFW_Percent_C.HasValue) {
                        rptEntry.percentile = ob_in.EFW_Percent_C.Value;
                    }
                }
                if (rptEntryGAbyUS != null && ob_in.GAbyUS_C.HasValue) {
                    rptEntryGAbyUS.GAdays = ob_in.GAbyUS_C.Value;
                }
                rptEntry = groupOBC_entries.FirstOrDefault(e => e.menuString == "EDD by US");
                if (rptEntry != null) {
                    if (ob_in.EDDbyUS_C.HasValue) {
                        rptEntry.inputValue = ob_in.EDDbyUS_C.Value.ToString("dd-MMM-yyyy");
                    } else {
                        rptEntry.inputValue = null;
                    }
                }
                if (ob_in.ob2 != null) {
                    InitOB2Fields(ob_in.ob2, groupOBC, "C");
                }

                if (!designerMode) {
                    // set OB percent ratio fields
                    if (!enableOBCalculation.HasValue || enableOBCalculation.Value == true) {
                        // The ratio step runs last for each group, after InitOB2Fields, so ratio
                        // labels that the OB2 step might also touch take the ZTable.OB value
                        // whenever that value parses.
                        SetOBPercentRatioFields(ob_in, groupOBC, "C");
                    }
                }
            }
        }

        /// <summary>
        /// this method will set the ratio values of the given fetus from the ZTable.OB fields into the matching report entries
        /// </summary>
        /// <param name="ob_in"></param>
        /// <param name="rptGroup"></param>
        /// <param name="fetus"></param>
        private void SetOBPercentRatioFields(ZTable.OB ob_in, RptGroup rptGroup, string fetus)
        {
            // The public fields of ZTable.OB are read by reflection once and cached in obFields,
            // which later calls share. GetFields returns only public fields, so a property or
            // non-public field with a matching name is not found.
            if (obFields == null) {
                obFields = (typeof(ZTable.OB)).GetFields();
            }
            float percent = 0;
            object value = null;
            // Each pair maps a ZTable.OB field name, built with the fetus letter, to a report
            // entry label. For example, fetus "B" looks up FL_BPD_Ratio_B and writes it to the
            // FL/BPD entry.
            List<Tuple<string, string>> ratios = new List<Tuple<string, string>>();
            ratios.Add(new Tuple<string, string>("FL_BPD_Ratio_" + fetus, "FL/BPD"));
            ratios.Add(new Tuple<string, string>("FL_AC_Ratio_" + fetus, "FL/AC"));
            ratios.Add(new Tuple<string, string>("HC_AC_Ratio_" + fetus, "HC/AC"));
            ratios.Add(new Tuple<string, string>("Cephalic_Index_" + fetus, "Ceph Index"));
            RptEntry rptEntry = null;

            foreach (Tuple<string, string> findField in ratios) {
                IEnumerable<FieldInfo> result = obFields.Where(fld => fld.Name.Equals(findField.Item1));
                // A name with no matching field is skipped, so a fetus letter without ratio fields
                // changes nothing.
                if (result != null && result.Count() > 0) {
                    FieldInfo fieldInfo = result.First();
                    // The group's entries are fetched again for each ratio, and the first entry
                    // with that label is used; an absent label skips the ratio.
                    rptEntry = rptGroup.rptAllEntries().FirstOrDefault(e => e.menuString == findField.Item2);
                    if (fieldInfo != null && rptEntry != null) {
                        value = fieldInfo.GetValue(ob_in);
                        // Unlike the measurement entries, a null field or a value that does not
                        // parse as a float leaves the entry's input unchanged instead of clearing
                        // it. The value goes through ToString and float.TryParse with the current
                        // culture, and the parsed float is what gets stored, e.g. a double 0.7850
                        // becomes "0.785".
                        if (value != null) { // percentage, ratio
                            if (float.TryParse(value.ToString(), out percent)) {
                                rptEntry.inputValue = percent.ToString();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the public ZTable.OB2 field named for a report label, a GA or percent flag and a
        /// fetus letter, or null when no such field exists. The OB2 field list is read by
        /// reflection on first use and cached in ob2Fields.
        /// </summary>
        public FieldInfo GetOB2Field(string sriFieldName, bool isGA, string fetus, bool isPercent = false)
        {
            string findName = sriFieldName;
            // Report labels that differ from the OB2 field stems are renamed: "UL" or "Ul" becomes
            // ULN and "CERE" becomes Cere. Any other label is used as given, case included.
            if (sriFieldName == "UL" || sriFieldName == "Ul") {
                findName = "ULN";
            } else if (sriFieldName == "CERE") {
                findName = "Cere";
            }

            if (ob2Fields == null) {
                ob2Fields = (typeof(ZTable.OB2)).GetFields();
            }
            string findField = "";
            // "EDD by LMP" maps to the single field EddbyLMP, whatever the fetus and flags. Other
            // names take the form stem_[GA_|Percent_]fetus, with isGA winning if both flags are
            // set. For example, ("UL", true, "A") gives ULN_GA_A, ("BPD", false, "B", true) gives
            // BPD_Percent_B, and ("CERE", false, "C") gives Cere_C.
            if (sriFieldName == "EDD by LMP") {
                findField = "EddbyLMP";
            } else {
                findField = findName + "_";
                if (isGA) {
                    findField += "GA_";
                } else if (isPercent) {
                    findField += "Percent_";
                }
                findField += fetus;
            }
            // The match is an exact, case-sensitive comparison with the field name, and the first
            // match is returned.
            IEnumerable<FieldInfo> result = ob2Fields.Where(fld => fld.Name.Equals(findField));
            if (result != null && result.Count() > 0) {
                return result.First();
            }
            return null;
        }
    }
}

/*
 * Holds the choices for six recipients (patient, referring, ordering and three CC slots), each
 * with a name, email, phone, an optional day count and on/off flags, plus one excludePriors switch
 * for the whole model. Each setter stores its value and calls OnPropertyChanged with its own
 * property name only when the stored value changes, so repeated writes of the same value stay
 * silent. Day counts are kept as nullable ints but set and read as text, and a separate read-only
 * int? accessor exposes the number itself. No property validates its input or touches another
 * property, so the groups stay independent of each other.
 */
using SyroTec.Common;

namespace MelbeMex.PatientStudyCentric
{
    public class weblinkModel: BaseViewModel
    {
        /// <summary>
        /// Starts false and changes only through excludePriors, which reports the change under that
        /// name.
        /// </summary>
        bool m_excludePriors = false;

        // Patient
        string m_patientName;
        /// <summary>
        /// Contact strings start null, not empty; since the != checks treat null and "" as
        /// different, assigning "" on a new model counts as a change and raises a notification.
        /// </summary>
        string m_patientEmail;
        string m_patientPhone;
        /// <summary>
        /// Null means no day count has been entered: patientDays shows it as "" and ipatientDays
        /// returns it as null.
        /// </summary>
        int? m_patientDays = null;
        /// <summary>
        /// All four patient flags start false; _isPatient backs isPatient and the rest back
        /// patientCD, patientPush and patientZip.
        /// </summary>
        bool _isPatient = false, m_patientCD = false, m_patientPush = false, m_patientZip = false;
        // Referring Provider
        string m_referringName;
        string m_referringEmail;
        string m_referringPhone;
        int? m_referringDays = null;
        /// <summary>
        /// Same layout as the patient group, but these flags are exposed under the shorter Refer
        /// prefix: ReferCD, ReferPush and ReferZip.
        /// </summary>
        bool _isReferring = false, m_ReferCD = false, m_ReferPush = false, m_ReferZip = false;

        // Ordering Provider
        string m_orderingName;
        string m_orderingEmail;
        string m_orderingPhone;
        int? m_orderingDays = null;
        /// <summary>
        /// Exposed as OrderCD, OrderPush and OrderZip, again under a shorter prefix than the
        /// ordering fields.
        /// </summary>
        bool _isOrdering = false, m_OrderCD = false, m_OrderPush = false, m_OrderZip = false;

        // CC1
        string m_cc1Name;
        string m_cc1Email;
        string m_cc1Phone;
        int? m_cc1Days = null;
        /// <summary>
        /// The three CC groups repeat the same fields under cc1, cc2 and cc3 and keep their own
        /// values; no code here copies one group into another.
        /// </summary>
        bool _isCC1 = false, m_cc1CD = false, m_cc1Push = false, m_cc1Zip = false;

        // CC2
        string m_cc2Name;
        string m_cc2Email;
        string m_cc2Phone;
        int? m_cc2Days = null;
        bool _isCC2 = false, m_cc2CD = false, m_cc2Push = false, m_cc2Zip = false;

        // CC3
        string m_cc3Name;
        string m_cc3Email;
        string m_cc3Phone;
        int? m_cc3Days = null;
        bool _isCC3 = false, m_cc3CD = false, m_cc3Push = false, m_cc3Zip = false;

        /// <summary>
        /// Comparing before assigning keeps a repeated write silent: setting true twice raises one
        /// notification, while true then false raises two.
        /// </summary>
        public bool isPatient
        {
            get { return _isPatient; }
            set
            {
                if (_isPatient != value)
                {
                    _isPatient = value;
                    OnPropertyChanged("isPatient");
                }
            }
        }
        /// <summary>
        /// Independent of isPatient and the other selections, so any mix of recipients can be on at
        /// once; no setter clears another.
        /// </summary>
        public bool isReferring
        {
            get { return _isReferring; }
            set
            {
                if (_isReferring != value)
                {
                    _isReferring = value;
                    OnPropertyChanged("isReferring");
                }
            }
        }
        public bool isOrdering
        {
            get { return _isOrdering; }
            set
            {
                if (_isOrdering != value)
                {
                    _isOrdering = value;
                    OnPropertyChanged("isOrdering");
                }
            }
        }
        public bool isCC1
        {
            get { return _isCC1; }
            set
            {
                if (_isCC1 != value)
                {
                    _isCC1 = value;
                    OnPropertyChanged("isCC1");
                }
            }
        }
        public bool isCC2
        {
            get { return _isCC2; }
            set
            {
                if (_isCC2 != value)
                {
                    _isCC2 = value;
                    OnPropertyChanged("isCC2");
                }
            }
        }
        public bool isCC3
        {
            get { return _isCC3; }
            set
            {
                if (_isCC3 != value)
                {
                    _isCC3 = value;
                    OnPropertyChanged("isCC3");
                }
            }
        }

        /// <summary>
        /// Stored exactly as given, with no trimming or format check, so a value differing only in
        /// spaces still counts as a change.
        /// </summary>
        public string patientName
        {
            get { return m_patientName; }
            set
            {
                if (m_patientName != value)
                {
                    m_patientName = value;
                    OnPropertyChanged("patientName");
                }
            }
        }
        /// <summary>
        /// No email format check is made here; whatever text arrives is kept and reported.
        /// </summary>
        public string patientEmail
        {
            get { return m_patientEmail; }
            set
            {
                if (m_patientEmail != value)
                {
                    m_patientEmail = value;
                    OnPropertyChanged("patientEmail");
                }
            }
        }
        /// <summary>
        /// Any string is accepted; assigning null where text was stored counts as a change.
        /// </summary>
        public string patientPhone
        {
            get { return m_patientPhone; }
            set
            {
                if (m_patientPhone != value)
                {
                    m_patientPhone = value;
                    OnPropertyChanged("patientPhone");
                }
            }
        }
        /// <summary>
        /// Read-only numeric view of the field patientDays edits; it changes only when patientDays
        /// is assigned and raises no notification under its own name.
        /// </summary>
        public int? ipatientDays
        {
            get { return m_patientDays; }
        }
        /// <summary>
        /// Text front end for m_patientDays: the getter turns null into "" and a number into its
        /// ToString form.
        /// </summary>
        public string patientDays
        {
            get
            {
                if(m_patientDays == null)
                {
                    return "";
                }
                return m_patientDays.Value.ToString();
            }
            set
            {
                // A non-empty value is stored only if it parses as an int: "14" stores 14, " 7 "
                // stores 7 because int.TryParse allows surrounding spaces, and "abc" or a number
                // beyond int range leaves the old value in place.
                if(!string.IsNullOrEmpty(value))
                {
                    int tmp = 0;
                    // The != test against the int? field is true while the field is null, so the
                    // first valid number is always stored and reported.
                    if((int.TryParse(value, out tmp)) && (m_patientDays != tmp))
                    {
                        m_patientDays = tmp;
                        OnPropertyChanged("patientDays");
                    }
                }
                else
                {
                    // Empty or null input clears the count, after which the getter returns "".
                    m_patientDays = null;
                }
            }
        }

        /// <summary>
        /// The referring group mirrors the patient group property for property; the string passed
        /// to OnPropertyChanged must match the property name exactly, so a rename needs both
        /// changed.
        /// </summary>
        public string referringName
        {
            get { return m_referringName; }
            set
            {
                if (m_referringName != value)
                {
                    m_referringName = value;
                    OnPropertyChanged("referringName");
                }
            }
        }
        public string referringEmail
        {
            get { return m_referringEmail; }
            set
            {
                if (m_referringEmail != value)
                {
                    m_referringEmail = value;
                    OnPropertyChanged("referringEmail");
                }
            }
        }
        public string referringPhone
        {
            get { return m_referringPhone; }
            set
            {
                if (m_referringPhone != value)
                {
                    m_referringPhone = value;
                    OnPropertyChanged("referringPhone");
                }
            }
        }
        /// <summary>
        /// Returns the stored count without conversion; null when nothing was entered or the text
        /// was cleared.
        /// </summary>
        public int? ireferringDays
        {
            get { return m_referringDays; }
        }
        /// <summary>
        /// Parsing follows patientDays: any value int.TryParse accepts is stored, including "0" or
        /// "-3".
        /// </summary>
        public string referringDays
        {
            get
            {
                if (m_referringDays == null)
                {
                    return "";
                }
                return m_referringDays.Value.ToString();
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    int tmp = 0;
                    if ((int.TryParse(value, out tmp)) && (m_referringDays != tmp))
                    {
                        m_referringDays = tmp;
                        OnPropertyChanged("referringDays");
                    }
                }
                else
                {
                    m_referringDays = null;
                }
            }
        }

        /// <summary>
        /// Setting a name does not change isOrdering; the selection flag is set on its own.
        /// </summary>
        public string orderingName
        {
            get { return m_orderingName; }
            set
            {
                if (m_orderingName != value)
                {
                    m_orderingName = value;
                    OnPropertyChanged("orderingName");
                }
            }
        }
        public string orderingEmail
        {
            get { return m_orderingEmail; }
            set
            {
                if (m_orderingEmail != value)
                {
                    m_orderingEmail = value;
                    OnPropertyChanged("orderingEmail");
                }
            }
        }
        public string orderingPhone
        {
            get { return m_orderingPhone; }
            set
            {
                if (m_orderingPhone != value)
                {
                    m_orderingPhone = value;
                    OnPropertyChanged("orderingPhone");
                }
            }
        }
        public int? iorderingDays
        {
            get { return m_orderingDays; }
        }
        /// <summary>
        /// An unparseable entry is ignored without notice, so the getter keeps returning the last
        /// valid number rather than the typed text.
        /// </summary>
        public string orderingDays
        {
            get
            {
                if (m_orderingDays == null)
                {
                    return "";
                }
                return m_orderingDays.Value.ToString();
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    int tmp = 0;
                    if ((int.TryParse(value, out tmp)) && (m_orderingDays != tmp))
                    {
                        m_orderingDays = tmp;
                        OnPropertyChanged("orderingDays");
                    }
                }
                else
                {
                    m_orderingDays = null;
                }
            }
        }

        /// <summary>
        /// CC slots are independent: turning isCC1 off leaves cc1Name, cc1Email and cc1Phone as
        /// they were.
        /// </summary>
        public string cc1Name
        {
            get { return m_cc1Name; }
            set
            {
                if (m_cc1Name != value)
                {
                    m_cc1Name = value;
                    OnPropertyChanged("cc1Name");
                }
            }
        }
        public string cc1Email
        {
            get { return m_cc1Email; }
            set
            {
                if (m_cc1Email != value)
                {
                    m_cc1Email = value;
                    OnPropertyChanged("cc1Email");
                }
            }
        }
        public string cc1Phone
        {
            get { return m_cc1Phone; }
            set
            {
                if (m_cc1Phone != value)
                {
                    m_cc1Phone = value;
                    OnPropertyChanged("cc1Phone");
                }
            }
        }
        public int? icc1Days
        {
            get { return m_cc1Days; }
        }
        /// <summary>
        /// With cc1Days at 5, assigning "5" again neither stores nor notifies, while assigning ""
        /// sets it to null at once.
        /// </summary>
        public string cc1Days
        {
            get
            {
                if (m_cc1Days == null)
                {
                    return "";
                }
                return m_cc1Days.Value.ToString();
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    int tmp = 0;
                    if ((int.TryParse(value, out tmp)) && (m_cc1Days != tmp))
                    {
                        m_cc1Days = tmp;
                        OnPropertyChanged("cc1Days");
                    }
                }
                else
                {
                    m_cc1Days = null;
                }
            }
        }

        public string cc2Name
        {
            get { return m_cc2Name; }
            set
            {
                if (m_cc2Name != value)
                {
                    m_cc2Name = value;
                    OnPropertyChanged("cc2Name");
                }
            }
        }
        public string cc2Email
        {
            get { return m_cc2Email; }
            set
            {
                if (m_cc2Email != value)
                {
                    m_cc2Email = value;
                    OnPropertyChanged("cc2Email");
                }
            }
        }
        public string cc2Phone
        {
            get { return m_cc2Phone; }
            set
            {
                if (m_cc2Phone != value)
                {
                    m_cc2Phone = value;
                    OnPropertyChanged("cc2Phone");
                }
            }
        }
        /// <summary>
        /// Same as icc1Days, but for the second CC slot's count, set only through cc2Days.
        /// </summary>
        public int? icc2Days
        {
            get { return m_cc2Days; }
        }
        public string cc2Days
        {
            get
            {
                if (m_cc2Days == null)
                {
                    return "";
                }
                return m_cc2Days.Value.ToString();
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    int tmp = 0;
                    if ((int.TryParse(value, out tmp)) && (m_cc2Days != tmp))
                    {
                        m_cc2Days = tmp;
                        OnPropertyChanged("cc2Days");
                    }
                }
                else
                {
                    m_cc2Days = null;
                }
            }
        }

        public string cc3Name
        {
            get { return m_cc3Name; }
            set
            {
                if (m_cc3Name != value)
                {
                    m_cc3Name = value;
                    OnPropertyChanged("cc3Name");
                }
            }
        }
        public string cc3Email
        {
            get { return m_cc3Email; }
            set
            {
                if (m_cc3Email != value)
                {
                    m_cc3Email = value;
                    OnPropertyChanged("cc3Email");
                }
            }
        }
        public string cc3Phone
        {
            get { return m_cc3Phone; }
            set
            {
                if (m_cc3Phone != value)
                {
                    m_cc3Phone = value;
                    OnPropertyChanged("cc3Phone");
                }
            }
        }
        public int? icc3Days
        {
            get { return m_cc3Days; }
        }

        /// <summary>
        /// The last of the six day-count properties; all six share the same parse-and-clear rules,
        /// so a change to one rule has to be repeated in each.
        /// </summary>
        public string cc3Days
        {
            get
            {
                if (m_cc3Days == null)
                {
                    return "";
                }
                return m_cc3Days.Value.ToString();
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    int tmp = 0;
                    if ((int.TryParse(value, out tmp)) && (m_cc3Days != tmp))
                    {
                        m_cc3Days = tmp;
                        OnPropertyChanged("cc3Days");
                    }
                }
                else
                {
                    m_cc3Days = null;
                }
            }
        }

        /// <summary>
        /// A recipient's CD, Push and Zip flags are separate booleans; setting one leaves the other
        /// two and isPatient unchanged.
        /// </summary>
        public bool patientCD
        {
            get { return m_patientCD; }
            set
            {
                if(m_patientCD != value)
                {
                    m_patientCD = value;
                    OnPropertyChanged("patientCD");
                }
            }
        }

        public bool patientPush
        {
            get { return m_patientPush; }
            set
            {
                if (m_patientPush != value)
                {
                    m_patientPush = value;
                    OnPropertyChanged("patientPush");
                }
            }
        }

        /// <summary>
        /// Notifies under the name ReferCD, not a referring-prefixed name, so listeners must use
        /// this shorter name.
        /// </summary>
        public bool ReferCD
        {
            get { return m_ReferCD; }
            set
            {
                if (m_ReferCD != value)
                {
                    m_ReferCD = value;
                    OnPropertyChanged("ReferCD");
                }
            }
        }

        public bool ReferPush
        {
            get { return m_ReferPush; }
            set
            {
                if (m_ReferPush != value)
                {
                    m_ReferPush = value;
                    OnPropertyChanged("ReferPush");
                }
            }
        }
        /// <summary>
        /// Like ReferCD, this reports under the shortened Order prefix.
        /// </summary>
        public bool OrderCD
        {
            get { return m_OrderCD; }
            set
            {
                if (m_OrderCD != value)
                {
                    m_OrderCD = value;
                    OnPropertyChanged("OrderCD");
                }
            }
        }

        public bool OrderPush
        {
            get { return m_OrderPush; }
            set
            {
                if (m_OrderPush != value)
                {
                    m_OrderPush = value;
                    OnPropertyChanged("OrderPush");
                }
            }
        }
        /// <summary>
        /// All CC flags start false along with the rest of their group's fields.
        /// </summary>
        public bool cc1CD
        {
            get { return m_cc1CD; }
            set
            {
                if (m_cc1CD != value)
                {
                    m_cc1CD = value;
                    OnPropertyChanged("cc1CD");
                }
            }
        }

        public bool cc1Push
        {
            get { return m_cc1Push; }
            set
            {
                if (m_cc1Push != value)
                {
                    m_cc1Push = value;
                    OnPropertyChanged("cc1Push");
                }
            }
        }
        public bool cc2CD
        {
            get { return m_cc2CD; }
            set
            {
                if (m_cc2CD != value)
                {
                    m_cc2CD = value;
                    OnPropertyChanged("cc2CD");
                }
            }
        }

        public bool cc2Push
        {
            get { return m_cc2Push; }
            set
            {
                if (m_cc2Push != value)
                {
                    m_cc2Push = value;
                    OnPropertyChanged("cc2Push");
                }
            }
        }
        public bool cc3CD
        {
            get { return m_cc3CD; }
            set
            {
                if (m_cc3CD != value)
                {
                    m_cc3CD = value;
                    OnPropertyChanged("cc3CD");
                }
            }
        }

        public bool cc3Push
        {
            get { return m_cc3Push; }
            set
            {
                if (m_cc3Push != value)
                {
                    m_cc3Push = value;
                    OnPropertyChanged("cc3Push");
                }
            }
        }

        /// <summary>
        /// Zip flags are declared beside the CD and Push flags of each group but exposed here after
        /// them; all six follow the same change-only notification.
        /// </summary>
        public bool patientZip
        {
            get { return m_patientZip; }
            set
            {
                if (m_patientZip != value)
                {
                    m_patientZip = value;
                    OnPropertyChanged("patientZip");
                }
            }
        }

        public bool ReferZip
        {
            get { return m_ReferZip; }
            set
            {
                if (m_ReferZip != value)
                {
                    m_ReferZip = value;
                    OnPropertyChanged("ReferZip");
                }
            }
        }
        public bool OrderZip
        {
            get { return m_OrderZip; }
            set
            {
                if (m_OrderZip != value)
                {
                    m_OrderZip = value;
                    OnPropertyChanged("OrderZip");
                }
            }
        }
        public bool cc1Zip
        {
            get { return m_cc1Zip; }
            set
            {
                if (m_cc1Zip != value)
                {
                    m_cc1Zip = value;
                    OnPropertyChanged("cc1Zip");
                }
            }
        }
        public bool cc2Zip
        {
            get { return m_cc2Zip; }
            set
            {
                if (m_cc2Zip != value)
                {
                    m_cc2Zip = value;
                    OnPropertyChanged("cc2Zip");
                }
            }
        }
        public bool cc3Zip
        {
            get { return m_cc3Zip; }
            set
            {
                if (m_cc3Zip != value)
                {
                    m_cc3Zip = value;
                    OnPropertyChanged("cc3Zip");
                }
            }
        }
        // excude priors in web download
        public bool excludePriors
        {
            get { return m_excludePriors; }
            // One switch for the whole model rather than per recipient; it notifies as
            // excludePriors only when flipped.
            set
            {
                if (m_excludePriors != value)
                {
                    m_excludePriors = value;
                    OnPropertyChanged("excludePriors");
                }
            }
        }
    }
}

/*
 * Validates and saves a new or rescheduled imaging order from the order window, and builds the
 * resource day view used to pick a time slot for it. The create handler takes the order from
 * m_noOrderVM and checks the required fields. It then sorts the patient with a duplicate check,
 * checks the exam code, the duration and the resource's work hours, and writes the patient,
 * procedure and order rows through OrdersData in that order, stopping at the first failure with a
 * message in mainWindowError. m_noIsNewOrder chooses between inserting a new order and updating a
 * rescheduled one. The find-scheduler handler creates m_noScheduleOrderVM, which the modality
 * handler and SetupScheduleOrderDayView read, so it has to run before them.
 */
using Infragistics.Controls.Schedules;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using MelbeMex.User_Control;
using SyroTec.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Functions = SyroTec.Common.Functions;

namespace MelbeMex.OrderCentric
{
    /// <summary>
    /// Interaction logic for frmNewOrder.xaml
    /// </summary>
    public partial class frmNewOrder : Window
    {
        private void btnCreate_Click(object sender, RoutedEventArgs e)
        {
            // These three flags are set by the duplicate-patient and exam-code checks below.
            // Together they decide whether the save inserts a patient, updates a patient or
            // inserts a procedure before the order itself is written.
            bool isPatInfoChanged = false;
            bool isProcInfoChanged = false;
            bool isOrderInfoChanged = false;

            // Clears any earlier message so that a run which passes every check leaves no stale
            // error on screen.
            mainWindowError.Content = string.Empty;
            mainWindowError.Visibility = Visibility.Hidden;
            try
            {
                // Every check and database write below works on m_noOrder, which is taken from the
                // view model's Order.
                m_noOrder = m_noOrderVM.Order;
                //Check empty fields
                if (string.IsNullOrEmpty(m_noOrder.OrderNumber))
                {
                    mainWindowError.Content = Functions.GetString("resEdtOrdrErrOrdrNbr"); // "Order number is required!"
                    mainWindowError.Visibility = Visibility.Visible;
                    return;
                }
                if (string.IsNullOrEmpty(m_noOrder.AccessionNumber))
                {
                    mainWindowError.Content = Functions.GetString("resEdtOrdrErrAcsnNbr"); // "Accession number is required!"
                    mainWindowError.Visibility = Visibility.Visible;
                    return;
                }
                if (string.IsNullOrEmpty(m_noOrder.Owner))
                {
                    mainWindowError.Content = Functions.GetString("resEdtOrdrErrOwner"); // "Owner is required!"
                    mainWindowError.Visibility = Visibility.Visible;
                    return;
                }
                if (string.IsNullOrEmpty(m_noOrder.Birthdate))
                {
                    mainWindowError.Content = Functions.GetString("resEdtOrdrErrBrthDt"); // "Birth Date is required!"
                    mainWindowError.Visibility = Visibility.Visible;
                    return;
                }
                if (string.IsNullOrEmpty(m_noOrder.LastName))
                {
                    mainWindowError.Content = Functions.GetString("resEdtOrdrErrLName"); // "Last Name is required!"
                    mainWindowError.Visibility = Visibility.Visible;
                    return;
                }
                if (comboSex.SelectedIndex < 0)
                {
                    mainWindowError.Content = Functions.GetString("resEdtOrdrErrSex"); // "Sex is required!"
                    mainWindowError.Visibility = Visibility.Visible;
                    return;
                }
                // The MRN needs at least two characters, so "7" is rejected and "07" is accepted.
                if (string.IsNullOrEmpty(m_noOrder.MRN) || m_noOrder.MRN.Length < 2)
                {
                    mainWindowError.Content = Functions.GetString("resPromptMRN"); // "Patient ID is required!"
                    mainWindowError.Visibility = Visibility.Visible;
                    return;
                }

                DateTime? dobSelectedDate = DOB.SelectedDate;
                // SelectedDate is nullable; when no date is picked, Value throws
                // InvalidOperationException, which the catch at the end shows as the error text.
                // DtBirthdate comes from the picker, not from the Birthdate string checked above.
                DateTime dobDate = dobSelectedDate.Value;
                m_noOrder.DtBirthdate = dobDate;

                // database consistency checks before database call
                // Check for the duplicate patient based on MRN, DOB and sex
                OrderView.PatientExistStatus existStatus = OrdersData.IsDuplicatePatientRecordExist("Patient", m_noOrder.MRN, m_noOrder.Sex, m_noOrder.DtBirthdate);
                // NOT_EXIST leads to a patient insert. PATIENT_EXIST allows the stored patient to
                // be updated. Any other status blocks a new order but lets a reschedule through.
                switch (existStatus)
                {
                    case OrderView.PatientExistStatus.NOT_EXIST:        // new order patient
                        isPatInfoChanged = true;
                        break;

                    case OrderView.PatientExistStatus.PATIENT_EXIST:    // existing patient
                        isOrderInfoChanged = true;
                        break;

                    default:                                            // existing MRN w/ different demographics
                        if (!m_noIsNewOrder)                            // Schedule/Reschedule
                        {
                            isOrderInfoChanged = true;
                            break;
                        }
                        mainWindowError.Content = Functions.GetString("resOrderDupPatientIDErr");
                        mainWindowError.Visibility = Visibility.Visible;
                        return;
                }

                // New patient: confirm when the birth date was left at today's date
                if (isPatInfoChanged)
                {
                    // A birth date equal to today's date needs an explicit Yes. Any other answer
                    // stops the save without showing an error.
                    if (
                        m_noOrderVM.Order.DtBirthdate == DateTime.Now.Date &&
                        Utils.ShowYesNo(Functions.GetString("resDOBUnchanged"), MessageBoxImage.Question) != MessageBoxResult.Yes)
                    {
                        return;
                    }
                }

                // MRN = 0 is used for an incomplete record; otherwise check the remaining fields
                // and whether the exam code exists in the procedure table
                if (!m_noOrder.MRN.Equals("0"))
                {
                    if (string.IsNullOrEmpty(m_noOrder.FirstName))
                    {
                        mainWindowError.Content = Functions.GetString("resEdtOrdrErrFName");  // "First Name is required!"
                        mainWindowError.Visibility = Visibility.Visible;
                        return;
                    }
                    if (string.IsNullOrEmpty(m_noOrder.ReferringPhysician))
                    {
                        mainWindowError.Content = Functions.GetString("resEdtOrdrErrRefPh");  // "Referring Physician is required!"
                        mainWindowError.Visibility = Visibility.Visible;
                        return;
                    }
                    if (string.IsNullOrEmpty(m_noOrder.SchedProcStepID))
                    {
                        mainWindowError.Content = Functions.GetString("resEdtOrdrErrExamCode");  // "Exam Code is required!"
                        mainWindowError.Visibility = Visibility.Visible;
                        return;
                    }
                    // A known exam code marks order info as changed only when the procedure was
                    // changed on the form. An unknown code is inserted into the procedure table
                    // further down.
                    if (OrdersData.IsDuplicateDBRecordExist("Procedure", m_noOrder.SchedProcStepID))
                    {
                        if (m_noOrder.IsProcedureChanged)
                            isOrderInfoChanged = true;
                    }
                    else
                    {
                        isProcInfoChanged = true;
                    }
                }

                if (string.IsNullOrEmpty(m_noOrder.Modality))
                {
                    mainWindowError.Content = Functions.GetString("resEdtOrdrErrMdlty");  // "Modality is required!"
                    mainWindowError.Visibility = Visibility.Visible;
                    return;
                }
                if (string.IsNullOrEmpty(m_noOrder.SchedStationAETitle))
                {
                    mainWindowError.Content = Functions.GetString("resEdtOrdrErrResrc");  // "Resource is required!"
                    mainWindowError.Visibility = Visibility.Visible;
                    return;
                }
                // At least one of hours or minutes must be filled in; "0" and "0" still passes
                // this check.
                if (string.IsNullOrEmpty(m_noOrder.Hours) && string.IsNullOrEmpty(m_noOrder.Minutes))
                {
                    mainWindowError.Content = Functions.GetString("resEdtOrdrErrDuration");  // "Duration is required!"
                    mainWindowError.Visibility = Visibility.Visible;
                    return;
                }
                if (string.IsNullOrEmpty(m_noOrder.SchedProcStepStartDate))
                {
                    mainWindowError.Content = Functions.GetString("resEdtOrdrErrSchedDt");  // "Scheduled Date is required!"
                    mainWindowError.Visibility = Visibility.Visible;
                    return;
                }
                // int.Parse throws FormatException on non-numeric text, and the outer catch shows
                // that message.
                int interval_hrs = 0;
                int interval_mins = 0;
                if (!string.IsNullOrEmpty(m_noOrder.Hours))
                    interval_hrs = int.Parse(m_noOrder.Hours);
                if (!string.IsNullOrEmpty(m_noOrder.Minutes))
                    interval_mins = int.Parse(m_noOrder.Minutes);
                if (!string.IsNullOrEmpty(m_noOrder.SchedProcStepStartDate))
                {
                    // The end time is the start plus the duration: a start of 09:30 with Hours "1"
                    // and Minutes "15" gives 10:45. It is stored with DateTime.ToString, so it
                    // uses the current culture's format.
                    System.DateTime startTime = m_noOrder.DtSchedProcStepStartDate;
                    TimeSpan procTime = new TimeSpan(interval_hrs, interval_mins, 0);
                    DateTime endTime = startTime.Add(procTime);
                    m_noOrder.SchedProcStepEndDate = endTime.ToString();

                    // Only the time of day is compared with the work hours; the date part plays no
                    // role in the availability test.
                    TimeSpan exam_starttime = startTime.TimeOfDay;
                    TimeSpan exam_endtime = endTime.TimeOfDay;

                    // Work hours are looked up per resource, owner and weekday name such as
                    // "Monday". The parsing below reads them as comma-separated "H:MM-H:MM"
                    // ranges, for example "08:00-12:00,13:00-17:00".
                    string workhour_str = OrdersData.GetWorkHourFromResource(m_noOrder.SchedStationAETitle, m_noOrder.Owner, startTime.DayOfWeek.ToString());
                    bool bAvailable = false;
                    string[] workhourRanges = workhour_str.Split(',');
                    foreach (string range in workhourRanges)
                    {
                        // An empty work-hour string still splits into one empty entry, so the loop
                        // runs once and the resource is reported unavailable.
                        if (String.IsNullOrEmpty(workhour_str))
                        {
                            bAvailable = false;
                            break;
                        }
                        string[] workhour = range.Split('-');
                        // A range without exactly one dash is skipped and cannot make the slot
                        // available.
                        if (workhour.Length == 2)
                        {
                            StartEnd pair = new StartEnd();
                            string starttime_str = workhour[0];
                            string endtime_str = workhour[1];
                            int pos = starttime_str.IndexOf(":", 0);
                            // The hour and minute are read only when a colon follows at least one
                            // character; otherwise this code leaves those fields of the pair
                            // unset.
                            if (pos > 0)
                            {
                                pair.starthrs = int.Parse(starttime_str.Substring(0, pos));
                                pair.startmins = int.Parse(starttime_str.Substring(pos + 1, starttime_str.Length - pos - 1));
                            }
                            pos = endtime_str.IndexOf(":", 0);
                            if (pos > 0)
                            {
                                pair.endhrs = int.Parse(endtime_str.Substring(0, pos));
                                pair.endmins = int.Parse(endtime_str.Substring(pos + 1, endtime_str.Length - pos - 1));
                            }

                            TimeSpan pairStart = new TimeSpan(pair.starthrs, pair.startmins, 0);
                            TimeSpan pairEnd = new TimeSpan(pair.endhrs, pair.endmins, 0);
                            // The exam must fit inside a single range, with both bounds inclusive.
                            // With "08:00-12:00,13:00-17:00", 11:30–12:00 passes and 11:30–12:30
                            // fails because it crosses the break.
                            if (exam_starttime.CompareTo(pairStart) >= 0 && exam_endtime.CompareTo(pairEnd) <= 0)
                            {
                                bAvailable = true;
                                break;
                            }
                        }
                    }
                    if (!bAvailable)
                    {
                        // The resource's AE title is appended to the message so the user sees
                        // which resource is closed at that time.
                        mainWindowError.Content = Functions.GetString("resOrderErrSchedTimeOut") + m_noOrder.SchedStationAETitle;
                        mainWindowError.Visibility = Visibility.Visible;
                        return;
                    }
                }

                // Convert weight and height based on unit format
                if (SyroTec.Settings.settings.UnitFormatIndex == 0)
                {
                    m_noOrder.WeightKg = m_noOrder.WeightStr;
                    m_noOrder.HeightCm = m_noOrder.HeightStr;
                }
                else
                {
                    m_noOrder.WeightKg = Functions.ConvertToKgFromLb(m_noOrder.WeightStr);
                    m_noOrder.HeightCm = Functions.ConvertFromInchToCM(m_noOrder.HeightStr);
                }

                if (string.IsNullOrEmpty(m_noOrder.SchedProcStepEndDate))
                {
                    mainWindowError.Content = Functions.GetString("resEdtOrdrErrEndSchedDt");  // "End Scheduled Date is required!"
                    mainWindowError.Visibility = Visibility.Visible;
                    return;
                }

                //
                // Check for newly schedule order/reschedule
                //
                if (m_noIsNewOrder)
                {
                    // For a new order, an existing record with the same owner, order number and
                    // accession number means the auto numbers were taken in the meantime. Fresh
                    // numbers are fetched and copied into the order, and the user has to press
                    // Create again.
                    if (OrdersData.IsDuplicateOrderExist(m_noOrder.Owner, m_noOrder.OrderNumber, m_noOrder.AccessionNumber))
                    {
                        mainWindowError.Content = Functions.GetString("resEdtOrdrErrAutoInc");  // "Number INCREMENT(s) on the fly! Try again..."
                        mainWindowError.Visibility = Visibility.Visible;

                        m_noOrderVM.GetAutoNumbers();
                        m_noOrder.OrderNumber = m_noOrderVM.Order.OrderNumber;
                        m_noOrder.AccessionNumber = m_noOrderVM.Order.AccessionNumber;
                        return;
                    }
                }
                else
                {
                    // For a reschedule the reverse holds: the order must already exist under these
                    // numbers, otherwise the save stops.
                    if (!OrdersData.IsDuplicateOrderExist(m_noOrder.Owner, m_noOrder.OrderNumber, m_noOrder.AccessionNumber))
                    {
                        mainWindowError.Content = Functions.GetString("resOrderErrDupAcc");
                        mainWindowError.Visibility = Visibility.Visible;
                        return;
                    }
                }

                // Checking for schedule conflict - New or Reschedule order for the same patient (MRN)
                String conflictAccessions = "";
                // conflictAccessions is filled through ref with the accession numbers of the same
                // patient's overlapping orders and formatted into the question. Only Yes lets the
                // save continue.
                if (OrdersData.OrderScheduleTimeConflict(m_noOrder.Owner, m_noOrder.MRN, m_noOrder.DtSchedProcStepStartDate, m_noOrder.DtSchedProcStepEndDate, ref conflictAccessions))
                {
                    SyroTec.Common.frmDialog confirmDialog = new SyroTec.Common.frmDialog( string.Format(Functions.GetString("resOrderErrPntDbleSche"), conflictAccessions), "", false, false, true, "Yes", "No", "");
                    confirmDialog.ShowDialog();
                    if (!confirmDialog.IsOK)
                        return;
                }

                if (comboSource.SelectedItem != null || comboSource.Text != null)
                {
                    // Source is filled from the combo only when the order has none yet, and the
                    // selected item is preferred over typed text.
                    if (m_noOrder.Source == null)
                    {
                        if (comboSource.SelectedItem != null)
                            m_noOrder.Source = comboSource.SelectedItem.ToString();
                        else
                            m_noOrder.Source = comboSource.Text;
                    }
                }
                // Merge Patient Notes, Patient Alerts, Insurance, ICD codes
                m_noOrder.PatientComments = m_noOrderVM.ComposeListToStr(m_noOrderVM.listPatNote);
                m_noOrder.MedicalAlerts = m_noOrderVM.ComposeListToStr(m_noOrderVM.listPatAlert);
                m_noOrder.Insurance = m_noOrderVM.ComposeInsuranceListToStr();
                m_noOrder.IcdCodes = m_noOrderVM.ComposeICD9ListToStr();

                if (isPatInfoChanged)
                {
                    if (!OrdersData.InsertNewPatient(m_noOrder))
                    {
                        mainWindowError.Content = Functions.GetString("resOrdrAddPtntErr");  // "Error occurred adding new patient..."
                        mainWindowError.Visibility = Visibility.Visible;
                        return;
                    }
                }
                else
                {
                    // An existing patient is updated only when no studies exist for that MRN and
                    // owner; otherwise the flag is cleared and the patient row is left unchanged.
                    if (isOrderInfoChanged)
                        isOrderInfoChanged = !OrdersData.StudiesExistForPatient(m_noOrder.MRN, m_noOrder.Owner);
                    if (isOrderInfoChanged && !OrdersData.UpdatePatient(m_noOrder, m_noOrder.MRN))
                    {
                        mainWindowError.Content = Functions.GetString("resOrderErrUpdPtnt");  // "Problem updating Patient table from Scheduled Order"
                        mainWindowError.Visibility = Visibility.Visible;
                        return;
                    }
                }
                if (isProcInfoChanged)
                {
                    // New exam code: add it to the procedure table
                    if (!OrdersData.InsertNewProcedure(m_noOrder))
                    {
                        mainWindowError.Content = Functions.GetString("resOrdrAddProcErr");  // "Error occurred adding new order procedures..."
                        mainWindowError.Visibility = Visibility.Visible;
                        return;
                    }
                }

                //Assume physician id + name exist in databse at this time
                Physician ref_phyc = new Physician(m_noOrder.ReferringPhysician);

                // make OBR_16 string for HL7(physicians FirstName, MiddleName, and LastName )
                m_noOrder.OBR_16_OrderingProvider = m_noOrder.ReferringNPI + "^" + ref_phyc.LastName + "^" + ref_phyc.FirstName + "^" + ref_phyc.MI;
                if (m_noOrderVM.OBR16Sufix.Length > 0)
                    m_noOrder.OBR_16_OrderingProvider += m_noOrderVM.OBR16Sufix;

                if (m_noIsNewOrder)
                {
                    // set new orders default status
                    if (String.IsNullOrEmpty(m_noOrder.StatusID))     // Should NOT happen, but would be safe...
                        m_noOrder.StatusID = "0";

                    // The status description comes from the first entry in the shared status list
                    // whose ID matches StatusID. When nothing matches, Status keeps its previous
                    // value.
                    foreach (var data in OrderView.m_odStatus.StatusData)
                    {
                        if (m_noOrder.StatusID == data.ID)
                        {
                            m_noOrder.Status = data.Desc;
                            break;
                        }
                    }

                    // create UID on the fly for new order
                    m_noOrder.StudyInstanceUID = ReschdNewOrderViewModel.GenerateInstanceUID(m_noOrder.Modality);   // create study uid

                    // Registration time uses a sortable year-first format with a 24-hour clock.
                    m_noOrder.RegistrationDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                    // insert new order
                    if (!OrdersData.InsertNewOrder(m_noOrder))
                    {
                        mainWindowError.Content = Functions.GetString("resOrderErrAddNewOrder");  // "Problem adding new Order for the scheduling!"
                        mainWindowError.Visibility = Visibility.Visible;
                        return;
                    }
                    // Successfully inserted in orders table
                    // Also set LastOrderNum/LastAcctNum and Date field for the order owner/location in the Counts table
                    if (!OrdersData.UpdateCountsLastDateNumbers(m_noOrderVM.LastOrderNum, m_noOrderVM.LastAcctNum, DateTime.Now.ToString("yyyy-MM-dd")))
                    {
                        Utils.ShowMessage(Functions.GetString("resOrderErrUpdAccNum"), MessageBoxImage.Error);
                        return;
                    }
                    Utils.ShowMessage(Functions.GetString("resNewOrdrSuccess"), MessageBoxImage.Information);  // "Successfully added new order!"

                    // After a new order the window stays open with refreshed fields for the next
                    // entry. When the window was opened from the scheduler, resource selection is
                    // re-enabled and that mode ends.
                    RefreshFields();
                    if (m_noIsFromScheduler)
                    {
                        AllowSelectResource(true);
                        m_noIsFromScheduler = false;
                    }
                }
                else      // Order rescheduling
                {
                    // A reschedule with nothing changed stops with a message and keeps the window
                    // open.
                    if (m_noOrder.IsOrderChanged)
                    {
                        if (m_noOrder.StatusID == "4")      // Image-ready order(s) only
                        {
                            Utils.ShowMessage(Functions.GetString("resOrderErrReschedImgReady"), MessageBoxImage.Information);  // "Cannot reschedule image ready order..."
                            return;
                        }
                        if (m_noOrder.IsExamCodeChanged)
                        {
                            // The result of the exam-code update is not checked, so the reschedule
                            // update runs either way.
                            frmEditOrder.UpdateStudyWithNewExamCode(m_noOrder.OrderNumber, m_noOrder.StudyInstanceUID,
                                                                m_noOrder.Owner, m_noOrder.SchedProcStepID);  // if failed to update status, whatever...
                        }
                        // update orders table with scheduling/status info only while keeping order#/accesion#
                        if (!OrdersData.UpdateRescheduleOrder(m_noOrder))
                        {
                            mainWindowError.Content = Functions.GetString("resOrderErrUpdOrder");  // "Problem update Scheduled Order!"
                            mainWindowError.Visibility = Visibility.Visible;
                            return;
                        }
                    }
                    else
                    {
                        mainWindowError.Content = Functions.GetString("resOrderErrNoChng");  // "No change on the patient/procedure/schedule info..."
                        mainWindowError.Visibility = Visibility.Visible;
                        return;
                    }
                    // The window closes only after a successful reschedule; new orders never reach
                    // this line.
                    Close();    // Done with proper database updates
                }
            }
            catch (Exception ex)
            {
                // Any exception from parsing, the missing birth date or the database calls ends up
                // here as the visible error text.
                mainWindowError.Content = ex.Message;
                mainWindowError.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Checking the lock enables the order number box at full opacity. Unchecked or null
        /// disables it and dims it to half opacity.
        /// </summary>
        private void btnOrderLock_Click(object sender, RoutedEventArgs e)
        {
            if (btnOrderLock.IsChecked == true)
            {
                txtOrderNumb.IsEnabled = true;
                txtOrderNumb.Opacity = 1;
            }
            else
            {
                txtOrderNumb.IsEnabled = false;
                txtOrderNumb.Opacity = 0.5;
            }
        }

        /// <summary>
        /// Works like the order-number lock, but for the accession number box.
        /// </summary>
        private void btnAccLock_Click(object sender, RoutedEventArgs e)
        {
            if (btnAccLock.IsChecked == true)
            {
                txtACC.IsEnabled = true;
                txtACC.Opacity = 1;
            }
            else
            {
                txtACC.IsEnabled = false;
                txtACC.Opacity = 0.5;
            }
        }

        /// <summary>
        /// Works like the order-number lock, but for the study instance UID box.
        /// </summary>
        private void btnSUIDLock_Click(object sender, RoutedEventArgs e)
        {
            if (btnSUIDLock.IsChecked == true)
            {
                txtSUID.IsEnabled = true;
                txtSUID.Opacity = 1;
            }
            else
            {
                txtSUID.IsEnabled = false;
                txtSUID.Opacity = 0.5;
            }
        }

        private void btnFindScheduler_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Cleared first so the view model is always rebuilt. SchedMod_SelectionChanged and
                // SetupScheduleOrderDayView both read it afterwards.
                m_noScheduleOrderVM = null;

                // Default current date, or the scheduled start date when set
                dateOrderDate.SelectedDate = DateTime.Now;
                // The view opens on today unless the order already has a scheduled start, in which
                // case that date is used.
                if (!String.IsNullOrEmpty(m_noOrderVM.Order.SchedProcStepStartDate))
                    dateOrderDate.SelectedDate = m_noOrderVM.Order.DtSchedProcStepStartDate;

                DateTime registrationDate = dateOrderDate.SelectedDate.Value;
                // This clause starts with AND and excludes rows carrying this order's order number
                // and accession number, so the order being edited does not show as an existing
                // booking.
                String condition = " AND  (" + "ORDERNUMBER <>" + Functions.AddQuote(m_noOrderVM.Order.OrderNumber) + " AND ACCESSIONNUMBER <>" + Functions.AddQuote(m_noOrderVM.Order.AccessionNumber) + ")";
                m_noScheduleOrderVM = new ScheduleOrderViewModel(m_noOrderVM.Order.Modality, registrationDate, 1, condition);
                // Setting DataContext to null first forces the panel's bindings to refresh even
                // when the same order object is assigned again.
                dropPanelFindScheduler.DataContext = null;
                dropPanelFindScheduler.DataContext = m_noOrderVM.Order;

                comboView.ItemsSource = SyroTec.Settings.settings.ORDER_SCHED_VIEWMODE;
                comboView.SelectedIndex = 0;

                m_multiSelectMod = OrdersData.GetModList(m_noOrderVM.Order.Modality);
                SchedMod.ItemsSource = m_multiSelectMod;

                // The modality picker's change handler is hooked here, so extra modalities can
                // only be merged once this setup has run.
                SchedMod.ComboSelectionChangedEvent = SchedMod_SelectionChanged;

                //Schedule grid
                SetupScheduleOrderDayView(m_noScheduleOrderVM.Resources, m_noScheduleOrderVM.ResourceCalendars,
                    m_noScheduleOrderVM.Appointments, m_noScheduleOrderVM.TimeSlotInterval);
            }
            catch { }
        }

        private void SchedMod_SelectionChanged(object sender, RoutedEventArgs e)
        {
            // The order's own modality must stay among the selected ones; if it is removed, a
            // message is shown and the view is left as it was.
            List<string> listSelectedMod = SchedMod.Text.Split(',').ToList();
            if (!listSelectedMod.Contains(m_noOrderVM.Order.Modality))
            {
                MessageBox.Show(Functions.GetString("resNewOrderModalityErr") + m_noOrderVM.Order.Modality);
                return;
            }

            List<Resource> resources = new List<Resource>();
            List<ResourceCalendar> resourceCalendars = new List<ResourceCalendar>();
            List<Appointment> appointments = new List<Appointment>();
            resources.AddRange(m_noScheduleOrderVM.Resources);
            resourceCalendars.AddRange(m_noScheduleOrderVM.ResourceCalendars);
            appointments.AddRange(m_noScheduleOrderVM.Appointments);

            // The slot interval becomes the smallest interval among the added modalities, capped
            // at 120 minutes. With MR added at 30 minutes the interval is 30; if every added one
            // is 120 or more, it stays 120.
            int minTimeslotInterval = 120;

            // Each added modality gets its own view model for the chosen date, without the
            // exclusion clause. Its resources, calendars and appointments are appended to the
            // order modality's data.
            foreach (string mod in listSelectedMod)
            {
                if (mod.Equals(m_noOrderVM.Order.Modality))
                    continue;

                ScheduleOrderViewModel scheduleModView = new ScheduleOrderViewModel(mod, dateOrderDate.SelectedDate.Value, 1, "");
                if (scheduleModView.TimeSlotInterval < minTimeslotInterval)
                {
                    minTimeslotInterval = scheduleModView.TimeSlotInterval;
                }

                resources.AddRange(scheduleModView.Resources);
                resourceCalendars.AddRange(scheduleModView.ResourceCalendars);
                appointments.AddRange(scheduleModView.Appointments);
            }
            SetupScheduleOrderDayView(new ObservableCollection<Resource>(resources), new ObservableCollection<ResourceCalendar>(resourceCalendars),
                new ObservableCollection<Appointment>(appointments), minTimeslotInterval);
        }

        // Create a calendar group that has all other resources that should be shown other than the target resource
        private CalendarGroup GetCalendarGroupByResource(string resource, ObservableCollection<Resource> Resources)
        {
            // Collects the IDs of every resource whose name differs from the target, comma-joined.
            // With A(1), B(2), C(3) and target B the result is "1,3"; an empty target gives all
            // IDs.
            CalendarGroup resCalGroup = new CalendarGroup();
            string calendarStr = "";
            foreach (Resource res in Resources)
            {
                if (!String.IsNullOrEmpty(resource))
                {
                    if (!res.Name.Equals(resource))
                        calendarStr = calendarStr + res.Id + ",";
                }
                else
                {
                    calendarStr = calendarStr + res.Id + ",";
                }
            }
            calendarStr = calendarStr.TrimEnd(',');
            resCalGroup.InitialCalendarIds = calendarStr;
            return resCalGroup;
        }
        // Create a calendar group that has the target resource selection should be possible, but others should not be selectable.
        private CalendarGroup GetCalendarGroupBySelectedResource(string resource, ObservableCollection<Resource> Resources)
        {
            // Uses the ID of the last resource named like the target as both the shown and the
            // selected calendar. When nothing matches, both IDs are an empty string.
            CalendarGroup resCalGroup = new CalendarGroup();
            string calendarStr = "";
            foreach (Resource res in Resources)
            {
                if (!String.IsNullOrEmpty(resource) && res.Name.Equals(resource))
                    calendarStr = res.Id;
            }
            resCalGroup.InitialCalendarIds = calendarStr;
            resCalGroup.InitialSelectedCalendarId = calendarStr;
            return resCalGroup;
        }

        private void SetupScheduleOrderDayView(ObservableCollection<Resource> Resources,
                                            ObservableCollection<ResourceCalendar> ResourceCalendars,
                                            ObservableCollection<Appointment> Appointments,
                                            int _timeInterval)
        {
            // Every call builds a new connector and data manager and attaches them to dayView,
            // replacing the previous ones. Categories are read from m_noScheduleOrderVM, so that
            // view model must already exist; any exception ends the setup silently.
            try
            {
                // Add required component to XamScheduleView programmatically
                m_noDataConnector = new ListScheduleDataConnector();
                m_noDataManager = new XamScheduleDataManager();
                m_noCalGroups = new CalendarGroupCollection();

                // The dialog handler is hooked on each new manager, because each call discards the
                // old manager along with its subscriptions.
                m_noDataManager.ActivityDialogDisplaying += m_noDataManager_ActivityDialogDisplaying;
                m_noDataManager.DataConnector = m_noDataConnector;
                m_noDataConnector.ResourceItemsSource = Resources;
                m_noDataConnector.ResourceCalendarItemsSource = ResourceCalendars;
                m_noDataConnector.AppointmentItemsSource = Appointments;
                m_noDataConnector.ActivityCategoryItemsSource = m_noScheduleOrderVM.Categories;
                m_noCalGroups = m_noDataManager.CalendarGroups;
                // The first group shows every other resource, and the second shows and selects the
                // order's own resource.
                m_noCalGroups.Add(GetCalendarGroupByResource(m_noOrderVM.Order.SchedStationAETitle, Resources));
                m_noCalGroups.Add(GetCalendarGroupBySelectedResource(m_noOrderVM.Order.SchedStationAETitle, Resources));

                m_noDataManager.ColorSchemeResolved.InvalidateBrushCache();
                m_noDataManager.ColorScheme = new CalendarColorScheme();
                m_noDataManager.Settings = new ScheduleSettings();
                m_noDataManager.Settings.AppointmentSettings = new AppointmentSettings();

                // Appointments are read-only in this view: no dragging, resizing, editing, typing
                // or click-to-add. Only double-click can add an entry.
                m_noDataManager.Settings.AppointmentSettings.IsAddViaClickToAddEnabled = false;
                m_noDataManager.Settings.AppointmentSettings.IsAddViaDoubleClickEnabled = true;
                m_noDataManager.Settings.AppointmentSettings.AllowDragging = AllowActivityDragging.No;
                m_noDataManager.Settings.AppointmentSettings.AllowEdit = false;
                m_noDataManager.Settings.AppointmentSettings.AllowResizing = AllowActivityResizing.No;
                m_noDataManager.Settings.AppointmentSettings.IsAddViaTypingEnabled = false;

                // Add the weekend days to the work days.
                m_noDataManager.Settings.WorkDays = m_noDataManager.Settings.WorkDays
                    | Infragistics.Controls.DayOfWeekFlags.Saturday
                    | Infragistics.Controls.DayOfWeekFlags.Sunday;

                // set logical day offset and duration
                int hr_start = MelbeMex.AppClass.PCLayoutINI.GeneralSetting.Instance.schedulerStart;
                int hr_end = MelbeMex.AppClass.PCLayoutINI.GeneralSetting.Instance.schedulerEnd;
                int min_start = MelbeMex.AppClass.PCLayoutINI.GeneralSetting.Instance.schedulerStartM;
                int min_end = MelbeMex.AppClass.PCLayoutINI.GeneralSetting.Instance.schedulerEndM;
                // A logical day is set only when both configured hours are above zero and the end
                // is later than the start, with minutes compared when the hours are equal. For
                // 08:30 to 17:00 the offset is 08:30 and total_min is 510.
                if (hr_start > 0 && hr_end > 0)
                {
                    if (hr_end > hr_start || (hr_end == hr_start && min_end > min_start))
                    {
                        m_noDataManager.Settings.LogicalDayOffset = new TimeSpan(hr_start, min_start, 0);
                        int total_min = (hr_end - hr_start) * 60 + (min_end - min_start);
                        int remaining_min = total_min % 60;
                        m_noDataManager.Settings.LogicalDayDuration = new TimeSpan(remaining_min, total_min - remaining_min * 60, 0);
                    }
                }

                dayView.RefreshDisplay();

                // Associate the manager to our control
                dayView.DataManager = m_noDataManager;
                dayView.CalendarDisplayMode = Infragistics.Controls.Schedules.CalendarDisplayMode.Overlay;
                dayView.CalendarDisplayMode = Infragistics.Controls.Schedules.CalendarDisplayMode.Overlay;
                dayView.AllowMultiDayActivityAreaResizing = true;
                dayView.ShowCalendarCloseButton = false;
                dayView.CurrentTimeIndicatorVisibility = Visibility.Visible;

                // Make the date header invisible to save screen real-estate.
                dayView.MultiDayActivityAreaVisibility = Visibility.Collapsed;
                // Only working hours are shown, taken from the calendars that are currently
                // visible.
                dayView.ShowWorkingHoursOnly = true;
                dayView.WorkingHoursSource = WorkingHoursSource.VisibleCalendars;

                // Set the time slot interval.
                int procInterval_hrs = 0;
                int procInterval_mins = 0;
                // A positive interval in minutes is split into hours and minutes, so 90 becomes 1
                // h 30 min. Otherwise the order's duration fields are used, so Minutes "45" gives
                // 45-minute slots, and both fields empty give a zero interval.
                if (_timeInterval > 0)
                {
                    procInterval_hrs = _timeInterval / 60;
                    procInterval_mins = _timeInterval % 60;
                }
                else
                {
                    if (!string.IsNullOrEmpty(m_noOrderVM.Order.Hours))
                        procInterval_hrs = int.Parse(m_noOrderVM.Order.Hours);
                    if (!string.IsNullOrEmpty(m_noOrderVM.Order.Minutes))
                        procInterval_mins = int.Parse(m_noOrderVM.Order.Minutes);
                }
                dayView.TimeslotInterval = new TimeSpan(procInterval_hrs, procInterval_mins, 0);

                // Show only the selected date's activities
                dayView.VisibleDates.Clear();
                dayView.VisibleDates.Add(DateTime.Parse(dateOrderDate.SelectedDate.ToString()));

                // If Single Day is 0 - Single Day, others Multi Day
                dayView.WeekDisplayMode = (comboView.SelectedIndex == 0) ? WeekDisplayMode.None : WeekDisplayMode.Week;
            }
            catch { }
        }
    }
}

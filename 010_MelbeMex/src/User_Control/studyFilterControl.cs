/*
 * Builds the study list's search panel in code: captioned text fields, sex and priority combos,
 * checked date pickers, a status checklist, and Search, Clear, Save Search and hide/show buttons.
 * A search copies the fields into a CustomButtonSettings (UpdateObject), asks
 * StudyPatientFilterUtils for a where clause, and passes it with the sort to the Search delegate.
 * Setting buttonstartup runs the other way: it reads a saved section of PCLayout.ini into the
 * fields (SetFields) and then runs the same search. The status flags of a search are one '1' or
 * '0' per checklist box in list order, so the checklist must be filled before flags are read or
 * written. The owner supplies the delegates, and saving a search works only inside an
 * frmStudyCentric window.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter;

using MelbeMex.AppClass;
using MelbeMex.PatientStudyCentric;
using Settings = SyroTec.Settings;

namespace MelbeMex.User_Control
{
    /// <summary>
    /// The search fields of the study list. A search turns the fields into a custom search
    /// (UpdateObject), its where clause (StudyPatientFilterUtils) goes to Search. Setting
    /// buttonstartup to a shortcut name loads that shortcut's fields from PCLayout.ini and searches.
    /// </summary>
    public class studyFilterControl : UserControl
    {
        /// <summary>
        /// Called with the name of a shortcut just saved from the fields.
        /// </summary>
        public Action<string> ButtonChange;

        /// <summary>
        /// where clause, counts, sort field, sort direction, owners.
        /// </summary>
        public Action<string, bool, string, string, List<string>> Search;

        /// <summary>
        /// Supplies the list's current sort when a saved search should keep it; when unset or
        /// returning null, empty sort and direction are stored.
        /// </summary>
        public Func<FieldSortDescription> GetSorting;

        /// <summary>
        /// Runs after Clear has emptied the fields; Clear itself starts no search.
        /// </summary>
        public Action ClearAction;

        /// <summary>
        /// The status list the status flags of a search refer to; null until the control is loaded.
        /// </summary>
        public List<string> m_StatusList;

        /// <summary>
        /// Set to true before each search is handed to Search; nothing in this control sets it back
        /// to false.
        /// </summary>
        public bool isPrefetchChanged;

        /// <summary>
        /// When true, the next search refills the status checklist first; fillStatusList sets it
        /// back to false.
        /// </summary>
        public bool StatusComboBoxChanged;

        /// <summary>
        /// Each text field is made by addField, which registers it in labels with its caption;
        /// btnClearAllFields and GetCurrentFilterContent walk labels, so a text field made any
        /// other way would be skipped by both.
        /// </summary>
        public filterTextBox owner;
        public filterTextBox mrn;
        public filterTextBox acct;
        public filterTextBox last;
        public filterTextBox first;
        public filterTextBox othername;
        public filterTextBox AltID;
        public filterTextBox DOB;
        /// <summary>
        /// Offers "", "M", "F" and "O"; the empty item counts as no filter in
        /// GetCurrentFilterContent.
        /// </summary>
        public ComboBox sex;
        public filterTextBox fromAge;
        public filterTextBox toAge;
        public filterTextBox description;
        public filterTextBox modality;
        public filterTextBox examcode;
        /// <summary>
        /// Has no items until PriorityList is set.
        /// </summary>
        public ComboBox priority;
        public filterTextBox referring;
        public filterTextBox readingphysician;
        public filterTextBox tech;
        public filterTextBox location;
        public filterTextBox diagnosis;
        public filterTextBox reason;
        public filterTextBox order;
        public filterTextBox notes;
        public filterTextBox remarks;
        public filterTextBox source;
        public filterTextBox followup;
        public filterTextBox days;
        public filterTextBox hours;
        /// <summary>
        /// The checkbox and its picker are separate: a search stores whether the box is checked and
        /// the picked date as two values.
        /// </summary>
        public CheckBox chkFromDate;
        public DatePicker fromdate;
        public CheckBox chkToDate;
        public DatePicker todate;
        /// <summary>
        /// Holds one CheckBox per status, with the status code in Tag and its display text in
        /// Content; the box order defines the status flag string.
        /// </summary>
        public ListBox statusList;

        public Button hideFiltersBtn;
        private Button showFiltersBtn;
        private WrapPanel fieldsPanel;
        /// <summary>
        /// Maps each text field to its caption, used for clearing and for the criteria text.
        /// </summary>
        private Dictionary<filterTextBox, string> labels = new Dictionary<filterTextBox, string>();
        /// <summary>
        /// btnsearch_Click and btnSave_Click write this field directly, so recording a name does
        /// not trigger the load-and-search that the property setter does.
        /// </summary>
        private string m_buttonstartup = string.Empty;

        /// <summary>
        /// Fields are added to a WrapPanel in this order, so they wrap to the control's width.
        /// </summary>
        public studyFilterControl()
        {
            fieldsPanel = new WrapPanel();
            owner = addField("Owner");
            mrn = addField("MRN");
            acct = addField("Accession");
            last = addField("Last Name");
            first = addField("First Name");
            othername = addField("Other Name");
            AltID = addField("Alt ID");
            DOB = addField("DOB");
            sex = addCombo("Sex", new string[] { "", "M", "F", "O" });
            fromAge = addField("From Age");
            toAge = addField("To Age");
            description = addField("Description");
            modality = addField("Modality");
            examcode = addField("Exam Code");
            // Passing null leaves the combo empty until the owner sets PriorityList.
            priority = addCombo("Priority", null);
            referring = addField("Referring");
            readingphysician = addField("Reading");
            tech = addField("Tech");
            location = addField("Location");
            diagnosis = addField("Diagnosis");
            reason = addField("Reason");
            order = addField("Order");
            notes = addField("Notes");
            remarks = addField("Remarks");
            source = addField("Source");
            followup = addField("Follow Up");
            days = addField("Days");
            hours = addField("Hours");
            chkFromDate = new CheckBox { Content = "From", VerticalAlignment = VerticalAlignment.Center };
            fromdate = new DatePicker { Width = 110 };
            chkToDate = new CheckBox { Content = "To", VerticalAlignment = VerticalAlignment.Center };
            todate = new DatePicker { Width = 110 };
            fieldsPanel.Children.Add(chkFromDate);
            fieldsPanel.Children.Add(fromdate);
            fieldsPanel.Children.Add(chkToDate);
            fieldsPanel.Children.Add(todate);
            // Starts empty; it is filled on Loaded or on first use by a search or SetFields.
            statusList = new ListBox { MaxHeight = 80, MinWidth = 120 };
            fieldsPanel.Children.Add(statusList);

            Button btnSearch = new Button { Content = "Search", Margin = new Thickness(2) };
            btnSearch.Click += btnsearch_Click;
            Button btnClear = new Button { Content = "Clear", Margin = new Thickness(2) };
            // The fields are emptied before the owner is told.
            btnClear.Click += (s, e) => { btnClearAllFields(); ClearAction?.Invoke(); };
            Button btnSave = new Button { Content = "Save Search", Margin = new Thickness(2) };
            btnSave.Click += btnSave_Click;
            hideFiltersBtn = new Button { Content = "Hide Filters", Margin = new Thickness(2) };
            hideFiltersBtn.Click += (s, e) => showFields(false);
            // Starts collapsed; showFields keeps exactly one of the two toggle buttons visible.
            showFiltersBtn = new Button { Content = "Show Filters", Margin = new Thickness(2), Visibility = Visibility.Collapsed };
            showFiltersBtn.Click += (s, e) => showFields(true);

            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal };
            buttons.Children.Add(btnSearch);
            buttons.Children.Add(btnClear);
            buttons.Children.Add(btnSave);
            buttons.Children.Add(hideFiltersBtn);
            buttons.Children.Add(showFiltersBtn);
            DockPanel panel = new DockPanel();
            // The buttons dock to the bottom and the fields panel, added last, fills the rest of
            // the DockPanel.
            DockPanel.SetDock(buttons, Dock.Bottom);
            panel.Children.Add(buttons);
            panel.Children.Add(fieldsPanel);
            Content = panel;
            Loaded += studyFilterControl_Loaded;
        }

        /// <summary>
        /// Write-only: hands the owner's priority values to the priority combo.
        /// </summary>
        public IEnumerable PriorityList
        {
            set { priority.ItemsSource = value; }
        }

        /// <summary>
        /// The search the list started with or the shortcut last chosen; setting a shortcut name
        /// (or "_Study_ManualSearch") loads its fields from PCLayout.ini and searches.
        /// </summary>
        public string buttonstartup
        {
            get { return m_buttonstartup; }
            set
            {
                // The name is stored before the section check, so an unknown name is still kept
                // even though nothing is loaded.
                m_buttonstartup = value;
                string iniPath = Settings.settings.INIPath + "PCLayout.ini";
                // An empty name or "Manual Search" maps to CustomButtonSettings.ManualSearch,
                // whose section is its own name; any other name is looked up as "_Study_" + name,
                // e.g. "CT" reads section "_Study_CT".
                string name = string.IsNullOrEmpty(value) || value == "Manual Search" ? CustomButtonSettings.ManualSearch : value;
                string section = name == CustomButtonSettings.ManualSearch ? name : "_Study_" + name;
                // Without that section the fields keep their current values and no search runs.
                if (!SyroTec.Utils.ReadWriteINIfile.SectionExist(section, iniPath))
                    return;
                CustomButtonSettings search = new CustomButtonSettings(name, iniPath);
                SetFields(search);
                runSearch(search);
            }
        }

        private void studyFilterControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Fills only on the first load, so reloading the control does not rebuild the
            // checklist.
            if (m_StatusList == null)
                fillStatusList();
            EnableDisableFields();
        }

        /// <summary>
        /// The hours field is used only with the hours setting.
        /// </summary>
        public void EnableDisableFields()
        {
            // When the hours setting is off, the field is disabled and cleared so a stale value is
            // not sent with the next search.
            hours.IsEnabled = PCLayoutINI.GeneralSetting.Instance.useHours;
            if (!hours.IsEnabled)
                hours.Text = string.Empty;
        }

        public void btnClearAllFields()
        {
            // Covers only the text fields; combos, dates and statuses are reset separately below.
            foreach (filterTextBox box in labels.Keys)
                box.Text = string.Empty;
            // With no selection, UpdateObject later reads an empty string through
            // Convert.ToString.
            sex.SelectedIndex = -1;
            priority.SelectedIndex = -1;
            chkFromDate.IsChecked = false;
            chkToDate.IsChecked = false;
            fromdate.SelectedDate = null;
            todate.SelectedDate = null;
            // Unchecks every status but keeps the checklist itself.
            foreach (CheckBox chk in statusList.Items.OfType<CheckBox>())
                chk.IsChecked = false;
        }

        public void btnsearch_Click(object sender, RoutedEventArgs e)
        {
            // A new object whose sort and direction UpdateObject does not touch, so a manual
            // search sends whatever those start as.
            CustomButtonSettings search = new CustomButtonSettings();
            UpdateObject(ref search, CustomButtonSettings.ManualSearch);
            m_buttonstartup = CustomButtonSettings.ManualSearch;
            runSearch(search);
        }

        private void runSearch(CustomButtonSettings search)
        {
            // Refills when never filled or flagged as changed; the status count passed to
            // StudyPatientFilterUtils below comes from this list.
            if (m_StatusList == null || StatusComboBoxChanged)
                fillStatusList();
            StringBuilder where = new StringBuilder();
            // GetSQL writes the clause into where and returns a code; any non-zero code ends the
            // search without calling Search.
            if (new StudyPatientFilterUtils(m_StatusList.Count).GetSQL(search, where) != 0)
                return;
            isPrefetchChanged = true;
            // Counts are always requested and no owner list is passed.
            Search?.Invoke(where.ToString(), true, search.sort, search.direction, null);
        }

        /// <summary>
        /// Fills obj (made when null) with the fields under the name buttonName; its sort stays.
        /// </summary>
        public void UpdateObject(ref CustomButtonSettings obj, string buttonName)
        {
            // This is why obj is passed by ref: a null caller variable receives the new object.
            if (obj == null)
                obj = new CustomButtonSettings();
            obj.buttonname = buttonName;
            obj.owner = owner.Text.Trim();
            obj.MRN = mrn.Text.Trim();
            obj.acct = acct.Text.Trim();
            obj.last = last.Text.Trim();
            obj.first = first.Text.Trim();
            obj.othername = othername.Text.Trim();
            obj.AltID = AltID.Text.Trim();
            obj.DOB = DOB.Text.Trim();
            // No selection gives an empty string.
            obj.sex = Convert.ToString(sex.SelectedItem);
            obj.fromAge = fromAge.Text.Trim();
            obj.toAge = toAge.Text.Trim();
            obj.description = description.Text.Trim();
            obj.modality = modality.Text.Trim();
            obj.examcode = examcode.Text.Trim();
            obj.priority = Convert.ToString(priority.SelectedItem);
            obj.referring = referring.Text.Trim();
            obj.readingphysician = readingphysician.Text.Trim();
            obj.tech = tech.Text.Trim();
            obj.location = location.Text.Trim();
            obj.diagnosis = diagnosis.Text.Trim();
            obj.reason = reason.Text.Trim();
            obj.order = order.Text.Trim();
            obj.notes = notes.Text.Trim();
            obj.remarks = remarks.Text.Trim();
            obj.source = source.Text.Trim();
            obj.followup = followup.Text.Trim();
            obj.days = days.Text.Trim();
            obj.hours = hours.Text.Trim();
            obj.isfromdatechecked = chkFromDate.IsChecked == true;
            // The date is stored as yyyy-MM-dd even when its checkbox is unchecked; the checkbox
            // state is stored separately.
            obj.fromdate = fromdate.SelectedDate.HasValue ? fromdate.SelectedDate.Value.ToString("yyyy-MM-dd") : string.Empty;
            obj.istodatechecked = chkToDate.IsChecked == true;
            obj.todate = todate.SelectedDate.HasValue ? todate.SelectedDate.Value.ToString("yyyy-MM-dd") : string.Empty;
            // One character per status box in list order, e.g. three statuses with only the second
            // checked give "010".
            obj.status = new string(statusList.Items.OfType<CheckBox>().Select(c => c.IsChecked == true ? '1' : '0').ToArray());
        }

        private void SetFields(CustomButtonSettings obj)
        {
            // The checklist must exist before the status flags below can be applied.
            if (m_StatusList == null)
                fillStatusList();
            owner.Text = obj.owner;
            mrn.Text = obj.MRN;
            acct.Text = obj.acct;
            last.Text = obj.last;
            first.Text = obj.first;
            othername.Text = obj.othername;
            AltID.Text = obj.AltID;
            DOB.Text = obj.DOB;
            sex.SelectedItem = obj.sex;
            fromAge.Text = obj.fromAge;
            toAge.Text = obj.toAge;
            description.Text = obj.description;
            modality.Text = obj.modality;
            examcode.Text = obj.examcode;
            priority.SelectedItem = obj.priority;
            referring.Text = obj.referring;
            readingphysician.Text = obj.readingphysician;
            tech.Text = obj.tech;
            location.Text = obj.location;
            diagnosis.Text = obj.diagnosis;
            reason.Text = obj.reason;
            order.Text = obj.order;
            notes.Text = obj.notes;
            remarks.Text = obj.remarks;
            source.Text = obj.source;
            followup.Text = obj.followup;
            days.Text = obj.days;
            hours.Text = obj.hours;
            chkFromDate.IsChecked = obj.isfromdatechecked;
            // The stored date text is handed to the picker to parse.
            fromdate.Text = obj.fromdate;
            chkToDate.IsChecked = obj.istodatechecked;
            todate.Text = obj.todate;
            int i = 0;
            foreach (CheckBox chk in statusList.Items.OfType<CheckBox>())
            {
                // A missing or non-'1' flag leaves the box unchecked, e.g. "01" with three boxes
                // checks only the second.
                chk.IsChecked = i < obj.status.Length && obj.status[i] == '1';
                i++;
            }
        }

        /// <summary>
        /// The fields that are set, one "label: value" a line.
        /// </summary>
        public string GetCurrentFilterContent()
        {
            StringBuilder text = new StringBuilder();
            foreach (KeyValuePair<filterTextBox, string> field in labels)
            {
                // Empty fields are left out; values are shown untrimmed, unlike in UpdateObject.
                if (!string.IsNullOrEmpty(field.Key.Text))
                    text.AppendLine(field.Value + ": " + field.Key.Text);
            }
            // The empty sex item counts as unset.
            if (sex.SelectedItem != null && Convert.ToString(sex.SelectedItem) != "")
                text.AppendLine("Sex: " + sex.SelectedItem);
            if (priority.SelectedItem != null)
                text.AppendLine("Priority: " + priority.SelectedItem);
            // A date is listed only when its box is checked and a date is picked.
            if (chkFromDate.IsChecked == true && fromdate.SelectedDate.HasValue)
                text.AppendLine("From: " + fromdate.Text);
            if (chkToDate.IsChecked == true && todate.SelectedDate.HasValue)
                text.AppendLine("To: " + todate.Text);
            // Uses the display text of each checked status, joined with ", ".
            string status = string.Join(", ", statusList.Items.OfType<CheckBox>().Where(c => c.IsChecked == true).Select(c => Convert.ToString(c.Content)));
            if (status != "")
                text.AppendLine("Status: " + status);
            return text.ToString();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // The window supplies the existing shortcut names and stores the new search; in any
            // other window Save does nothing.
            frmStudyCentric list = Window.GetWindow(this) as frmStudyCentric;
            if (list == null)
                return;
            frmshortcut frm = new frmshortcut(false);
            frm.ButtonNameList = list.m_sModel.buttonoptions;
            frm.lblCriteria.Text = GetCurrentFilterContent();
            frmStudyCentric.ShowModal(frm);
            // A cancelled dialog or an empty name saves nothing.
            if (!frm.IsOK || string.IsNullOrEmpty(frm.sName))
                return;

            // Starts as null so UpdateObject creates a fresh object.
            CustomButtonSettings search = null;
            UpdateObject(ref search, frm.sName);
            // The sort is kept only when the dialog asks for it and GetSorting returns one;
            // otherwise sort and direction are empty strings.
            FieldSortDescription fsd = frm.IsSaveSorting ? GetSorting?.Invoke() : null;
            search.sort = fsd == null ? string.Empty : fsd.FieldName;
            search.direction = fsd == null ? string.Empty : fsd.Direction.ToString();
            list.AddCustomSearch(search);
            // Recorded directly, because the setter would reload and rerun the search just saved.
            m_buttonstartup = frm.sName;
            ButtonChange?.Invoke(frm.sName);
        }

        private void fillStatusList()
        {
            // Remembers the checked statuses by code before clearing, so those still present are
            // checked again; statuses no longer listed are dropped.
            List<string> wasChecked = statusList.Items.OfType<CheckBox>().Where(c => c.IsChecked == true).Select(c => Convert.ToString(c.Tag)).ToList();
            m_StatusList = StudyPatientFilterUtils.StatusList;
            statusList.Items.Clear();
            foreach (string status in m_StatusList)
            {
                string text;
                // Shows the status's display text, or the code itself when none is known.
                if (!StatusDescription.Instance.allStatusText_Study.TryGetValue(status, out text))
                    text = status;
                statusList.Items.Add(new CheckBox { Content = text, Tag = status, IsChecked = wasChecked.Contains(status) });
            }
            StatusComboBoxChanged = false;
        }

        private void showFields(bool show)
        {
            fieldsPanel.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            hideFiltersBtn.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            showFiltersBtn.Visibility = show ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Keys are the boxes, so two fields may share a caption.
        /// </summary>
        private filterTextBox addField(string label)
        {
            filterTextBox box = new filterTextBox { Width = 110 };
            labels[box] = label;
            addLabeled(label, box);
            return box;
        }

        /// <summary>
        /// Combos are not registered in labels, so clearing and the criteria text handle them
        /// separately.
        /// </summary>
        private ComboBox addCombo(string label, IEnumerable items)
        {
            ComboBox combo = new ComboBox { Width = 110, ItemsSource = items };
            addLabeled(label, combo);
            return combo;
        }

        /// <summary>
        /// Pairs a caption Label with its field and appends the pair to the wrap panel.
        /// </summary>
        private void addLabeled(string label, Control field)
        {
            StackPanel pair = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(2) };
            pair.Children.Add(new Label { Content = label });
            pair.Children.Add(field);
            fieldsPanel.Children.Add(pair);
        }
    }
}

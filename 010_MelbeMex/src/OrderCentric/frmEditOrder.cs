using System;
using System.Collections;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Collections.ObjectModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using SyroTec.Common;
using SyroTec.Settings;
using SyroTec;
using MelbeMex.PatientStudyCentric;
using System.Linq;
using System.Windows.Media.Animation;

namespace MelbeMex.OrderCentric
{
  public partial class frmEditOrder : Window, IComponentConnector
  {
    private string m_eoOldStatusID = string.Empty;
    public Order m_eoOrderDetail = new Order();
    private Order m_eoOriginalOrder = new Order();
    private ObservableCollection<Physician> listRefPhy = new ObservableCollection<Physician>();
    private ObservableCollection<ICD9> listICD9 = new ObservableCollection<ICD9>();
    private ObservableNodeList ICD9NodeList = new ObservableNodeList();
    private string m_eoType = string.Empty;
    public static readonly RoutedCommand FindRefPhyCmd = new RoutedCommand();
    private int m_ExamCodeLockNumber;
    public bool m_bSuccess;
    private bool m_isFromScheduler;
    private bool m_isFromSRI;
    public System.Action<Order> RefreshOrderList;
    private static List<List<string>> orderStudyUIDs;
    private ReschdNewOrderViewModel m_noOrderVM;
    private FindPatProcViewModel m_noFindPatORProcVM;
    public System.Action OnSearch;

    public frmEditOrder()
    {
      this.InitializeComponent();
      this.Owner = Functions.GetOwnerWindow();
      frmEditOrder.orderStudyUIDs = (List<List<string>>) null;
    }

    public frmEditOrder(Order order, bool isFromScheduler = false, bool isFromSRI = false)
      : this()
    {
      if (order != null)
      {
        if (isFromSRI)
        {
          this.m_eoOriginalOrder = order;
          this.m_eoOriginalOrder = this.queryOrder();
        }
        else
          this.m_eoOriginalOrder = order;
        OrdersData.m_Owner = this.m_eoOriginalOrder.Owner;
      }
      this.comboPregStatus.ItemsSource = settings.ORDERPREGSTATUS;
      this.comboPriority.ItemsSource = settings.ORDERPRIORITY_NOBLANK;
      this.comboSex.ItemsSource = settings.SEXLIST_ALLU;
      this.m_isFromScheduler = isFromScheduler;
      this.m_isFromSRI = isFromSRI;
      this.m_ExamCodeLockNumber = -1;
      if (this.m_eoOriginalOrder.SchedProcStepID != null && this.m_eoOriginalOrder.SchedProcStepID.Contains("|"))
      {
        this.m_ExamCodeLockNumber = this.m_eoOriginalOrder.SchedProcStepID.IndexOf("|");
      }
      else
      {
        if (this.m_eoOriginalOrder.SchedProcStepID == null)
          return;
        this.m_ExamCodeLockNumber = this.m_eoOriginalOrder.SchedProcStepID.Length;
      }
    }

    private Order queryOrder()
    {
      string str = string.Empty;
      if (this.m_eoOriginalOrder.Owner.Length > 0)
        str = "(Owner='" + this.m_eoOriginalOrder.Owner.Replace("'", "''") + "')";
      if (this.m_eoOriginalOrder.OrderNumber.Length > 0)
      {
        if (str.Length > 0)
          str += " AND ";
        str = str + "OrderNumber='" + this.m_eoOriginalOrder.OrderNumber.Replace("'", "''") + "'";
      }
      if (this.m_eoOriginalOrder.AccessionNumber.Length > 0)
      {
        if (str.Length > 0)
          str += " AND ";
        str = str + "AccessionNumber='" + this.m_eoOriginalOrder.AccessionNumber.Replace("'", "''") + "'";
      }
      return OrdersData.GetOrder(str);
    }

    private void EditOrder_Loaded(object sender, RoutedEventArgs e)
    {
      try
      {
        if (!this.m_isFromSRI)
          this.m_eoOrderDetail = this.queryOrder();
        else
        {
          this.m_eoOrderDetail = this.m_eoOriginalOrder;
          this.DisablePatientFieldsForExistingStudy();
        }
        this.dockEditOrderDemo.DataContext = (this.m_isFromScheduler ? this.m_eoOrderDetail : this.m_eoOriginalOrder);
        this.m_eoOldStatusID = this.m_eoOrderDetail.StatusID;
        if (OrderView.m_odStatus == null)
          OrderView.SetOrderStatus();
        if (this.m_eoOldStatusID.Equals("8"))
        {
          this.comboStatus.ItemsSource = (IEnumerable) Enumerable.Where<string>((IEnumerable<string>) OrderView.m_odStatus.StatusDesc, (Func<string, bool>) (x =>
          {
            if (!x.Equals("Reserved"))
              return x.Equals("Cancelled");
            return true;
          }));
        }
        else
          this.comboStatus.ItemsSource = (IEnumerable) Enumerable.Where<string>((IEnumerable<string>) OrderView.m_odStatus.StatusDesc, (Func<string, bool>) (x => !x.Equals("Reserved")));
        if (!string.IsNullOrEmpty(this.m_eoOrderDetail.StudyInstanceUID))
          frmEditOrder.orderStudyUIDs = frmEditOrder.GetOrderStudies(this.m_eoOrderDetail.OrderNumber, this.m_eoOrderDetail.StudyInstanceUID, this.m_eoOriginalOrder.Owner);
        this.GetICD9NodeList(this.m_eoOrderDetail.IcdCodes);
        this.lbICD9.ItemsSource = this.ICD9NodeList;
        this.lbICD9.DisplayMemberPath = "Title";
        if (settings.UnitFormatIndex == 0)
        {
          this.lblWeight.Content = Functions.GetString("326");
          this.lblHeight.Content = Functions.GetString("330");
          this.m_eoOriginalOrder.WeightStr = this.m_eoOriginalOrder.WeightKg;
          this.m_eoOriginalOrder.HeightStr = this.m_eoOriginalOrder.HeightCm;
        }
        else
        {
          this.lblWeight.Content = Functions.GetString("327");
          this.lblHeight.Content = Functions.GetString("331");
          this.m_eoOriginalOrder.WeightStr = Functions.ConvertToLbFromKg((object) this.m_eoOriginalOrder.WeightKg);
          this.m_eoOriginalOrder.HeightStr = Functions.ConvertFromCMtoInch((object) this.m_eoOriginalOrder.HeightCm);
        }
        this.m_eoOrderDetail.WeightStr = this.m_eoOriginalOrder.WeightStr;
        this.m_eoOrderDetail.HeightStr = this.m_eoOriginalOrder.HeightStr;
        this.m_eoOriginalOrder.IsOrderChanged = false;
        this.dockEditOrderFields.DataContext = this.m_eoOrderDetail;
        this.txtSUID.IsEnabled = false;
        this.txtSUID.Opacity = 0.5;
        this.txtOrder.IsEnabled = false;
        this.txtOrder.Opacity = 0.5;
        this.txtAccID.IsEnabled = false;
        this.txtAccID.Opacity = 0.5;
        this.txtAETitle.IsEnabled = false;
        this.txtAETitle.Opacity = 0.5;
        this.txtVisitID.textArea.MaxLength = 16;
        this.m_eoOrderDetail.IsOrderChanged = false;
        this.m_eoOrderDetail.IsExamCodeChanged = false;
        this.mainWindowError.Content = "";
        this.mainWindowError.Visibility = Visibility.Hidden;
        OrderHelper.SetSourceLock(this.comboSource, this.m_eoOrderDetail.Source);
      }
      catch (Exception ex)
      {
        ex.ToString();
      }
    }

    private void DisablePatientFieldsForExistingStudy()
    {
      this.topGrid.IsEnabled = false;
      this.topGrid.Opacity = 0.5;
      this.txtPatAlerts.IsEnabled = true;
      this.lbICD9.IsEnabled = true;
      this.btnFindICDCodes.IsEnabled = true;
      this.txtExamCode.IsEnabled = true;
      this.btnExamCode.IsEnabled = true;
      this.txtAdmitDiag.IsEnabled = true;
      this.comboStatus.IsEnabled = true;
      this.btnUpdate.IsEnabled = true;
      this.btnClose.IsEnabled = true;
      this.txtReason.IsEnabled = true;
      this.txtStation.IsEnabled = false;
      this.txtBillStatus.IsEnabled = false;
      this.txtInsGrpID.IsEnabled = false;
      this.txtLocation.IsEnabled = false;
      this.txtInsPreCert.IsEnabled = false;
      this.txtInsPolicy.IsEnabled = false;
      this.btnFindReferring1.IsEnabled = false;
      this.btnFindReferring2.IsEnabled = false;
      this.txtReferr.IsEnabled = false;
      this.txtReferr2.IsEnabled = false;
      this.txtInsGuarantor.IsEnabled = false;
      this.comboSource.IsEnabled = false;
      this.comboPriority.IsEnabled = false;
      this.txtVisitID.IsEnabled = false;
      this.txtPatComments.IsEnabled = false;
    }

    private void EditOrder_Closed(object sender, EventArgs e)
    {
      if (this.RefreshOrderList != null && this.m_bSuccess && this.m_eoOrderDetail != null)
        this.RefreshOrderList(this.m_eoOrderDetail);
      if (this.OnSearch == null)
        return;
      this.OnSearch();
    }

    protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
    {
      base.OnMouseLeftButtonDown(e);
      if (e.LeftButton != MouseButtonState.Pressed)
      {
      }
      else
        this.DragMove();
    }

    private void btnUpdate_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        this.mainWindowError.Content = "";
        this.mainWindowError.Visibility = Visibility.Hidden;
        if (string.IsNullOrEmpty(this.m_eoOrderDetail.OrderNumber))
        {
          this.mainWindowError.Content = Functions.GetString("resEdtOrdrErrOrdrNbr");
          this.mainWindowError.Visibility = Visibility.Visible;
        }
        else if (string.IsNullOrEmpty(this.m_eoOrderDetail.AccessionNumber))
        {
          this.mainWindowError.Content = Functions.GetString("resEdtOrdrErrAcsnNbr");
          this.mainWindowError.Visibility = Visibility.Visible;
        }
        else if (string.IsNullOrEmpty(this.m_eoOrderDetail.MRN) || this.m_eoOrderDetail.MRN.Length < 2)
        {
          this.mainWindowError.Content = Functions.GetString("resPromptMRN");
          this.mainWindowError.Visibility = Visibility.Visible;
        }
        else if (string.IsNullOrEmpty(this.m_eoOrderDetail.Priority))
        {
          this.mainWindowError.Content = Functions.GetString("resEdtOrdrErrPriority");
          this.mainWindowError.Visibility = Visibility.Visible;
        }
        else if (string.IsNullOrEmpty(this.m_eoOrderDetail.ReferringPhysician))
        {
          this.mainWindowError.Content = Functions.GetString("resEdtOrdrErrRfrnPhys");
          this.mainWindowError.Visibility = Visibility.Visible;
        }
        else if (string.IsNullOrEmpty(this.m_eoOrderDetail.SchedStationAETitle))
        {
          this.mainWindowError.Content = Functions.GetString("resEdtOrdrErrAETitle");
          this.mainWindowError.Visibility = Visibility.Visible;
        }
        else
        {
          foreach (Status status in OrderView.m_odStatus.StatusData)
          {
            if (this.m_eoOrderDetail.Status.Equals(status.Desc))
            {
              this.m_eoOrderDetail.StatusID = status.ID;
              break;
            }
          }
          string secondRefPhy = OrdersData.GetSecondRefPhy(this.m_eoOrderDetail.SecondNPI);
          if (!this.m_eoOrderDetail.SecondPhysician.Trim().Equals(secondRefPhy))
            this.m_bSuccess = OrdersData.UpdateSecondRef(this.m_eoOrderDetail.SecondPhysician, this.m_eoOrderDetail.SecondNPI);
          if (this.m_eoOrderDetail.IsExamCodeChanged)
            frmEditOrder.UpdateStudyWithNewExamCode(this.m_eoOrderDetail.OrderNumber, this.m_eoOrderDetail.StudyInstanceUID, this.m_eoOriginalOrder.Owner, this.m_eoOrderDetail.SchedProcStepID);
          this.m_eoOrderDetail.IcdCodes = this.ComposeICD9ListToStr();
          TextBox template = (TextBox) this.comboSource.Template.FindName("PART_EditableTextBox", this.comboSource);
          if (template.IsEnabled && !string.Equals(template.Text, this.m_eoOrderDetail.Source))
            this.m_eoOrderDetail.Source = template.Text.Trim();
          else if (this.comboSource.IsEnabled && !this.comboSource.IsEditable && (this.comboSource.SelectedItem != null && !string.Equals(this.comboSource.SelectedItem.ToString().Trim(), this.m_eoOrderDetail.Source.Trim())))
            this.m_eoOrderDetail.Source = this.comboSource.SelectedItem.ToString().Trim();
          if (this.m_eoOrderDetail.IsOrderChanged)
          {
            this.m_bSuccess = OrdersData.UpdateEditOrder(this.m_eoOrderDetail, this.m_eoOriginalOrder.OrderNumber, this.m_eoOriginalOrder.AccessionNumber, this.m_eoOriginalOrder.Owner);
            if (this.m_bSuccess)
            {
              if (frmEditOrder.orderStudyUIDs == null || frmEditOrder.orderStudyUIDs.Count == 0)
                OrdersData.UpdatePatient(this.m_eoOrderDetail, this.m_eoOriginalOrder.MRN);
              Utils.ShowMessage(Functions.GetString("resEdtOrdrSuccess"), MessageBoxImage.Asterisk);
              if (!string.Equals(this.m_eoOrderDetail.StatusID, this.m_eoOldStatusID))
              {
                if (this.m_eoOrderDetail.StatusID == "4" && this.m_eoOldStatusID == "0")
                {
                  uint num = 0;
                  if (!string.IsNullOrEmpty(OrderView.m_odConfig.DefStudyStatus))
                    num = JalmetixDataTrans.GetStatusIDAsInt(OrderView.m_odConfig.DefStudyStatus);
                  string sourceForStudy = new ServiceProviderOrders(this.m_eoOrderDetail).GetSourceForStudy();
                  if (!OrdersData.AddStudy(this.m_eoOrderDetail, this.m_eoOriginalOrder.Owner, num, sourceForStudy))
                    Utils.ShowMessage(string.Format(Functions.GetString("resCreateStudyOrdrFail"), (object) this.m_eoOrderDetail.StudyInstanceUID, (object) this.m_eoOriginalOrder.Owner, (object) this.m_eoOriginalOrder.OrderNumber, (object) this.m_eoOriginalOrder.AccessionNumber), MessageBoxImage.Hand);
                }
                Utils.UpdateAuditForOrderStatusChange(this.m_eoOrderDetail.StatusID, this.m_eoOrderDetail.StudyInstanceUID, this.m_eoOrderDetail.DtSchedProcStepStartDate, this.m_eoOrderDetail.Owner);
              }
            }
            else
            {
              this.mainWindowError.Content = Functions.GetString("resEdtOrdrFailed");
              this.mainWindowError.Visibility = Visibility.Visible;
              Utils.ShowMessage(Functions.GetString("resEdtOrdrFailed"), MessageBoxImage.Asterisk);
              return;
            }
          }
          else
          {
            this.mainWindowError.Content = Functions.GetString("resEdtOrdrNothing");
            this.mainWindowError.Visibility = Visibility.Visible;
            return;
          }
          this.Close();
        }
      }
      catch (Exception ex)
      {
        Logger.Instance.WriteToLogInformation("edit order update failed: " + ex.ToString());
        this.mainWindowError.Content = Functions.GetString("resEdtOrdrFailed");
        this.mainWindowError.Visibility = Visibility.Visible;
        Utils.ShowMessage(Functions.GetString("resEdtOrdrFailed"), MessageBoxImage.Hand);
      }
    }

    private static List<List<string>> GetOrderStudies(string orderNumber, string studyInstanceUID, string owner)
    {
      return StudyCentricEvents.GetStudiesForOrder(orderNumber, studyInstanceUID, owner);
    }

    public static void UpdateStudyWithNewExamCode(string orderNumber, string studyInstanceUID, string owner, string newExamCode)
    {
      bool flag = true;
      if (frmEditOrder.orderStudyUIDs != null && frmEditOrder.orderStudyUIDs.Count > 0)
      {
        string message = Functions.GetString("resOrderhasStudy");
        if (frmEditOrder.orderStudyUIDs.Count > 1)
          message = Functions.GetString("resOrderhasStudies");
        frmDialog frmDialog = new frmDialog(message, "", false, false, true, Functions.GetString(221), Functions.GetString("resCancel"), "");
        frmDialog.ShowDialog();
        if (frmDialog.IsOK)
        {
          int result = 0;
          foreach (List<string> orderStudyUiD in frmEditOrder.orderStudyUIDs)
          {
            if (int.TryParse(orderStudyUiD[1], out result) && (((long) result & 8L) > 0L || ((long) result & 16L) > 0L))
            {
              frmDialog frmDialog2 = new frmDialog(Functions.GetString("resStudySigned"), "", false, false, true, Functions.GetString(221), Functions.GetString(222), "");
              frmDialog2.ShowDialog();
              if (!frmDialog2.IsOK)
              {
                flag = false;
                break;
              }
            }
          }
          if (flag)
          {
            List<string> list1 = new List<string>((IEnumerable<string>) Enumerable.Select<List<string>, string>((IEnumerable<List<string>>) frmEditOrder.orderStudyUIDs, (Func<List<string>, string>) (arr => Functions.AddQuote(arr[0]))));
            List<string> list2 = new List<string>((IEnumerable<string>) Enumerable.Select<List<string>, string>((IEnumerable<List<string>>) frmEditOrder.orderStudyUIDs, (Func<List<string>, string>) (arr => arr[2])));
            string strErr = "";
            if (!StudyCentricEvents.UpdateExamCodes(list1, Functions.AddQuote(newExamCode), owner, list2, out strErr))
            {
              Logger.Instance.WriteToLogInformation("study update exam codes failed: " + strErr);
              new frmDialog("Update failed, please update manually using Manage Study").ShowDialog();
            }
          }
        }
      }
    }

    private void btnClose_Click(object sender, RoutedEventArgs e)
    {
      this.Close();
    }

    private void btnOrderLock_Click(object sender, RoutedEventArgs e)
    {
      if (this.btnOrderLock.IsChecked.Value)
      {
        this.txtOrder.IsEnabled = true;
        this.txtOrder.Opacity = 1.0;
      }
      else
      {
        this.txtOrder.IsEnabled = false;
        this.txtOrder.Opacity = 0.5;
      }
    }

    private void btnACCLock_Click(object sender, RoutedEventArgs e)
    {
      if (this.btnACCLock.IsChecked.Value)
      {
        this.txtAccID.IsEnabled = true;
        this.txtAccID.Opacity = 1.0;
      }
      else
      {
        this.txtAccID.IsEnabled = false;
        this.txtAccID.Opacity = 0.5;
      }
    }

    private void btnAETitleLock_Click(object sender, RoutedEventArgs e)
    {
      if (this.btnAETitleLock.IsChecked.Value)
      {
        this.txtAETitle.IsEnabled = true;
        this.txtAETitle.Opacity = 1.0;
      }
      else
      {
        this.txtAETitle.IsEnabled = false;
        this.txtAETitle.Opacity = 0.5;
      }
    }

    private void btnSUIDLock_Click(object sender, RoutedEventArgs e)
    {
      if (this.btnSUIDLock.IsChecked.Value)
      {
        this.txtSUID.IsEnabled = true;
        this.txtSUID.Opacity = 1.0;
      }
      else
      {
        this.txtSUID.IsEnabled = false;
        this.txtSUID.Opacity = 0.5;
      }
    }

    private void LoadDropPanelList(string parameter, string searchvalue)
    {
      this.m_eoType = parameter;
      if (parameter.Equals("RefPhy1") || parameter.Equals("RefPhy2"))
      {
        this.listRefPhy = OrdersData.GetPhysicians(searchvalue);
      }
      else
      {
        if (!parameter.Equals("ICD9"))
          return;
        this.listICD9 = OrdersData.GetICD9s(this.txtfindICDCode.Text, this.txtfindICDDescription.Text);
        foreach (Node node1 in this.ICD9NodeList)
        {
          foreach (ICD9 icD9 in this.listICD9)
          {
            if (node1.ID == icD9.Code)
              icD9.Checked = true;
          }
        }
      }
    }

    private void FindRefPhyCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = true;
      e.Handled = true;
    }

    private void FindRefPhyCmd_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      try
      {
        string str = e.Parameter.ToString();
        if (str.Equals("RefPhy1"))
        {
          this.txtfindReferring.Text = this.m_eoOrderDetail.ReferringPhysician;
          this.LoadDropPanelList(str, this.m_eoOrderDetail.ReferringPhysician);
        }
        else if (str.Equals("RefPhy2"))
        {
          this.txtfindReferring.Text = this.m_eoOrderDetail.SecondPhysician;
          this.LoadDropPanelList(str, this.m_eoOrderDetail.SecondPhysician);
        }
        this.xamDataGrid_findRefphy.DataSource = this.listRefPhy;
      }
      catch
      {
      }
    }

    private void btnSearchReferring_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        this.LoadDropPanelList(this.m_eoType, this.txtfindReferring.Text);
        this.xamDataGrid_findRefphy.DataSource = this.listRefPhy;
      }
      catch
      {
      }
    }

    private void xamDataGrid_findRefphy_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      try
      {
        string type = this.m_eoType;
        if (!(((Infragistics.Windows.DataPresenter.XamDataGrid) sender).ActiveRecord is Infragistics.Windows.DataPresenter.DataRecord activeRecord))
          return;
        Physician physician = (Physician) activeRecord.DataItem;
        if (physician == null)
          return;
        if (string.IsNullOrEmpty(physician.NPI))
        {
          Utils.ShowMessage(Functions.GetString("resEdtOrdrNeedNPI"), MessageBoxImage.Asterisk);
        }
        else
        {
          if (type.Equals("RefPhy1"))
          {
            this.m_eoOrderDetail.ReferringPhysician = physician.Name;
            this.m_eoOrderDetail.ReferringNPI = physician.NPI;
          }
          else if (type.Equals("RefPhy2"))
          {
            this.m_eoOrderDetail.RequestingPhysician = physician.Name;
            this.m_eoOrderDetail.SecondPhysician = physician.Name;
            this.m_eoOrderDetail.SecondNPI = physician.NPI;
          }
          if (this.dropPanelFindReferring1.Visibility != Visibility.Visible)
            return;
          this.btnhideHeaderFindReferring1.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
        }
      }
      catch
      {
      }
    }

    private void btnFindICDCodes_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        this.txtfindICDCode.Text = "";
        this.txtfindICDDescription.Text = "";
        List<Node> nodeList = new List<Node>();
        foreach (Node node in this.ICD9NodeList)
        {
          if (node.IsSelected)
            nodeList.Add(node);
        }
        this.LoadDropPanelList("ICD9", "");
        using (List<Node>.Enumerator enumerator = nodeList.GetEnumerator())
        {
          while (enumerator.MoveNext())
          {
            Node icd2 = enumerator.Current;
            IEnumerable<ICD9> source = Enumerable.Where<ICD9>((IEnumerable<ICD9>) this.listICD9, (Func<ICD9, bool>) (ic => ic.Code == icd2.ID));
            if (source != null && Enumerable.Count<ICD9>(source) == 1)
            {
              Enumerable.First<ICD9>(source).Checked = true;
            }
            else
            {
              ICD9 icD9 = new ICD9(icd2.ID, icd2.Title, true);
              icD9.Checked = true;
              this.listICD9.Add(icD9);
            }
          }
        }
        this.xamDataGrid_findICDCodes.DataSource = this.listICD9;
      }
      catch
      {
      }
    }

    private void btnSearchICDCodes_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        ObservableCollection<ICD9> observableCollection = new ObservableCollection<ICD9>();
        foreach (ICD9 icD9 in this.listICD9)
        {
          if (icD9.Checked)
            observableCollection.Add(icD9);
        }
        this.LoadDropPanelList("ICD9", this.txtfindICDCode.Text);
        using (IEnumerator<ICD9> enumerator = observableCollection.GetEnumerator())
        {
          while (enumerator.MoveNext())
          {
            ICD9 icd = enumerator.Current;
            IEnumerable<ICD9> source = Enumerable.Where<ICD9>((IEnumerable<ICD9>) this.listICD9, (Func<ICD9, bool>) (ic => ic.Code == icd.Code));
            if (source != null && Enumerable.Count<ICD9>(source) == 1)
            {
              Enumerable.First<ICD9>(source).Checked = true;
            }
            else
            {
              icd.Checked = true;
              this.listICD9.Insert(0, icd);
            }
          }
        }
        this.xamDataGrid_findICDCodes.DataSource = this.listICD9;
      }
      catch
      {
      }
    }

    private void btnSelectICDCodes_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        this.ICD9NodeList.Clear();
        foreach (ICD9 icD9 in this.listICD9)
        {
          if (icD9.Checked)
          {
            Node node = new Node(icD9.Code, icD9.Desc);
            node.IsSelected = true;
            this.ICD9NodeList.Add(node);
          }
        }
        this.lbICD9.ItemsSource = this.ICD9NodeList;
        if (this.dropPanelICDCodes.Visibility != Visibility.Visible)
          return;
        this.btnhideHeaderICDCodes.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
      }
      catch
      {
      }
    }

    private void GetICD9NodeList(string icdCodes)
    {
      if (string.IsNullOrEmpty(icdCodes))
        return;
      string[] strArray = icdCodes.Split('|');
      string icdDescByCode = "";
      foreach (string icdCode in strArray)
      {
        icdDescByCode = OrdersData.GetICD9DescByCode(icdCode);
        Node node = new Node(icdCode, icdDescByCode);
        node.IsSelected = true;
        this.ICD9NodeList.Add(node);
      }
    }

    public string ComposeICD9ListToStr()
    {
      string str = "";
      foreach (Node icD9Node in this.ICD9NodeList)
        str = str + icD9Node.ID + "|";
      return str.TrimEnd('|');
    }

    private void AddPatProcCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = true;
      e.Handled = true;
    }

    private void AddPatProcCmd_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      try
      {
        string str = e.Parameter.ToString();
        this.m_noFindPatORProcVM = new FindPatProcViewModel(str);
        this.dropPanelFindProcedure.DataContext = this.m_noFindPatORProcVM;
        this.m_noOrderVM = new ReschdNewOrderViewModel(this.m_eoOrderDetail, false, false, false);
        this.m_noOrderVM.LoadPatProcDropPanelList(str, "", "", "");
        this.m_noFindPatORProcVM.txtLast_Code = this.m_eoOrderDetail.SchedProcStepID;
        this.comboProcedureMOD.ItemsSource = settings.ORDERMODALITY;
        this.comboProcedureMOD.IsEnabled = true;
        this.xamDataGrid_findPatProc.DataSource = this.m_noOrderVM.listProcedure;
      }
      catch
      {
      }
    }

    private void comboProcedureMOD_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      this.btnSearchFindProc.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
    }

    private void xamDataGrid_findPatProc_Initialized(object sender, Infragistics.Windows.DataPresenter.Events.FieldLayoutInitializedEventArgs e)
    {
      e.FieldLayout.Fields["ProcedureCode"].Settings.Width = new Infragistics.Windows.DataPresenter.FieldLength?(new Infragistics.Windows.DataPresenter.FieldLength(200.0));
      e.FieldLayout.Fields["ProcedureDesc"].Settings.Width = new Infragistics.Windows.DataPresenter.FieldLength?(new Infragistics.Windows.DataPresenter.FieldLength(500.0));
      e.FieldLayout.Fields["DurationMins"].Settings.Width = new Infragistics.Windows.DataPresenter.FieldLength?(new Infragistics.Windows.DataPresenter.FieldLength(120.0));
      e.FieldLayout.Fields["Modality"].Settings.Width = new Infragistics.Windows.DataPresenter.FieldLength?(new Infragistics.Windows.DataPresenter.FieldLength(120.0));
    }

    private void btnSearchFindProc_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        if (this.m_noFindPatORProcVM == null)
          return;
        this.m_noOrderVM.LoadPatProcDropPanelList("Procedure", this.m_noFindPatORProcVM.txtLast_Code, this.m_noFindPatORProcVM.txtFirst_Desc, this.m_noFindPatORProcVM.txtMod);
        this.xamDataGrid_findPatProc.DataSource = this.m_noOrderVM.listProcedure;
      }
      catch
      {
      }
    }

    private void xamDataGrid_findPatient_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      try
      {
        string type = this.m_noOrderVM.Type;
        if (!(((Infragistics.Windows.DataPresenter.XamDataGrid) sender).ActiveRecord is Infragistics.Windows.DataPresenter.DataRecord activeRecord))
          return;
        Procedure procedure = (Procedure) activeRecord.DataItem;
        if (procedure != null)
        {
          if (!this.m_eoOrderDetail.SchedProcStepID.Contains(procedure.ProcedureCode))
          {
            string str = this.m_eoOrderDetail.SchedProcStepID.EndsWith("|") ? "" : "|";
            this.m_eoOrderDetail.SchedProcStepID = this.m_eoOrderDetail.SchedProcStepID + str + procedure.ProcedureCode;
          }
          if (!this.m_eoOriginalOrder.SchedProcStepID.Contains(procedure.ProcedureCode))
          {
            string str = this.m_eoOriginalOrder.SchedProcStepID.EndsWith("|") ? "" : "|";
            this.m_eoOriginalOrder.SchedProcStepID = this.m_eoOriginalOrder.SchedProcStepID + str + procedure.ProcedureCode;
          }
          this.txtExamCode.Refresh();
        }
        if (this.dropPanelFindProcedure.Visibility != Visibility.Visible)
          return;
        this.btnhideHeaderFindPat.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
      }
      catch
      {
      }
    }

    private void txtExamCode_PreviewKeyDown(object sender, KeyEventArgs e)
    {
      if (this.m_ExamCodeLockNumber == -1)
      {
      }
      else
      {
        if (this.txtExamCode.CaretIndex <= this.m_ExamCodeLockNumber)
        {
          e.Handled = true;
        }
        else
        {
          if (e.Key != Key.Back || this.txtExamCode.CaretIndex != this.m_ExamCodeLockNumber)
            return;
          e.Handled = true;
        }
      }
    }
  }
}

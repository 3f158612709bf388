/*
 * Holds one measurement row for display: its name, nullable value, unit, z-score, predicted value,
 * range and percentage. Each of these setters raises a change notification only when the value
 * really changes. The row also carries the equations, patient inputs and related field id lists
 * used alongside it. Copy copies most of this state into another instance through its properties.
 */
#region Using Directive

using System.Collections.Generic;
using System.Windows;
using MelbeMex.AppClass;

#endregion



namespace MelbeMex.PatientStudyCentric {
  public sealed class SRImeasuredb : SyroTec.Common.BaseViewModel {
    private string _dbname;
    private string _measurement;
    private double? _value;
    private string _unit;
    private double? _zscore;
    private double? _predication;
    private double? _minvalue;
    private double? _maxvalue;
    private double? _percentage;

    public int defid { get; set; }
    public string Equation { get; set; }
    public string ZScore_Equation { get; set; }
    public double bsa { get; set; }
    public double age { get; set; }
    public int sex { get; set; }

    /// <summary>
    /// Lists of field ids that this measurement depends on. Copy shares these list references
    /// rather than duplicating them.
    /// </summary>
    public List<int> relatedFields { get; set; }
    public List<int> calBostonzFields { get; set; }
    public string category_others { get; set; }

    public string category { get; set; }
    public bool finalRpt { get; set; }
    public int? precision { get; set; }

    public string dbname {
      get { return _dbname; }
      set {
        if (_dbname != value) {
          _dbname = value;
          OnPropertyChanged("dbname");
        }
      }
    }

    public string measurement {
      get { return _measurement; }
      set {
        if (_measurement != value) {
          _measurement = value;
          OnPropertyChanged("measurement");
        }
      }
    }

    public double? value {
      get { return _value; }
      set {
        // Two nulls count as equal here, so setting null again raises nothing. NaN never equals
        // itself, so setting NaN always raises a notification.
        if (_value != value) {
          _value = value;
          OnPropertyChanged("value");
        }
      }
    }

    public string unit {
      get { return _unit; }
      set {
        if (_unit != value) {
          _unit = value;
          OnPropertyChanged("unit");
        }
      }
    }

    public double? zscore {
      get { return _zscore; }
      set {
        if (_zscore != value) {
          _zscore = value;
          OnPropertyChanged("zscore");
        }
      }
    }

    public double? predication {
      get { return _predication; }
      set {
        if (_predication != value) {
          _predication = value;
          OnPropertyChanged("predication");
        }
      }
    }

    public double? minvalue {
      get { return _minvalue; }
      set {
        if (_minvalue != value) {
          _minvalue = value;
          OnPropertyChanged("minvalue");
        }
      }
    }

    public double? maxvalue {
      get { return _maxvalue; }
      set {
        if (_maxvalue != value) {
          _maxvalue = value;
          OnPropertyChanged("maxvalue");
        }
      }
    }

    public double? percentage {
      get { return _percentage; }
      set {
        if (_percentage != value) {
          _percentage = value;
          OnPropertyChanged("percentage");
        }
      }
    }

    /// <summary>
    /// Copies from this instance into ins, not the reverse. Values go through ins's setters, so ins
    /// raises notifications only for values that differ. category, finalRpt and precision are not
    /// copied. relatedFields and calBostonzFields end up as the same list objects in both
    /// instances.
    /// </summary>
    public void Copy(SRImeasuredb ins) {
      ins.dbname = dbname;
      ins.measurement = measurement;
      ins.value = value;
      ins.unit = unit;
      ins.zscore = zscore;
      ins.predication = predication;
      ins.minvalue = minvalue;
      ins.maxvalue = maxvalue;
      ins.percentage = percentage;
      ins.defid = defid;
      ins.Equation = Equation;
      ins.ZScore_Equation = ZScore_Equation;
      ins.bsa = bsa;
      ins.age = age;
      ins.sex = sex;
      ins.relatedFields = relatedFields;
      ins.calBostonzFields = calBostonzFields;
      ins.category_others = category_others;
    }
  }
}

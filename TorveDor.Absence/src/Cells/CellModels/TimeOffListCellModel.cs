/*
 * Turns one time-off AbsenceItem into the strings and colour that a list cell binds to, and
 * computes all of them once in the constructor. Unlike the sick-leave cell, it always shows a
 * duration, shows the item's status text, and exposes the source item through Item. Each setter
 * raises PropertyChanged with a cached argument only when the value actually changes.
 */
using System;
using System.Globalization;
using CyveTix.App.Controls;
using System.Diagnostics.CodeAnalysis;
using CyveTix.App.Helpers;
using TorveDor.Absence.Cells.CellViews;
using TorveDor.Absence.Models;
using Xamarin.Forms;

namespace TorveDor.Absence.Cells.CellModels
{
  [SuppressMessage("Maintainability", "CA1506", Justification = "Cell models get many bindings")]
  public class TimeOffListCellModel : BaseCellModel<TimeOffListCell>
  {
    private string _description;
    private string _duration;
    private string _startDate;
    private string _status;
    private string _durationUnit;
    private Color _statusColor;

    public TimeOffListCellModel(AbsenceItem item, bool durationIsInHours)
    {
      Description = item.Description;

      // With no start date, StartDate is left null rather than set to an empty string.
      if(item.StartDate != null)
      {
        StartDate = DateHelper.DateOnlyFromDate(item.StartDate);
      }

      Status = item.StatusDescription;

      // A duration is always shown here, so a zero total reads as "0" with the plural unit.
      // Rounding and the singular test work as in the sick-leave cell: for example, 1.004 rounds
      // to 1 and reads as one Hour or Day.
      var duration = durationIsInHours ? item.DurationInHours : item.DurationInDays;
      duration = Math.Abs(duration);
      duration = Math.Round(duration, 2, MidpointRounding.AwayFromZero);
      Duration = duration.ToString(CultureInfo.CurrentCulture);
      if(Math.Abs(duration - 1) < .0001)
      {
        DurationUnit = durationIsInHours ? Translator.Translate("21888", "Hour") : Translator.Translate("5933", "Day");
      }
      else
      {
        DurationUnit = durationIsInHours ? Translator.Translate("1723", "Hours") : Translator.Translate("1722", "Days");
      }

      Item = item;
      // Status id 2 maps to red and 1 to green. Every other id, including unknown ones, maps to
      // yellow.
      if(item.StatusId == 2)
      {
        StatusColor = (Color) Application.Current.Resources["RedMedium"];
      }
      else if(item.StatusId == 1)
      {
        StatusColor = (Color) Application.Current.Resources["GreenMedium"];
      }
      else
      {
        StatusColor = (Color) Application.Current.Resources["Yellow"];
      }
    }

    public string Description
    {
      get => _description;
      set
      {
        // The setter skips the event when the new text is ordinally equal to the stored one.
        if(string.Equals(_description, value, StringComparison.Ordinal))
        {
          return;
        }

        _description = value;
        OnPropertyChanged(PropertyDataArgs.Description);
      }
    }

    public string Duration
    {
      get => _duration;
      set
      {
        if(string.Equals(_duration, value, StringComparison.Ordinal))
        {
          return;
        }

        _duration = value;
        OnPropertyChanged(PropertyDataArgs.Duration);
      }
    }

    public string StartDate
    {
      get => _startDate;
      set
      {
        if(string.Equals(_startDate, value, StringComparison.Ordinal))
        {
          return;
        }

        _startDate = value;
        OnPropertyChanged(PropertyDataArgs.StartDate);
      }
    }

    public string Status
    {
      get => _status;
      set
      {
        if(string.Equals(_status, value, StringComparison.Ordinal))
        {
          return;
        }

        _status = value;
        OnPropertyChanged(PropertyDataArgs.Status);
      }
    }

    public string DurationUnit
    {
      get => _durationUnit;
      set
      {
        if(string.Equals(_durationUnit, value, StringComparison.Ordinal))
        {
          return;
        }

        _durationUnit = value;
        OnPropertyChanged(PropertyDataArgs.DurationUnit);
      }
    }

    public AbsenceItem Item { get; }

    public Color StatusColor
    {
      get => _statusColor;
      set
      {
        if(_statusColor == value)
        {
          return;
        }
        _statusColor = value;
        OnPropertyChanged(PropertyDataArgs.StatusColor);
      }
    }
  }
}

/*
 * Turns one sick-leave AbsenceItem into the text, flags and colour that a list cell binds to, and
 * sets all of them once in the constructor. The constructor formats the start date and prefixes it
 * with a translated "since" when there is no end date. It picks hours or days for the duration
 * according to the caller's flag, and takes the status colour from application resources. Each
 * property setter stores its value and raises PropertyChanged with a shared, prebuilt argument
 * only when the value actually differs.
 */
using System;
using CyveTix.App.Controls;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using CyveTix.App.Helpers;
using TorveDor.Absence.Cells.CellViews;
using TorveDor.Absence.Models;
using Xamarin.Forms;

namespace TorveDor.Absence.Cells.CellModels
{
  [SuppressMessage("Maintainability", "CA1506", Justification = "Cell models get many bindings")]
  public class SickLeaveListCellModel : BaseCellModel<SickLeaveListCell>
  {
    private string _description;
    private bool _isDurationVisible;
    private bool _isStatusVisible;
    private string _startDate;
    private string _duration;
    private string _durationUnit;
    private Guid _requestId;
    private Color _statusColor;

    public SickLeaveListCellModel(AbsenceItem item, bool durationIsInHours)
    {
      Description = item.Description;
      RequestId = item.RequestId;

      // A missing end date produces the translated "since" followed by the date. Without a start
      // date the cell gets an empty string rather than null.
      if(item.StartDate != null)
      {
        StartDate = item.EndDate == null ? Translator.Translate("281", "since") + " " + DateHelper.DateOnlyFromDate(item.StartDate) : DateHelper.DateOnlyFromDate(item.StartDate);
      }
      else
      {
        StartDate = string.Empty;
      }

      // Both totals are tested, whichever unit is shown. An item with zero hours but non-zero days
      // therefore still shows a duration when durationIsInHours is true. When the duration is
      // hidden, Duration and DurationUnit stay null.
      if(item.DurationInDays == 0 && item.DurationInHours == 0)
      {
        IsDurationVisible = false;
      }
      else
      {
        IsDurationVisible = true;
        var duration = durationIsInHours ? item.DurationInHours : item.DurationInDays;
        // The sign is dropped, then the value is rounded to two places with midpoints away from
        // zero. For example, -0.999 becomes 0.999 and then 1, which takes the singular unit below.
        duration = Math.Abs(duration);
        duration = Math.Round(duration, 2, MidpointRounding.AwayFromZero);
        Duration = duration.ToString(CultureInfo.CurrentCulture);
        // A small tolerance is used instead of exact equality, so a value that rounded to 1 still
        // picks the singular word.
        if(Math.Abs(duration - 1) < .0001)
        {
          DurationUnit = durationIsInHours ? Translator.Translate("21888", "Hour") : Translator.Translate("5933", "Day");
        }
        else
        {
          DurationUnit = durationIsInHours ? Translator.Translate("1723", "Hours") : Translator.Translate("1722", "Days");
        }
      }

      // The colour follows whether a duration is shown, not the status id: green when it is shown,
      // the sick-leave resource colour otherwise.
      StatusColor = IsDurationVisible ? (Color)Application.Current.Resources["GreenMedium"] : (Color)Application.Current.Resources["RequestTypeSickLeave"];
      // Only status id 2 shows the status marker.
      IsStatusVisible = item.StatusId == 2;
    }

    public string Description
    {
      get => _description;
      set
      {
        // Ordinal comparison means no event fires when the text is unchanged, including null
        // replaced by null.
        if(string.Equals(_description, value, StringComparison.Ordinal))
        {
          return;
        }

        _description = value;
        OnPropertyChanged(PropertyDataArgs.Description);
      }
    }

    public bool IsDurationVisible
    {
      get => _isDurationVisible;
      set
      {
        if(_isDurationVisible == value)
        {
          return;
        }
        _isDurationVisible = value;
        // IsDurationNotVisible has no setter of its own, so its change is announced here together
        // with IsDurationVisible.
        OnPropertyChanged(PropertyDataArgs.IsDurationNotVisible);
        OnPropertyChanged(PropertyDataArgs.IsDurationVisible);
      }
    }

    public bool IsDurationNotVisible => !IsDurationVisible;

    public bool IsStatusVisible
    {
      get => _isStatusVisible;
      set
      {
        if(_isStatusVisible == value)
        {
          return;
        }
        _isStatusVisible = value;
        OnPropertyChanged(PropertyDataArgs.IsStatusVisible);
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

    public Guid RequestId
    {
      get => _requestId;
      set
      {
        if(_requestId == value)
        {
          return;
        }
        _requestId = value;
        OnPropertyChanged(PropertyDataArgs.RequestId);
      }
    }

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

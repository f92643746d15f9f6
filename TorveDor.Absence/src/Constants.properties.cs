#pragma warning disable

using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace TorveDor.Absence
{
  /// <summary>
  /// Contains constant <see cref="PropertyChangedEventArgs"/> for property names.
  /// This avoids reflection and allocations, allowing the weaving to perform better.
  /// </summary>
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  [GeneratedCode("PropertyChanged.Fody", "3.3.1.0")]
  [DebuggerNonUserCode]
  static class PropertyDataArgs
  {
    #pragma warning disable 8019

    internal readonly static System.ComponentModel.PropertyChangedEventArgs AddButton = new System.ComponentModel.PropertyChangedEventArgs("AddButton");
    internal readonly static System.ComponentModel.PropertyChangedEventArgs AddCommand = new System.ComponentModel.PropertyChangedEventArgs("AddCommand");
    internal readonly static System.ComponentModel.PropertyChangedEventArgs AllDay = new System.ComponentModel.PropertyChangedEventArgs("AllDay");
    internal readonly static System.ComponentModel.PropertyChangedEventArgs AllDayCommand = new System.ComponentModel.PropertyChangedEventArgs("AllDayCommand");
    internal readonly static System.ComponentModel.PropertyChangedEventArgs BalanceText = new System.ComponentModel.PropertyChangedEventArgs("BalanceText");
    internal readonly static System.ComponentModel.PropertyChangedEventArgs CancelButton = new System.ComponentModel.PropertyChangedEventArgs("CancelButton");
    internal readonly static System.ComponentModel.PropertyChangedEventArgs CancelCommand = new System.ComponentModel.PropertyChangedEventArgs("CancelCommand");
    internal readonly static System.ComponentModel.PropertyChangedEventArgs Description = new System.ComponentModel.PropertyChangedEventArgs("Description");
    internal readonly static System.ComponentModel.PropertyChangedEventArgs DescriptionField = new System.ComponentModel.PropertyChangedEventArgs("DescriptionField");
    internal readonly static System.ComponentModel.PropertyChangedEventArgs Duration = new System.ComponentModel.PropertyChangedEventArgs("Duration");
    internal readonly static System.ComponentModel.PropertyChangedEventArgs DurationLabel = new System.ComponentModel.PropertyChangedEventArgs("DurationLabel");
    internal readonly static System.ComponentModel.PropertyChangedEventArgs DurationUnit = new System.ComponentModel.PropertyChangedEventArgs("DurationUnit");
    internal readonly static System.ComponentModel.PropertyChangedEventArgs EditCommand = new System.ComponentModel.PropertyChangedEventArgs("EditCommand");
    internal readonly static System.ComponentModel.PropertyChangedEventArgs EndDate = new System.ComponentModel.PropertyChangedEventArgs("EndDate");
    internal readonly static System.ComponentModel.PropertyChangedEventArgs EndDateField = new System.ComponentModel.PropertyChangedEventArgs("EndDateField");
    internal readonly static System.ComponentModel.PropertyChangedEventArgs EndTime = new System.ComponentModel.PropertyChangedEventArgs("EndTime");
    internal readonly static System.ComponentModel.PropertyChangedEventArgs HasEndDate = new System.ComponentModel.PropertyChangedEventArgs("HasEndDate");
    internal readonly static System.ComponentModel.PropertyChangedEventArgs HasNoEndDate = new System.ComponentModel.PropertyChangedEventArgs("HasNoEndDate");
    internal readonly static System.ComponentModel.PropertyChangedEventArgs IsAllDayVisible = new System.ComponentModel.PropertyChangedEventArgs("IsAllDayVisible");
    internal readonly static System.ComponentModel.PropertyChangedEventArgs IsDurationCalculated = new System.ComponentModel.PropertyChangedEventArgs("IsDurationCalculated");
    internal readonly static System.ComponentModel.PropertyChangedEventArgs IsDurationManual = new System.ComponentModel.PropertyChangedEventArgs("IsDurationManual");
    internal readonly static System.ComponentModel.PropertyChangedEventArgs IsDurationNotVisible = new System.ComponentModel.PropertyChangedEventArgs("IsDurationNotVisible");
    internal readonly static System.ComponentModel.PropertyChangedEventArgs IsDurationVisible = new System.ComponentModel.PropertyChangedEventArgs("IsDurationVisible");
    internal readonly static System.ComponentModel.PropertyChangedEventArgs IsEndOfList = new System.ComponentModel.PropertyChangedEventArgs("IsEndOfList");
    internal readonly static System.ComponentModel.PropertyChangedEventArgs IsRefreshing = new System.ComponentModel.PropertyChangedEventArgs("IsRefreshing");
    internal readonly static System.ComponentModel.PropertyChangedEventArgs IsRetrievingNextPage = new System.ComponentModel.PropertyChangedEventArgs("IsRetrievingNextPage");
    internal readonly static System.ComponentModel.PropertyChangedEventArgs IsStatusVisible = new System.ComponentModel.PropertyChangedEventArgs("IsStatusVisible");
    internal readonly static System.ComponentModel.PropertyChangedEventArgs ListVisible = new System.ComponentModel.PropertyChangedEventArgs("ListVisible");
    internal readonly static System.ComponentModel.PropertyChangedEventArgs Message = new System.ComponentModel.PropertyChangedEventArgs("Message");
    internal readonly static System.ComponentModel.PropertyChangedEventArgs MessageVisible = new System.ComponentModel.PropertyChangedEventArgs("MessageVisible");
    internal readonly static System.ComponentModel.PropertyChangedEventArgs NextPageCommand = new System.ComponentModel.PropertyChangedEventArgs("NextPageCommand");
    internal readonly static System.ComponentModel.PropertyChangedEventArgs RefreshCommand = new System.ComponentModel.PropertyChangedEventArgs("RefreshCommand");
    internal readonly static System.ComponentModel.PropertyChangedEventArgs RequestId = new System.ComponentModel.PropertyChangedEventArgs("RequestId");
    internal readonly static System.ComponentModel.PropertyChangedEventArgs SaveCommand = new System.ComponentModel.PropertyChangedEventArgs("SaveCommand");
    internal readonly static System.ComponentModel.PropertyChangedEventArgs ShowDescription = new System.ComponentModel.PropertyChangedEventArgs("ShowDescription");
    internal readonly static System.ComponentModel.PropertyChangedEventArgs SickLeaveList = new System.ComponentModel.PropertyChangedEventArgs("SickLeaveList");
    internal readonly static System.ComponentModel.PropertyChangedEventArgs StartDate = new System.ComponentModel.PropertyChangedEventArgs("StartDate");
    internal readonly static System.ComponentModel.PropertyChangedEventArgs StartDateField = new System.ComponentModel.PropertyChangedEventArgs("StartDateField");
    internal readonly static System.ComponentModel.PropertyChangedEventArgs StartDateLabel = new System.ComponentModel.PropertyChangedEventArgs("StartDateLabel");
    internal readonly static System.ComponentModel.PropertyChangedEventArgs StartTime = new System.ComponentModel.PropertyChangedEventArgs("StartTime");
    internal readonly static System.ComponentModel.PropertyChangedEventArgs Status = new System.ComponentModel.PropertyChangedEventArgs("Status");
    internal readonly static System.ComponentModel.PropertyChangedEventArgs StatusColor = new System.ComponentModel.PropertyChangedEventArgs("StatusColor");
    internal readonly static System.ComponentModel.PropertyChangedEventArgs TapCommand = new System.ComponentModel.PropertyChangedEventArgs("TapCommand");
    internal readonly static System.ComponentModel.PropertyChangedEventArgs TimeOffList = new System.ComponentModel.PropertyChangedEventArgs("TimeOffList");
    internal readonly static System.ComponentModel.PropertyChangedEventArgs Titlebar = new System.ComponentModel.PropertyChangedEventArgs("Titlebar");
    #pragma warning restore 8019

  }
}

/*
 * Popup that offers a fixed list of four part types, each a one-letter code with a translated
 * description. The list is rebuilt every time the view appears. Tapping an entry raises
 * PartTypeSelected with that entry and then closes the popup.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.App.Helpers;
using Xamarin.Forms;

namespace Calvetro.FieldService.ViewModels
{
  public class PartType
  {
    public string Code { get; set; }
    public string PartDescription { get; set; }
    public PartType()
    {

    }
  }
  public class PartTypeBrowserViewModel : BasePopupViewModel, IPartTypeBrowserViewModel
  {
    public event EventHandler<PartType> PartTypeSelected;

    public PartTypeBrowserViewModel()
    {
      TapCommand = new Command<PartType>(HandleItemTapped);
      PartTypes = new ObservableCollection<PartType>();

      SetTitle(Translator.Translate("38960", "Part type"));
    }

    protected override void OnViewIsAppearing(object sender, EventArgs e)
    {
      base.OnViewIsAppearing(sender, e);
      PartTypes = GetData();
    }

    /// <summary>
    /// Builds a new collection on each call, with descriptions translated at call time. The codes
    /// A, D, E and R are fixed in code, not loaded from data.
    /// </summary>
    public static ObservableCollection<PartType> GetData()
    {
      var result = new ObservableCollection<PartType>()
      {
        new PartType()
        {
          Code = "A",
          PartDescription = Translator.Translate("39057", "Add Child")
        },
        new PartType()
        {
          Code = "D",
          PartDescription = Translator.Translate("16636", "Delete")
        },
        new PartType()
        {
          Code = "E",
          PartDescription = Translator.Translate("38988", "Expendable")
        },
        new PartType()
        {
          Code = "R",
          PartDescription = Translator.Translate("29658", "Replacement")
        }
      };
      return result;
    }

    /// <summary>
    /// The event is raised before Close, so subscribers receive the chosen part type while the
    /// popup is still open.
    /// </summary>
    private void HandleItemTapped(PartType partType)
    {
      PartTypeSelected?.Invoke(this, partType);
      Close(true);
    }
    private ObservableCollection<PartType> partTypes;

    public ObservableCollection<PartType> PartTypes
    {
      get { return partTypes; }
      set
      {
        if (Equals(partTypes, value)) return;
        partTypes = value;
        OnPropertyChanged();
      }
    }

    public ICommand TapCommand { get; }
  }
}

/*
 * A named, observable group of tab items for a springboard. It raises change events for its items
 * and for its display flags. The constructor derives both flags from the name. With ("", true),
 * the label is hidden and the separator is shown; with ("Tools", true), the label is shown and the
 * separator is hidden.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using CyveTix.App.Models;
using CyveTix.App.ViewModels.BaseClasses;

namespace CyveTix.App.ViewModels
{
	public class SpringboardGroup : ObservableCollection<TabItem>
	{
		private string _name;
		private bool _showNameLabel;
		private bool _showSeperatorLine;

		public string Name
		{
			get => _name;
			set
			{
				if (string.Equals(_name, value, System.StringComparison.Ordinal))
					return;
				_name = value;
				// ObservableCollection exposes property notification only through this protected
				// overload, which takes event args.
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(Name)));
			}
		}

		public bool IsNameVisible
		{
			get => _showNameLabel;
			set
			{
				if (_showNameLabel == value)
					return;
				_showNameLabel = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsNameVisible)));
			}
		}

		public bool IsSeperatorVisible
		{
			get => _showSeperatorLine;
			set
			{
				if (_showSeperatorLine == value)
					return;
				_showSeperatorLine = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsSeperatorVisible)));
			}
		}

		public SpringboardGroup(string name, bool showSeparator = true)
		: base()
		{
			Name = name;
			IsNameVisible = !string.IsNullOrWhiteSpace(name);
			// This relies on IsNameVisible being set on the line above. Setting Name later does
			// not recompute either flag.
			IsSeperatorVisible = showSeparator && !IsNameVisible;
		}
	}
}

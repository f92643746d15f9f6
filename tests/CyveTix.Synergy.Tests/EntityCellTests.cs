using System;
using System.Collections.Generic;
using CyveTix.App.Helpers;
using CyveTix.Synergy.Controls.CellModels;
using CyveTix.Synergy.Controls.Controls.CellModels;
using CyveTix.Synergy.Controls.ViewModels;
using CyveTix.Synergy.Repositories;
using CyveTix.Synergy.DataModels;
using Xunit;

namespace CyveTix.Synergy.Tests
{
    /// <summary>
    /// The entity cells that edit forms build per property: each pick lands in the property.
    /// </summary>
    public class EntityCellTests
    {
        private readonly Host _host = Host.Start();

        // The document's rights type combo: the stored value is shown without being reported as a
        // change, and a pick writes the number back and tells the form to rebuild its rights cells.
        [Fact]
        public void ComboCell_ShowsTheStoredEntry_AndWritesAPickBack()
        {
            var property = new EntityProperty<int?>
            {
                Name = "ViewRightsType",
                DataType = DataType.Int,
                SelectionValues = new List<SelectionValue>
                {
                    new SelectionValue { Value = "2", Description = "Universal" },
                    new SelectionValue { Value = "3", Description = "Role" },
                },
            };
            property.SetInitialValue(2);
            var changes = 0;
            var cell = new ComboCellModel(property);
            cell.OnValueChanged += (s, e) => changes++;

            Assert.Same(property.SelectionValues[0], cell.SelectedValue);
            cell.Refresh();
            Assert.Equal(0, changes);

            cell.SelectedValue = cell.Items[1];
            Assert.Equal(3, property.Value);
            Assert.Equal(1, changes);
        }

        // A date with its related time: the date and the time picked are written to the two
        // properties, the time on the picked day, and clearing the date empties it.
        [Fact]
        public void DateTimeCell_WritesDateAndTimeBack_AndClears()
        {
            var time = new EntityProperty<DateTime?> { Name = "StartTime", DataType = DataType.Time };
            var date = new EntityProperty<DateTime?> { Name = "StartDate", DataType = DataType.Date, RelatedProperty = time };
            date.SetInitialValue(new DateTime(2026, 3, 2));
            var changes = 0;
            var cell = new DateTimeCellModel(date);
            cell.ValueChanged += (s, e) => changes++;

            Assert.Equal(new DateTime(2026, 3, 2), cell.DateValue);
            Assert.True(cell.TimeVisible);
            cell.DateValue = new DateTime(2026, 3, 5, 17, 0, 0);
            cell.TimeValue = new TimeSpan(9, 30, 0);
            Assert.Equal(new DateTime(2026, 3, 5), date.Value);
            Assert.Equal(new DateTime(2026, 3, 5, 9, 30, 0), time.Value);
            Assert.Equal(2, changes);

            cell.ClearDateCommand.Execute(null);
            Assert.Null(date.Value);

            // An all-day request hides the time part.
            cell.SetData(date, false);
            Assert.False(cell.TimeVisible);
            Assert.False(cell.SeparatorVisible);
        }

        // In an edit form a tap toggles the property; in a card (inCell) the box is read-only.
        [Fact]
        public void CheckViewCell_TogglesInAForm_AndIsReadOnlyInACard()
        {
            var property = new EntityProperty<bool> { Name = "FreeBoolField_01", DataType = DataType.Bool };
            var cell = new CheckViewCellModel(property);
            cell.CheckTappedCommand.Execute(null);
            Assert.True(property.Value);
            Assert.True(cell.YesVisible);

            var card = new CheckViewCellModel(property, true);
            Assert.True(card.IsViewMode);
            Assert.True(card.IsDisabled);
            card.CheckTappedCommand.Execute(null);
            Assert.True(property.Value);
        }

        // The hour entry clears an account when its project is cleared: Clear empties the
        // property and reports it with no row, as the clear button does.
        [Fact]
        public void BrowserCell_ClearEmptiesThePropertyAndReportsNoRow()
        {
            var property = new EntityProperty<string> { Name = "ProjectNumber", DataType = DataType.String, IsBrowseable = true };
            property.SetInitialValue("P100");
            property.BrowserDisplayDescription = "Bridge";
            var cell = new EntityBrowserCellModel(property, 1, "1", Fake<IEntityRepository>.Create().Object, Fake<INavigationService>.Create().Object);
            BrowserEventArgs cleared = null;
            cell.OnValueCleared += (s, e) => cleared = (BrowserEventArgs)e;

            cell.Clear();
            Assert.Null(property.Value);
            Assert.Equal(string.Empty, cell.BrowseDescription);
            Assert.NotNull(cleared);
            Assert.Null(cleared.Row);
        }
    }
}

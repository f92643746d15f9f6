using System;
using System.Linq;
using Calvetro.FieldService.Helpers.Collections;
using Calvetro.FieldService.Repositories;
using CyveTix.App;
using DryIoc;
using Xunit;

namespace FieldService.Jobs.Tests
{
    /// <summary>Lines added on the phone (issue 42): back from the server's work list, they carry their item's unit.</summary>
    public partial class FieldServiceJobsTests
    {
        [Fact]
        public void LinesAddedOnThePhoneComeBackWithTheirItemsUnit()
        {
            OpenOrder();
            Tap("tap: (RoundButtonView_btn)");
            Tap("tap: Add Hour");
            Tap("row: Travel hour | SRV-TRV");
            Tap("button: Done");
            Tap("tap: (RoundButtonView_btn)");
            Tap("tap: Add Material");
            Tap("row: Hydraulic oil per litre | Code: | OIL-1L");
            Tap("button: Done");

            var work = IoC.Container.Resolve<IWorkRepository>();
            var card = Run(async () =>
            {
                await work.GetWorkList(GroupTypes.All);
                return await work.GetMainCardFromDatabase(Guid.Parse(Job1), false);
            });
            Assert.Equal(new[] { "hour", "l" }, new[] { "SRV-TRV", "OIL-1L" }.Select(code => card.Lines.Single(l => l.ItemCode == code).ItemUnit));
        }
    }
}

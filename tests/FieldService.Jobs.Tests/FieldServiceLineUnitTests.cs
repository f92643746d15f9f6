using System.Linq;
using Xunit;

namespace FieldService.Jobs.Tests
{
    /// <summary>Lines added on the phone: back from the server's work list, they carry their item's unit.</summary>
    public partial class FieldServiceJobsTests
    {
        [Fact]
        public void LinesAddedOnThePhoneComeBackWithTheirItemsUnit()
        {
            OpenOrder();
            AddLine("Add Hour", "row: Travel hour | SRV-TRV");
            AddLine("Add Material", "row: Hydraulic oil per litre | Code: | OIL-1L");

            var card = CardFromWorkList(Job1);
            Assert.Equal(new[] { "hour", "l" }, new[] { "SRV-TRV", "OIL-1L" }.Select(code => card.Lines.Single(l => l.ItemCode == code).ItemUnit));
        }
    }
}

using System;
using System.Drawing;
using System.Linq;
using CYVARO.RPA.Java;
using CYVARO.RPA.WinAutomation.CommonUtility;
using Xunit;

namespace CYVARO.RPA.Tests
{
    /// <summary>
    /// Java elements through 020's JavaNode over the Access Bridge stand-in, which plays the two JVMs of
    /// stubs/WindowsAccessBridgeInterop/java-tree.json (copied beside the tests).
    /// </summary>
    public class JavaNodeTests
    {
        private const string OrderEntry = @"{""role"":""frame"",""name"":""Order Entry""}";

        private static JavaNode Find(params string[] steps)
        {
            return new JavaNode("[" + string.Join(",", steps) + "]").FindAll(null, 1, 500).FirstOrDefault() as JavaNode;
        }

        [Fact]
        public void SelectorFindsTheElementInTheJvmThatHoldsIt()
        {
            var note = Find(@"{""role"":""frame"",""name"":""Notes""}", @"{""role"":""text""}");
            Assert.Equal("Note", note.Name);
            var save = Find(OrderEntry, @"{""role"":""push button"",""name"":""Save""}");
            Assert.Equal(new Rectangle(600, 530, 100, 30), save.GetRegion(3));
            Assert.Null(Find(OrderEntry, @"{""role"":""push button"",""name"":""Print""}"));
        }

        [Fact]
        public void TextIsSetOnlyWhereJavaTakesIt()
        {
            var customer = Find(OrderEntry, @"{""role"":""text"",""name"":""Customer name""}");
            customer.SetText("ACME", 0, false);
            Assert.Equal("ACME", Find(OrderEntry, @"{""name"":""Customer name""}").GetText());

            var order = Find(OrderEntry, @"{""role"":""text"",""name"":""Order number""}");
            var e = Assert.Throws<AutomationException>(() => order.SetText("SO-2", 0, false));
            Assert.Equal(eErrorMessageType.setTextContentsFailed, e.ErrorMessageType);
            Assert.Equal("SO-1001", order.GetText());
        }

        [Fact]
        public void CheckStateIsReadFromTheCurrentValue()
        {
            Assert.Equal("✓", Find(OrderEntry, @"{""name"":""Pay by card""}").GetElementCheck());
            Assert.Equal("X", Find(OrderEntry, @"{""name"":""Pay in cash""}").GetElementCheck());
            var e = Assert.Throws<AutomationException>(() => Find(OrderEntry, @"{""name"":""Save""}").GetElementCheck());
            Assert.Equal(eErrorMessageType.ElementTypeMismatch, e.ErrorMessageType);
        }

        [Fact]
        public void ListSelectionByNameOrIndex()
        {
            var list = Find(OrderEntry, @"{""role"":""list"",""name"":""Colour""}");
            Assert.Equal("Red", list.GetElementSelect());
            list.SetElementSelect(1, "Blue");
            Assert.Equal("Blue", list.GetElementSelect());
            Assert.Equal("Blue", list.GetText());
            list.SetElementSelect(0, "1");
            Assert.Equal("Green", list.GetElementSelect());
            var e = Assert.Throws<AutomationException>(() => list.SetElementSelect(0, "3"));
            Assert.Equal(eErrorMessageType.InputIDXOutOfRange, ((RPAException)e.InnerException).ErrorMessageType);
        }

        [Fact]
        public void ANodesOwnSelectorFindsItAgain()
        {
            var cell = Find(OrderEntry, @"{""role"":""table""}", @"{""name"":""5""}");
            var selector = cell.NodeSelector;
            Assert.Contains(@"""row"": ""1""", selector);
            var again = new JavaNode(selector).FindAll(null, 1, 500).Single() as JavaNode;
            Assert.Equal(cell.GetRegion(3), again.GetRegion(3));
        }
    }
}

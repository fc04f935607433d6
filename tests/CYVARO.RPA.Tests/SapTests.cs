using CYVARO.RPA.Plugin.Core.Commons;
using CYVARO.RPA.Plugin.SAP;
using wQQNukFM9K5YXjRvSaB;
using Xunit;

namespace CYVARO.RPA.Tests
{
    /// <summary>
    /// The SAP pieces that need no SAP GUI: a SAP control's selector property in its Props form (015
    /// SapSelectorItemProperty). Attaching to SAP GUI goes through COM (the Running Object Table), so
    /// the nodes and handlers are followed through the code (README).
    /// </summary>
    public class SapTests
    {
        [Fact]
        public void SelectorPropertyGivesItsPropsWithAccurateAsTheCatalogText()
        {
            SapSelectorItemProperty property = new SapSelectorItemProperty("id", "wnd[0]/usr/txtRSYST-BNAME");

            Props props = property.Convert2Props();
            Assert.Equal("id", props.Name);
            Assert.Equal("wnd[0]/usr/txtRSYST-BNAME", props.Value);
            Assert.Equal(MessageCatalog.O7OFVAraEW(2572), props.Pattern);
            Assert.Equal(MessageCatalog.O7OFVAraEW(988), props.Accurate);

            property.Accurate = false;
            Assert.Equal(MessageCatalog.O7OFVAraEW(974), property.Convert2Props().Accurate);
        }
    }
}

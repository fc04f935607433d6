using CYVARO.RPA.Plugin.Core.Commons;
using CYVARO.RPA.Plugin.SAP;
using CYVARO.RPA.SAP;
using Newtonsoft.Json;
using wQQNukFM9K5YXjRvSaB;
using Xunit;

namespace CYVARO.RPA.Tests
{
    /// <summary>
    /// The SAP pieces that need no SAP GUI: the selector steps of a SAP control (020 SAPSelectorItem, which
    /// both SapGuiNode classes build their selectors from) and a selector property in its Props form (015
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

        [Fact]
        public void ControlStepByIdRoundTripsThroughTheSelectorText()
        {
            // The node's selector: the window's step, then the control's step by its id.
            Selector built = new Selector("[{\"path\":\"C:\\\\SAP\\\\saplogon.exe\",\"appname\":\"sap\",\"classname\":\"SAP_FRONTEND_SESSION\",\"name\":\"SAP Easy Access\"}]");
            built.Add(new SAPSelectorItem("wnd[0]/tbar[0]/btn[3]"));

            Selector read = new Selector(built.ToString());
            Assert.Equal(2, read.Count);
            Assert.Equal("{\"id\":\"wnd[0]/tbar[0]/btn[3]\"}", read[1].json.ToString(Formatting.None));
            Assert.Null(read[1].Selector);
            Assert.Equal("SAP Easy Access", read[0].Properties.Find(p => p.Name == "name").Value);
        }

        [Fact]
        public void StepCopiedFromAPathTypeNameStepSharesItsPropertiesAndState()
        {
            SelectorItem step = new Selector("[{\"path\":\"saplogon.exe\",\"type\":\"sap\",\"name\":\"SAP Easy Access\"}]")[0];

            SAPSelectorItem copy = new SAPSelectorItem(step);
            Assert.Equal("sap", copy.Selector);
            Assert.False(copy.CanDisable);
            Assert.Equal(step.json.ToString(), copy.json.ToString());

            // One store: switching the copy off switches the step off, and a property added to one is in both.
            copy.Enabled = false;
            Assert.False(step.Enabled);
            copy.Properties.Add(new SelectorItemProperty("classname", "SAP_FRONTEND_SESSION"));
            Assert.Equal("SAP_FRONTEND_SESSION", (string)step.json["classname"]);
        }
    }
}

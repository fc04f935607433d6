using System;
using System.Linq;
using CYVARO.RPA.Plugin.Mobile.Selector;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CYVARO.RPA.Tests
{
    /// <summary>023: the selector item the models build for a captured mobile element (AndroidSelectorItem
    /// is internal to the core library, so it is created by reflection).</summary>
    public class MobileSelectorTests
    {
        /// <summary>
        /// AndroidSelectorItem is internal, so the type is looked up by name; instances and
        /// property reads go through reflection.
        /// </summary>
        private static readonly Type Android = typeof(MobileSelectorItem).Assembly.GetType("CYVARO.RPA.Plugin.Mobile.Selector.AndroidSelectorItem");

        private static object Get(object item, string property) => Android.GetProperty(property).GetValue(item);

        [Fact]
        public void AndroidSelectorItem_OfAnElement_LocksOnItsNonEmptyFieldsInSelectorOrder()
        {
            var element = new MobileElement { ClassName = "android.widget.Button", Id = "com.app:id/ok", ControlType = "Button", NthChildIndex = "2", Text = "确定", Desc = "" };
            var item = (MobileSelectorItem)Activator.CreateInstance(Android, element);

            // The empty Desc gets no property. Id maps to resource-id, ControlType to name and
            // NthChildIndex to index, in this fixed order.
            Assert.Equal(new[] { "class", "resource-id", "name", "index", "text" }, item.Properties.Select(p => p.Name));
            // Properties built from an element stay enabled and cannot be disabled, though the
            // item itself can.
            Assert.All(item.Properties, p => { Assert.True(p.Enabled); Assert.False(p.CanDisable); });
            Assert.True(item.Enabled);
            Assert.True(item.CanDisable);
            Assert.Equal("{\"class\":\"android.widget.Button\",\"resource-id\":\"com.app:id/ok\",\"name\":\"Button\",\"index\":\"2\",\"text\":\"确定\"}",
                item.json.ToString(Newtonsoft.Json.Formatting.None));
            Assert.DoesNotContain("\n", item.DisplayName);
            Assert.Equal(item.DisplayName, item.ToString());
            Assert.Equal("com.app:id/ok", Get(item, "ID"));
            Assert.Equal("Button", Get(item, "Name"));
            Assert.Equal("2", Get(item, "Index"));
            // An empty Desc reads back as null, not as an empty string.
            Assert.Null(Get(item, "Description"));
        }

        [Fact]
        public void SelectorItemFromJson_KeepsOnlyEnabledAttributesInItsJson_AndAnAndroidItemSharesThem()
        {
            var item = new MobileSelectorItem(JObject.Parse("{\"ControlType\":\"Button\",\"text\":\"OK\",\"content-desc\":\"ok\"}"));
            Assert.True(item.Properties.All(p => p.Enabled && p.CanDisable));

            // Disabling content-desc drops it from json, while its ToString still shows "key":
            // "value".
            item.Properties[2].Enabled = false;
            Assert.Equal("{\"ControlType\":\"Button\",\"text\":\"OK\"}", item.json.ToString(Newtonsoft.Json.Formatting.None));
            Assert.Equal("\"content-desc\": \"ok\"", item.Properties[2].ToString());
            // A property made from just a name and a value starts disabled.
            Assert.False(new MobileSelectorItemProperty("ControlType", "Button").Enabled);

            // The Android item shares the source item's properties, so later edits to values and
            // Enabled show through it.
            var android = Activator.CreateInstance(Android, item);
            Assert.Equal("ok", Get(android, "Description"));
            item.Properties[1].Value = "Cancel";
            Assert.Equal("Cancel", Get(android, "Text"));
            item.Enabled = true;
            Assert.True(((MobileSelectorItem)android).Enabled);
        }
    }
}

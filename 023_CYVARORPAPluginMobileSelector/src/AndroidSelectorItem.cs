/*
 * Builds Android selector items, each a selector step described as a list of attribute name/value
 * properties keyed by Android UI attribute names such as resource-id and content-desc. An item can
 * be created empty, wrapped around an existing generic item, or built from a captured
 * MobileElement. The read-only accessors look up values in the inherited Properties list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CYVARO.RPA.Plugin.Mobile.Selector
{
    class AndroidSelectorItem : MobileSelectorItem
    {

        public const string NAME = "name";
        public const string RESOURCE_ID = "resource-id";
        public const string ACCESSIBILITY_ID = "accessibility-id";
        public const string INDEX = "index";
        public const string CLASS = "class";
        public const string DESC = "content-desc";
        public const string TEXT = "text";

        /// <summary>
        /// Each accessor returns the value of the first property with that key, or null when there
        /// is none; disabled properties still count.
        /// </summary>
        public String Name => this.Properties.Where(x => x.Name == NAME).FirstOrDefault()?.Value;
        public String ID => this.Properties.Where(x => x.Name == RESOURCE_ID).FirstOrDefault()?.Value;
        public String Accessibility_ID => this.Properties.Where(x => x.Name == ACCESSIBILITY_ID).FirstOrDefault()?.Value;
        public String ClassName => this.Properties.Where(x => x.Name == CLASS).FirstOrDefault()?.Value;
        public String Description => this.Properties.Where(x => x.Name == DESC).FirstOrDefault()?.Value;
        public String Index => this.Properties.Where(x => x.Name == INDEX).FirstOrDefault()?.Value;
        public String Text => this.Properties.Where(x => x.Name == TEXT).FirstOrDefault()?.Value;

        public AndroidSelectorItem() : base()
        {

        }

        /// <summary>
        /// Shares the source item's Properties list instead of copying it, so adding or removing
        /// properties through either object affects both.
        /// </summary>
        public AndroidSelectorItem(MobileSelectorItem item) : base()
        {
            this.SetBackingFieldValues(item._backingFieldValues);
            this.Properties = item.Properties;
        }

        /// <summary>
        /// Only non-empty element fields become properties, in a fixed order; for example, an
        /// element with ClassName android.widget.Button and Text OK yields class and then text. The
        /// element's ControlType is stored under the name key.
        /// </summary>
        public AndroidSelectorItem(MobileElement element) : base()
        {
            this.Properties = new List<MobileSelectorItemProperty>();
            if (!string.IsNullOrEmpty(element.ClassName))
                this.Properties.Add(new MobileSelectorItemProperty(CLASS, element.ClassName));
            if (!string.IsNullOrEmpty(element.Id))
                this.Properties.Add(new MobileSelectorItemProperty(RESOURCE_ID, element.Id));
            if (!string.IsNullOrEmpty(element.ControlType))
                this.Properties.Add(new MobileSelectorItemProperty(NAME, element.ControlType));
            if (!string.IsNullOrEmpty(element.NthChildIndex))
                this.Properties.Add(new MobileSelectorItemProperty(INDEX, element.NthChildIndex));
            if (!string.IsNullOrEmpty(element.Text))
                this.Properties.Add(new MobileSelectorItemProperty(TEXT, element.Text));
            if (!string.IsNullOrEmpty(element.Desc))
                this.Properties.Add(new MobileSelectorItemProperty(DESC, element.Desc));
            // Turns every property on and locks it, overriding the base constructor's disabling of
            // properties named ControlType, while the item itself stays disableable.
            foreach (var item in this.Properties)
            {
                item.Enabled = true;
                item.CanDisable = false;
            }
            this.Enabled = true;
            this.CanDisable = true;
        }
    }
}

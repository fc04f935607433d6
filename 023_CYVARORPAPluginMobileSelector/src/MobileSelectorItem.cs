/*
 * Models one selector step as an observable item holding named string properties that can be
 * switched off one by one. Properties come from a JSON object or are assigned directly. The json
 * getter gathers the enabled properties back into a JObject, which DisplayName and ToString render
 * on one line. Flags and property fields are stored through GetProperty/SetProperty.
 */
using CYVARO.RPA; // ObservableObject: CYVARO.RPA.ObservableObject (020), the one copy of Plugin.Core.GuiBase's
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace CYVARO.RPA.Plugin.Mobile.Selector
{
    public class MobileSelectorItem : ObservableObject
    {
        [JsonIgnore]
        public bool Enabled
        {
            get { return GetProperty<bool>(); }
            set { SetProperty(value); }
        }

        [JsonIgnore]
        public bool CanDisable
        {
            get { return GetProperty<bool>(); }
            set { SetProperty(value); }
        }

        [JsonIgnore]
        public List<MobileSelectorItemProperty> Properties { get; set; }

        public MobileSelectorItem()
        {
            Enabled = true;
        }

        /// <summary>
        /// Each top-level key becomes a property holding the token's text, so nested objects or
        /// arrays are kept as serialized strings; all properties start enabled and switchable.
        /// </summary>
        public MobileSelectorItem(JObject o) : base()
        {
            Properties = new List<MobileSelectorItemProperty>();
            foreach (var item in o)
                Properties.Add(new MobileSelectorItemProperty(item.Key, item.Value.ToString()));
            Properties.ForEach(p =>
            {
                p.Enabled = true;
                p.CanDisable = true;
            });
        }

        [JsonIgnore]
        public JObject json
        {
            // Skips disabled properties; for example, class=android.widget.Button enabled and
            // text=OK disabled give {"class": "android.widget.Button"}. Properties must be
            // non-null, and two enabled properties with the same name make JObject construction
            // throw.
            get
            {
                var jObj = new List<JProperty>();
                foreach (var p in Properties)
                    if (p.Enabled)
                        jObj.Add(p.json);
                return new JObject(jObj);
            }
        }

        /// <summary>
        /// Removes line breaks from the indented JSON so the item reads as a single line; the
        /// indentation spaces remain.
        /// </summary>
        public String DisplayName => json.ToString().Replace(Environment.NewLine, "").Trim();

        public override string ToString()
        {
            return DisplayName;
        }
    }

    public class MobileSelectorItemProperty : ObservableObject
    {
        public String Name
        {
            get { return GetProperty<String>(); }
            set { SetProperty(value); }
        }

        public String Value
        {
            get { return GetProperty<String>(); }
            set { SetProperty(value); }
        }

        public bool Enabled
        {
            get { return GetProperty<bool>(); }
            set { SetProperty(value); }
        }

        public bool CanDisable
        {
            get { return GetProperty<bool>(); }
            set { SetProperty(value); }
        }

        public MobileSelectorItemProperty(string name, string value)
        {
            this.Name = name;
            this.Value = value;
            // A property named ControlType starts disabled, so it stays out of json until it is
            // enabled.
            this.Enabled = name != "ControlType";
            this.CanDisable = true;
        }

        public JProperty json
        {
            get
            {
                if (!Enabled) return null;
                return new JProperty(Name, Value);
            }
        }

        public override string ToString()
        {
            // Unlike json, this renders the pair even when the property is disabled.
            return new JProperty(Name, Value).ToString();
        }
    }
}

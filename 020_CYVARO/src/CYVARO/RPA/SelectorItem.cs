/*
 * Holds one object of a selector as a list of name/value SelectorItemProperty entries, with
 * observable Enabled, CanDisable and Element values stored through the base's GetProperty and
 * SetProperty. The JObject constructor turns each key into a property that holds its value's text.
 * The json getter rebuilds an object from the enabled properties only. DisplayName and ToString
 * show that rebuilt object on one line, and Selector returns the value of the "type" property.
 */
namespace CYVARO.RPA
{
    using CYVARO.RPA.Plugin.GUI.Commons;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.CompilerServices;

    public class SelectorItem : ObservableObject
    {
        /// <summary>
        /// Left null by the parameterless constructor, in which case Selector returns null.
        /// </summary>
        private List<SelectorItemProperty> properties;

        public IGuiNode Element
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {               
                return GetProperty<IGuiNode>("Element");
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                SetProperty<IGuiNode>(value, "Element");
            }
        }

        public bool Enabled
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {                
                return GetProperty<bool>("Enabled");
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                SetProperty<bool>(value, "Enabled");
            }
        }

        public bool CanDisable
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {                
                return GetProperty<bool>("CanDisable");
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                SetProperty<bool>(value, "CanDisable");
            }
        }

        public List<SelectorItemProperty> Properties
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.properties;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.properties = value;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public SelectorItem()
        {
            this.Enabled = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public SelectorItem(JObject o)
        {
            this.Properties = new List<SelectorItemProperty>();
            using (IEnumerator<KeyValuePair<string, JToken>> enumerator = o.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    KeyValuePair<string, JToken> cur = enumerator.Current;
                    // Each value is kept as the text of its token, so types are not kept. For
                    // example, {"type":"x","idx":5} becomes ("type","x") and ("idx","5"), and json
                    // later writes "idx":"5".
                    this.Properties.Add(new SelectorItemProperty(cur.Key, cur.Value.ToString()));
                }
            }
            // The property constructor disables a property named "Type", but this loop enables and
            // unlocks every property, whatever its name.
            using (IEnumerator<SelectorItemProperty> enumerator = this.Properties.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    SelectorItemProperty cur = enumerator.Current;
                    bool enable = true;
                    cur.Enabled = enable;
                    cur.CanDisable = enable;
                }
            }
            bool enabled = true;
            this.Enabled = enabled;
            // The item can be disabled only when it has no "type" property or that value is empty.
            // An item with "type":"button" gets CanDisable false.
            bool canDisable = string.IsNullOrEmpty(this.Selector);
            this.CanDisable = canDisable;
        }

        public string Selector
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (this.Properties == null)
                {
                    return null;
                }
                // The name comparison is case-sensitive and takes the first match, so a "Type" key
                // is not found here.
                SelectorItemProperty o = this.Properties.Where<SelectorItemProperty>(e => e.Name == "type").FirstOrDefault<SelectorItemProperty>();
                if (o == null)
                {
                    return null;
                }
                return o.Value;
            }
        }

        public JObject json
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Only enabled properties are collected, because a disabled property's json is
                // null.
                List<JProperty> j = new List<JProperty>();
                foreach (SelectorItemProperty si in this.Properties)
                {
                    if (si.Enabled)
                    {
                        j.Add(si.json);
                    }
                }
                return new JObject(j);
            }
        }

        public string DisplayName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // The indented JSON is joined onto one line. Line breaks are removed, but the
                // indent spaces stay; for example, {"a":"1"} shows as {  "a": "1"}.
                return this.json.ToString().Replace(Environment.NewLine, "").Trim();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            return this.DisplayName;
        }
    }
}

/*
 * Holds one name/value pair of a selector item, with each field stored as an observable value
 * through the base's GetProperty and SetProperty. The value is always kept as text, and the object
 * constructor converts its argument with ToString. json returns a JProperty only while the pair is
 * enabled, and SelectorItem uses it to rebuild its object. ToString shows the pair whether or not
 * it is enabled.
 */
namespace CYVARO.RPA
{
    using Newtonsoft.Json.Linq;
    using System;
    using System.Runtime.CompilerServices;

    public class SelectorItemProperty : ObservableObject
    {
        public string Name
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {               
                return GetProperty<string>("Name");
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                SetProperty<string>(value, "Name");
            }
        }

        public string Value
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {                
                return GetProperty<string>("Value");
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                SetProperty<string>(value, "Value");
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

        [MethodImpl(MethodImplOptions.NoInlining)]
        public SelectorItemProperty(string name, string value)
        {
            this.Name = name;
            this.Value = value;
            // Only the exact name "Type" starts disabled; "type" and other casings start enabled.
            this.Enabled = name != "Type";
            this.CanDisable = true;
        }

        /// <summary>
        /// The plugins' CV, Windows and SAP properties build from (name, object); the value is kept
        /// as its text.
        /// </summary>
        public SelectorItemProperty(string name, object value) : this(name, value?.ToString())
        {
        }

        public JProperty json
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (!Enabled)
                {
                    // A null here is never added to an object, because SelectorItem checks Enabled
                    // before reading json.
                    return null;
                }
                // A null Value becomes a JSON null rather than an empty string.
                return new JProperty(this.Name, this.Value);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            // Unlike json, this ignores Enabled, so disabled pairs still show as "name": "value".
            return new JProperty(this.Name, this.Value).ToString();
        }
    }
}

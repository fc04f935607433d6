/*
 * Describes one property of a Windows selector item: a name and value from the base class, plus a
 * match pattern and an accuracy flag that JSON reads and writes as "pattern" and "accurate".
 * Convert2Props copies these into a new Props object and turns the flag into a string.
 */
using Newtonsoft.Json;
using CYVARO.RPA.WinAutomation.CommonUtility;
using CYVARO.RPA.Plugin.GUI.Commons;
using System.Runtime.CompilerServices;
using CYVARO.RPA.Plugin.Core.Commons;
using CYVARO.RPA.WinAutomation.CommonUtility;
namespace CYVARO.RPA.Plugin.Windows
{
    public partial class WinSelectorItemProperty : SelectorItemProperty
    {
        #region Constructors
        /// <summary>
        /// Each new property starts with the pattern text from GetString(1076) and with accuracy
        /// off; callers can change both afterwards through the setters.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]

        public WinSelectorItemProperty(string name, object value) : base(name, value)
        {
            // Default settings
            Pattern = GetString(1076);
            Accurate = false;
        }
        #endregion Constructors

        #region Properties

        /// <summary>
        /// Not written to JSON, so its value is lost when the object is serialized and read back.
        /// </summary>
        [JsonIgnore]
        public string SelectorVersion
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }
        #endregion Properties

        #region JSON Properties
        [JsonProperty("pattern")]

        public string Pattern
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }
        [JsonProperty("accurate")]
        [JsonConverter(typeof(BoolConverter))]

        public bool Accurate
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }
        #endregion JSON Properties

        #region Methods
        [MethodImpl(MethodImplOptions.NoInlining)]

        public Props Convert2Props()
        {
            // Accurate becomes GetString(1090) when true and GetString(958) when false; the other
            // fields are copied as they are.
            var prop = new Props
            {
                Accurate = Accurate ? GetString(1090) : GetString(958),
                Name = Name,
                Pattern = Pattern,
                Value = Value
            };

            return prop;
        }
        #endregion Methods
    }
}

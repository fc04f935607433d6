namespace CYVARO.RPA.WindowsApi
{
    /// <summary>
    /// The texts 020's SapGuiNode uses: a check state or success as "1"/"0", and, to reach SAP GUI, the
    /// CLSID of the ROT wrapper and the name of the ROT entry's method that gives the scripting engine.
    /// These two are placeholders, of the same kind as the node's own ROT entry name SapRotEntryName.
    /// </summary>
    public static class NativeFunction
    {
        public const string ONE_STR = "1";
        public const string ZERO_STR = "0";
        public const string GETROTENTRY = "<sap-rot-wrapper-clsid>";
        public const string TWO_STR = "<sap-scripting-engine-method>";
    }
}

namespace CYVARO.RPA.Java
{
    public partial class JavaNode
    {
        /// <summary>Joins a property group's name to its members' names in attr (RetrieveProperties).</summary>
        private const string symSplitF5 = ".";
    }
}

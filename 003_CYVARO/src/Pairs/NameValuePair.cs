namespace Pairs
{
    /// <summary>
    /// One cookie as the IE driver returns it: {"name", "value"}, the shape SetCookie reads back.
    /// </summary>
    public class NameValuePair<TName, TValue>
    {
        public NameValuePair(TName name, TValue value)
        {
            this.name = name;
            this.value = value;
        }

        public TName name { get; set; }

        public TValue value { get; set; }
    }
}

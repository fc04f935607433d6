namespace Wrappers
{
    /// <summary>
    /// A cookie with no name (no '=' in it): {"value"}.
    /// </summary>
    public class Holder<T>
    {
        public Holder(T value)
        {
            this.value = value;
        }

        public T value { get; set; }
    }
}

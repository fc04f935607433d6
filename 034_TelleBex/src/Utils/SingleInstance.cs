namespace TelleBex.Utils
{
  /// <summary>
  /// Thread Safe Mode SingleInstance
  /// </summary>
  /// <typeparam name="T"></typeparam>
  public class SingleInstance<T> where T : class, new()
    {
        private static T Instance;
        private static readonly object _lock = new object();
        /// <summary>
        /// Static fields exist per closed type, so each T gets its own instance and lock.
        /// </summary>
        public static T GetInstance()
        {
            if(Instance ==null)
            {
                lock(_lock)
                {
                    // Re-checked under the lock so two racing threads create only one T; the outer
                    // check skips locking once it exists.
                    if(Instance ==null)
                    {
                        Instance = new T();
                    }
                }
            }
            return Instance;
        }
    }
}

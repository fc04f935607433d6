/*
 * Stores property values in a dictionary keyed by the calling property's name, so that derived
 * classes can implement properties through GetProperty and SetProperty. SetBackingFieldValues can
 * swap in a whole dictionary, which later reads and writes then use. Failures in either accessor
 * are logged and rethrown.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace CYVARO.RPA
{
    public abstract class ObservableObject
    {
        /// <summary>
        /// Excluded from JSON so serialization sees only the derived class's properties.
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, object> _backingFieldValues;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetBackingFieldValues(Dictionary<string, object> values)
        {
            // Stores the reference passed in, so later sets write into the caller's dictionary.
            this._backingFieldValues = values;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected T GetProperty<T>([CallerMemberName] string propertyName = null)
        {
            try
            {
                if (propertyName == null)
                {
                    throw new ArgumentNullException("propertyName");
                }

                object value;
                // A missing key yields default(T). A stored value of another type makes the cast
                // throw, and the exception is logged and rethrown.
                if (this._backingFieldValues.TryGetValue(propertyName, out value))
                {
                    return (T)value;
                }
                return default(T);
            }
            catch (Exception ex)
            {
                WinAutomation.CommonUtility.NLogger.Default.Error(ex.ToString());
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected bool SetProperty<T>(T newValue, [CallerMemberName] string propertyName = null)
        {
            try
            {
                if (propertyName == null)
                {
                    throw new ArgumentNullException("propertyName");
                }

                // Compares through object.Equals, so setting an equal value leaves the dictionary
                // untouched and returns false. Only a real change writes the value and returns
                // true.
                if (this.Equals<T>(GetProperty<T>(propertyName), newValue))
                {
                    return false;
                }

                this._backingFieldValues[propertyName] = newValue;
                return true;
            }
            catch (Exception ex)
            {
                WinAutomation.CommonUtility.Log.Error(ex.ToString());
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        bool Equals<X>(X xval, X yval)
        {
            return object.Equals(xval, yval);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string NamePropetry<Y>(Expression<Func<Y>> expression)
        {
            // Works only for lambdas whose body is a member access such as () => Name; any other
            // body makes the cast throw.
            return ((MemberExpression)expression.Body).Member.Name;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected ObservableObject()
        {
            this._backingFieldValues = new Dictionary<string, object>();
        }
    }
}

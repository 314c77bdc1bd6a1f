using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BelsaRen.Binder
{
    /// <summary>
    /// 以调用者的属性名保存属性值, 并在值改变时通知绑定.
    /// </summary>
    public abstract class ModelBase : INotifyPropertyChanged
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public event PropertyChangedEventHandler PropertyChanged;

        protected T GetValue<T>(Func<T> defaultValue = null, [CallerMemberName] string propertyName = null)
        {
            lock (_values)
            {
                if (_values.TryGetValue(propertyName, out var value))
                {
                    return (T)value;
                }
            }
            return defaultValue == null ? default : defaultValue();
        }

        protected void SetValue<T>(T value, Action onChanged = null, [CallerMemberName] string propertyName = null)
        {
            lock (_values)
            {
                _values[propertyName] = value;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            onChanged?.Invoke();
        }
    }
}

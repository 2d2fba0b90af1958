using System;

namespace Meltezo.Common
{
    /// <summary>
    /// A value built by its factory on the first read after creation or Invalidate; a set value
    /// stands until the next Invalidate.
    /// </summary>
    public class CachedValue<T>
    {
        private readonly Func<T> _factory;
        private readonly object _sync = new object();
        private bool _hasValue;
        private T _value;

        public CachedValue(Func<T> factory)
        {
            _factory = factory;
        }

        public T Value
        {
            get
            {
                lock (_sync)
                {
                    if (!_hasValue)
                    {
                        _value = _factory();
                        _hasValue = true;
                    }
                    return _value;
                }
            }
            set
            {
                lock (_sync)
                {
                    _value = value;
                    _hasValue = true;
                }
            }
        }

        public void Invalidate()
        {
            lock (_sync)
            {
                _hasValue = false;
                _value = default(T);
            }
        }
    }
}

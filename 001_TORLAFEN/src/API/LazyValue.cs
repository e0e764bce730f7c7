using System;
using System.Collections.Generic;

namespace TORLAFEN.API
{
    /// <summary>
    /// A value calculated on first read and kept until Reset. The optional check runs before every
    /// read, so it can call Reset when the inputs have changed. Neither the check nor the
    /// calculation runs under the lock, so lazy values that reset or read each other cannot
    /// deadlock; a value calculated across a Reset is returned but not kept.
    /// </summary>
    internal class LazyValue<T>
    {
        private readonly object _lock = new object();
        private readonly MyFunc<T> _calculate;
        private readonly Action _check;
        private T _value;
        private bool _valid;
        private int _version;

        public LazyValue(MyFunc<T> calculate)
            : this(calculate, null)
        {
        }

        public LazyValue(MyFunc<T> calculate, Action check)
        {
            _calculate = calculate;
            _check = check;
        }

        public T Value
        {
            get
            {
                _check?.Invoke();
                int version;
                lock (_lock)
                {
                    if (_valid) return _value;
                    version = _version;
                }
                T value = _calculate();
                lock (_lock)
                {
                    if (version == _version)
                    {
                        _value = value;
                        _valid = true;
                    }
                }
                return value;
            }
        }

        /// <summary>
        /// Drops the kept value; the next read calculates it again.
        /// </summary>
        public void Reset()
        {
            lock (_lock)
            {
                _valid = false;
                _value = default(T);
                _version++;
            }
        }

        public static implicit operator T(LazyValue<T> lazy)
        {
            return lazy.Value;
        }
    }

    internal class LazyValueDouble : LazyValue<double>
    {
        public LazyValueDouble(MyFunc<double> calculate)
            : base(calculate)
        {
        }

        public LazyValueDouble(MyFunc<double> calculate, Action check)
            : base(calculate, check)
        {
        }
    }

    /// <summary>
    /// The sum of func over positions, enumerated again on each calculation.
    /// </summary>
    internal partial class LazyValueBalanceValue
    {
        public LazyValueBalanceValue(IEnumerable<Position> positions, MyFunc<Position, double> func)
            : base(() => Fold(positions, func))
        {
        }
    }
}

/*
 * Holds a read-only flag; Check throws InvalidOperationException once Value is true.
 */
using System;

namespace TORLAFEN.API.Strategies
{
    class ReadOnlyState
    {
        public bool Value { get; set; }
        public void Check()
        {
            if (Value)
            {
                throw new InvalidOperationException("Object is read-only.");
            }
        }
    }
}

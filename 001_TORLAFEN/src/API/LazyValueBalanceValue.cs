/*
 * Passes an account's average positions, narrowed by a predicate, together with a per-position
 * value function, to another constructor of this class.
 */
namespace TORLAFEN.API
{
    using System;
    using System.Collections.Generic;

    internal partial class LazyValueBalanceValue : LazyValueDouble
    {
        public LazyValueBalanceValue(Account account, Predicate<Position> filter, MyFunc<Position, double> func)
            : this(account.AvgPositions.Filter(filter), func)
        {
        }

        /// <summary>
        /// Adds func over every item; an empty sequence gives 0.
        /// </summary>
        private static double Fold<T>(IEnumerable<T> enumeration, MyFunc<T, double> func)
        {
            double result = 0;

            foreach (T item in enumeration)
            {
                result += func(item);
            }

            return result;
        }
    }
}

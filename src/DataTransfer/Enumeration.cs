/*
 * Base class for named constants. Each value is a public static readonly field of type T on the
 * subclass, which Values finds by reflection, and ToString gives back the name passed to the
 * constructor.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DataTransfer
{
    /// <summary>
    /// 名前付き定数クラスの基底。値は T の public static readonly フィールドで、参照で比較する。
    /// </summary>
    public abstract class Enumeration<T> where T : Enumeration<T>
    {
        private readonly string mName;

        protected Enumeration(string name)
        {
            mName = name;
        }

        /// <summary>
        /// T に宣言された値を宣言順に返す。フィールドから直接読むので、T への最初の参照でもよい。
        /// </summary>
        public static IEnumerable<T> Values()
        {
            // The filter keeps only readonly static fields whose type is exactly T, so static
            // fields of any other type, and mutable ones, are never returned. ToList builds a new
            // list on each call.
            return typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly)
                .Where(f => f.IsInitOnly && f.FieldType == typeof(T))
                .OrderBy(f => f.MetadataToken)
                .Select(f => (T)f.GetValue(null))
                .ToList();
        }

        public override string ToString()
        {
            return mName;
        }
    }
}

/*
 * Lists every declared value of enum type T as a typed sequence; a non-enum T makes Enum.GetValues
 * throw.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Game.Utils
{
    public class EnumUtils
    {
	    public static IEnumerable<T> GetEnumValues<T>() where T : struct, IConvertible => 
		    ((IEnumerable) Enum
			    .GetValues(typeof(T)))
		    .Cast<T>();
    }
}

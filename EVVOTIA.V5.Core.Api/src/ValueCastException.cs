/*
 * Exception with a fixed message for a value cast that fails.
 */
using System;

namespace EVVOTIA.V5.Core.Api
{
    public class ValueCastException : Exception 
    {
        public ValueCastException () : base("Casting Error! T doesn't match inner type.") { }
    }
}

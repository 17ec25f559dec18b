/*
 * Attribute naming an exception type on a method, repeatable for several types and not inherited;
 * the type is stored without any check.
 */
using System;

namespace CyteNor.Core.WebCore.DocMetadata
{
    [AttributeUsageAttribute(AttributeTargets.Method, Inherited = false, AllowMultiple = true)]
    public class LeveExceptionAttribute : Attribute
    {
        public Type TypeDeLException
        {
            get;
            private set;
        }

        public LeveExceptionAttribute(Type typeDeLException)
        {
            TypeDeLException = typeDeLException;
        }
    }
}

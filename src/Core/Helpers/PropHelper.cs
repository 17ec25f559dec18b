/*
 * Returns the member name from a lambda like x => x.Nom, looking through a conversion such as
 * boxing; any other body gives an empty string.
 */
using System;
using System.Linq.Expressions;

namespace CyteNor.Core.Helpers
{
    public static class PropHelper
    {
        public static string GetPropName<T, TR>(Expression<Func<T, TR>> expression)
        {
            var memberExpression = expression.Body as MemberExpression ??
                                (expression.Body as UnaryExpression)?.Operand as MemberExpression;
            return memberExpression != null ? memberExpression.Member.Name : string.Empty;
        }
    }
}

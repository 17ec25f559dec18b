/*
 * Treats two lambda expressions as equal when their ToString() texts match, and hashes that same
 * text so equal lambdas share a hash code.
 */
using System.Collections.Generic;
using System.Linq.Expressions;

namespace CyteNor.Core.SystemTools
{
    public class ExpressionEqualityComparer : IEqualityComparer<LambdaExpression>
    {
        public bool Equals(LambdaExpression x, LambdaExpression y)
        {
            return x.ToString().Equals(y.ToString());
        }

        public int GetHashCode(LambdaExpression obj)
        {
            return obj.ToString().GetHashCode();
        }
    }
}

using System;
using System.Linq.Expressions;

namespace Client.Core.Helpers
{
    public static class PCLReflection
    {
        /// <summary>
        /// Name of the static property a lambda such as () => BUTTON_OK reads.
        /// </summary>
        public static string GetStaticPropertyName<TResult>(Expression<Func<TResult>> expression)
        {
            if (expression.Body is MemberExpression member)
            {
                return member.Member.Name;
            }

            throw new ArgumentException("Expression must read a property", nameof(expression));
        }
    }
}

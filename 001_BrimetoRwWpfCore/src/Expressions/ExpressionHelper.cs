/*
 * Turns a property-access lambda into the name of the accessed member, for code that needs a
 * property name as a string.
 */
using System;
using System.Linq.Expressions;

namespace Brimeto.Rw.Wpf.Core.Expressions
{
    public static class ExpressionHelper
    {
        /// <summary>
        /// Return the name of a given property. Use the argument syntax 'foo => foo.SomeProperty' to obtain the string 'SomeProperty'.
        /// </summary>
        public static string GetPropertyName<T, TProperty>(Expression<Func<T, TProperty>> expression)
        {
            LambdaExpression lambda = expression;
            if (lambda == null)
                throw new ArgumentNullException(nameof(expression));

            // A value-type property read through a lambda returning object arrives wrapped in a
            // Convert node, so the member access is taken from the operand. For example, x =>
            // x.Count typed as Func<T, object> still yields 'Count'.
            UnaryExpression unary = lambda.Body as UnaryExpression;
            MemberExpression member = unary != null ? (unary.Operand as MemberExpression) : (lambda.Body as MemberExpression);
            if (member == null)
                throw new ArgumentException("Please provide a lambda expression like 'vm => vm.PropertyName'");

            string name = member.Member.Name;
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException("'expression' did not provide a property name.");

            return name;
        }
    }
}

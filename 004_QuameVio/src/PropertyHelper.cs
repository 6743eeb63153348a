/*
 * Turns a lambda such as x => x.Name into its PropertyInfo. Only a member-access body gives a
 * result, so a body like x => (object)x.Value, which is a conversion, returns null.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;

public static class PropertyHelper<T>
{
    public static PropertyInfo GetProperty<TValue>(Expression<Func<T, TValue>> selector)
    {
        Expression body = selector;
        if (body is LambdaExpression)
        {
            body = ((LambdaExpression)body).Body;
        }
        switch (body.NodeType)
        {
            case ExpressionType.MemberAccess:
                return (PropertyInfo)((MemberExpression)body).Member;
            default:
                return null;
        }
    }
}

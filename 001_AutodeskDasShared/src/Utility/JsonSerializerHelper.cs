/*
 * Reflection helpers that read Json.NET JsonProperty attributes. They return the JSON name given
 * to a CLR property, or the properties that carry the attribute.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Autodesk.Das.Shared.Utility
{
    public static class JsonSerializerHelper
    {
        public static string GetJsonPropertyName(this object o, string name)
        {
            return GetJsonPropertyName(o.GetType(), name);
        }

        /// <summary>
        /// Looks up a public property by CLR name and returns its attribute's PropertyName; for
        /// Activity and CommandLine this gives commandLine.
        /// </summary>
        public static string GetJsonPropertyName(this Type t, string name)
        {
            return t.GetProperty(name).GetCustomAttribute<JsonPropertyAttribute>().PropertyName;
        }

        /// <summary>
        /// The lambda body must be a member access such as a =&gt; a.CommandLine; any other body
        /// fails the cast.
        /// </summary>
        public static string GetJsonPropertyName<T, TReturn>(System.Linq.Expressions.Expression<Func<T, TReturn>> expression)
        {
            var body = (System.Linq.Expressions.MemberExpression)expression.Body;
            return GetJsonPropertyName(typeof(T), body.Member.Name);
        }

        public static IEnumerable<PropertyInfo> GetJsonProperties(this object o)
        {
            return GetJsonProperties(o.GetType());
        }

        public static IEnumerable<PropertyInfo> GetJsonProperties(this Type t)
        {
            // Returns the public properties that have a JsonProperty attribute.
            return t.GetProperties().Where(prop => prop.GetCustomAttribute<JsonPropertyAttribute>() != null);
        }

    }
}

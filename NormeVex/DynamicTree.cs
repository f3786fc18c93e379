using System.Collections.Generic;

namespace NormeVex
{
    /// <summary>
    /// Builds nested records from dotted names: "a.b" = 1 and "a.c" = 2 give { a: { b: 1, c: 2 } }.
    /// </summary>
    public class DynamicTree
    {
        public dynamic Root { get; } = new CustomDynamic();

        public void AddValue(string name, object value)
        {
            IDictionary<string, object> node = Root;
            var parts = name.Split('.');
            for (int i = 0; i < parts.Length - 1; i++)
            {
                if (!(node.TryGetValue(parts[i], out var child) && child is CustomDynamic))
                    node[parts[i]] = child = new CustomDynamic();
                node = (CustomDynamic)child;
            }
            node[parts[parts.Length - 1]] = value;
        }
    }
}

using System;

namespace ElvoTra.Base
{
    /// <summary>
    /// Marks classes and members for tools that walk view models; IgnoreAttribute excludes them.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field)]
    public class EntityAttribute : Attribute
    {
        public bool IgnoreAttribute { get; set; }
    }
}

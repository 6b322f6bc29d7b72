/*
 * Resolves each type named in a binary settings stream to a runtime type, renaming legacy names
 * first, and then lets IsAllowed decide recursively whether that type may be bound.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace FileOrganizer.Model.Rules
{
    /// <summary>
    /// Maps the former assembly name to this one and binds only the types a settings or rule file
    /// holds: this program's and its libraries' own, plain values, and the generic collections
    /// and points they keep. Anything else in a file is refused.
    /// </summary>
    sealed class DeserializationBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            string oldName = "pccleaner, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null";

            // Only names containing "pccleaner." are rewritten; the assembly is renamed only when
            // it equals oldName exactly, so any other assembly name stays as it is while the type
            // name is still renamed.
            if (typeName.Contains("pccleaner."))
            {
                if (oldName == assemblyName)
                    assemblyName = assemblyName.Replace("pccleaner", "FileOrganizer");
                typeName = typeName.Replace("pccleaner", "FileOrganizer");
            }
            var type = Type.GetType(String.Format("{0}, {1}", typeName, assemblyName));
            if (type != null && !IsAllowed(type))
                throw new SerializationException("Type not allowed in a settings or rule file: " + type.FullName);
            return type;
        }

        private static bool IsAllowed(Type type)
        {
            // Arrays and closed generics pass only if every part passes: List<RuleViewModel> needs
            // both its System.Collections.Generic definition and its FileOrganizer argument.
            // Delegates are refused before the namespace test.
            if (type.IsArray)
                return IsAllowed(type.GetElementType());
            if (type.IsGenericType && !type.IsGenericTypeDefinition)
                return IsAllowed(type.GetGenericTypeDefinition()) && type.GetGenericArguments().All(IsAllowed);
            if (typeof(Delegate).IsAssignableFrom(type))
                return false;
            // A type with no namespace gets an empty string so that the StartsWith checks can run.
            string space = type.Namespace ?? "";
            return type.IsPrimitive || type.IsEnum || type == typeof(object) || type == typeof(string)
                || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(TimeSpan) || type == typeof(Guid)
                || type == typeof(System.Windows.Point)
                || space == "System.Collections.Generic" || space == "System.Collections.ObjectModel"
                || space.StartsWith("FileOrganizer") || space.StartsWith("MinoDor") || space.StartsWith("AlbeLix");
        }
    }
}

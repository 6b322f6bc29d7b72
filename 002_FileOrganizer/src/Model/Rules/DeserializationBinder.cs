using System;
using System.Runtime.Serialization;

namespace FileOrganizer.Model.Rules
{
    sealed class DeserializationBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            string oldName = "pccleaner, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null";

            if (typeName.Contains("pccleaner."))
            {
                if (oldName == assemblyName)
                    assemblyName = assemblyName.Replace("pccleaner", "FileOrganizer");
                typeName = typeName.Replace("pccleaner", "FileOrganizer");
            }
            return Type.GetType(String.Format("{0}, {1}", typeName, assemblyName));
        }

    }
}

using UnityEngine;
using System;
using System.Reflection;

public class TypeHelper
{
    /// <summary>
    /// クラス名から型情報を作成します(アセンブリ探索込み)
    /// </summary>
    public static Type GetType(string TypeName)
    {
        // Type.GetType without an assembly name only finds types in the calling assembly and
        // mscorlib, so the searches below handle the other cases.
        Type type = Type.GetType(TypeName);
 
        if (type != null)
            return type;
 
        if (TypeName.Contains("."))
        {
            //Namespace.Class,Assembly
            string assemblyName = TypeName.Substring(0, TypeName.IndexOf('.'));
            // Assembly.Load throws if the assembly cannot be found, so that case is caught here
            // and the search continues below.
            Assembly assembly = null;
            try { assembly = Assembly.Load(assemblyName); } catch (Exception) { }
            if (assembly != null)
                type = assembly.GetType(TypeName);
             if (type != null)
                 return type;
 
        }
        
        // For missing scripts in AssetBundle
        Assembly asm = Assembly.GetExecutingAssembly();
        AssemblyName[] asmNames = asm.GetReferencedAssemblies();
        // Last resort: search every assembly that this one references.
        foreach (AssemblyName asmName in asmNames)
        {
            Assembly referenced = Assembly.Load(asmName);
 
           if (referenced != null)
            {
                type = referenced.GetType(TypeName);
                if (type != null)
                    return type;
            }
        }

       return null;
    }
}

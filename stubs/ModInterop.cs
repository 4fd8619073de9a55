// Stand-in for MonoMod's interop between mods: a type marked [ModExportName] registers its public
// static methods under that name, and one marked [ModImportName] gets its static delegate fields
// set to the registered methods of the same names.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace MonoMod.ModInterop;

[AttributeUsage(AttributeTargets.Class)]
public class ModExportNameAttribute : Attribute {
    public string Name;

    public ModExportNameAttribute(string name) {
        Name = name;
    }
}

[AttributeUsage(AttributeTargets.Class)]
public class ModImportNameAttribute : Attribute {
    public string Name;

    public ModImportNameAttribute(string name) {
        Name = name;
    }
}

public static class ModInteropManager {
    private static Dictionary<string, MethodInfo> exports = new();

    public static void ModInterop(this Type type) {
        if (type.GetCustomAttribute<ModExportNameAttribute>() is ModExportNameAttribute export) {
            foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Static)) {
                exports[export.Name + "." + method.Name] = method;
            }
        }

        if (type.GetCustomAttribute<ModImportNameAttribute>() is ModImportNameAttribute import) {
            foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Static)) {
                if (typeof(Delegate).IsAssignableFrom(field.FieldType)) {
                    field.SetValue(null, exports.TryGetValue(import.Name + "." + field.Name, out MethodInfo method) ? method.CreateDelegate(field.FieldType) : null);
                }
            }
        }
    }
}

// Stand-in for the mod loader's attribute that names the map entity a class is created for.
using System;

namespace Celeste.Mod.Entities;

[AttributeUsage(AttributeTargets.Class)]
public class CustomEntityAttribute : Attribute {
    public string ID;

    public CustomEntityAttribute(string id) {
        ID = id;
    }
}

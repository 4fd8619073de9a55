// Stand-in for the mod loader that hosts the mod: the module base types, registering a module
// and the logger, which writes nothing here.
using System;
using System.Collections.Generic;

namespace Celeste.Mod;

public abstract class EverestModuleSettings {
}

public abstract class EverestModuleSession {
}

public abstract class EverestModuleSaveData {
}

public abstract class EverestModule {
    public EverestModuleSettings _Settings;
    public EverestModuleSession _Session;
    public EverestModuleSaveData _SaveData;

    public abstract Type SettingsType { get; }
    public abstract Type SessionType { get; }
    public abstract Type SaveDataType { get; }

    public abstract void Load();

    public abstract void Unload();
}

public static class Everest {
    public static List<EverestModule> Modules = new();

    /// <summary>
    /// Creates the module's settings, session and save data from its types, then loads it.
    /// </summary>
    public static void Register(EverestModule module) {
        module._Settings = (EverestModuleSettings) Activator.CreateInstance(module.SettingsType);
        module._Session = (EverestModuleSession) Activator.CreateInstance(module.SessionType);
        module._SaveData = (EverestModuleSaveData) Activator.CreateInstance(module.SaveDataType);
        Modules.Add(module);
        module.Load();
    }
}

public enum LogLevel {
    Verbose,
    Info
}

public static class Logger {
    public static void SetLogLevel(string tag, LogLevel level) {
    }

    public static void Log(LogLevel level, string tag, string message) {
    }
}

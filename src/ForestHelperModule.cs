/*
 * Registers the mod with Everest and gives typed static access to its settings, session and save
 * data by casting the base storage of the one instance the constructor records. On load it binds
 * the CommunalHelper dash-state import used by ReformDashBlock.
 */
using System;
using Monocle;
using MonoMod.ModInterop;

namespace Celeste.Mod.ForestHelper;

public class ForestHelperModule : EverestModule {
    public static ForestHelperModule Instance { get; private set; }

    public override Type SettingsType => typeof(ForestHelperModuleSettings);
    public static ForestHelperModuleSettings Settings => (ForestHelperModuleSettings) Instance._Settings;

    public override Type SessionType => typeof(ForestHelperModuleSession);
    public static ForestHelperModuleSession Session => (ForestHelperModuleSession) Instance._Session;

    public override Type SaveDataType => typeof(ForestHelperModuleSaveData);
    public static ForestHelperModuleSaveData SaveData => (ForestHelperModuleSaveData) Instance._SaveData;

    public ForestHelperModule() {
        Instance = this;
        Logger.SetLogLevel(nameof(ForestHelperModule), LogLevel.Verbose);
    }

    public override void Load() {
        // Fills GetDreamTunnelDashState when CommunalHelper exports it; otherwise the field stays
        // null.
        typeof(CommunalHelperInterop).ModInterop();
    }

    public override void Unload() {
    }

    [ModImportName("CommunalHelper.DashStates")]
    internal class CommunalHelperInterop {
        public static Func<int> GetDreamTunnelDashState;
    }
}

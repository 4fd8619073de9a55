/*
 * Checks that registering creates the module's own settings, session and save data. It also checks
 * that the imported dream tunnel dash state stays null until another mod exports it and the module
 * loads again.
 */
using Celeste.Mod.ForestHelper;
using Xunit;

namespace ForestHelper.Tests;

[Collection("Host")]
public class ForestHelperModuleTests(LoadedMod mod) {
    [Fact]
    public void Registered_module_has_its_own_types_and_imports_the_dream_tunnel_dash_state_once_exported() {
        Assert.IsType<ForestHelperModuleSettings>(ForestHelperModule.Settings);
        Assert.IsType<ForestHelperModuleSession>(ForestHelperModule.Session);
        Assert.IsType<ForestHelperModuleSaveData>(ForestHelperModule.SaveData);
        Assert.Null(mod.DreamTunnelDashStateAtStartUp);

        Host.ExportDreamTunnelDashState();
        Assert.Equal(DashStates.DreamTunnelDashState, ForestHelperModule.CommunalHelperInterop.GetDreamTunnelDashState());
    }
}

/*
 * Empty settings type the module registers, so it offers no options.
 */
namespace Celeste.Mod.ForestHelper;

public class ForestHelperModuleSettings : EverestModuleSettings {
}

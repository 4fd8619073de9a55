/*
 * Empty session state type the module registers as its SessionType.
 */
namespace Celeste.Mod.ForestHelper;

public class ForestHelperModuleSession : EverestModuleSession {
}

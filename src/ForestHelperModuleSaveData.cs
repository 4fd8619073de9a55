/*
 * Empty save data type the module registers as its SaveDataType.
 */
namespace Celeste.Mod.ForestHelper;

public class ForestHelperModuleSaveData : EverestModuleSaveData {
}

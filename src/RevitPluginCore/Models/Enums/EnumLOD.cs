/*
 * Level-of-detail values whose integer values equal the numbers in their names.
 */
namespace RevitPluginCore.Models.Enums
{
    public enum EnumLOD
    {
        LOD100 = 100,
        LOD200 = 200,
        LOD300 = 300,
        LOD350 = 350,
        LOD400 = 400
    }
}

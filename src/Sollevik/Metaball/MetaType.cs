/*
 * Names the shape kinds; Disabled is 0, so a zeroed value means Disabled, and Blob is another name
 * for Sphere.
 */
namespace Sollevik.Metaball
{
    public enum MetaType
    {
        Disabled = 0,
        Sphere = 1,
        Blob = Sphere,
        Ellypse = 2,
        Diamond = 3,
        Box = 4,
        Super = 5,
        Polygon = 6,
        Icosahedron = 7,
        Cone = 8,
        COUNT = 9,
    }
}

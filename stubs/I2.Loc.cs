// Stand-in of the I2 Localization asset, for building the project outside Unity. The project's files only import
// the namespace; this placeholder lets the import compile.
namespace I2.Loc
{
    public static class LocalizationManager { }
}

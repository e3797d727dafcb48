// Stand-in of the Save Game Free asset, for building the project outside Unity. The project's files only import the
// namespace; this placeholder lets the import compile.
namespace BayatGames.SaveGameFree
{
    public static class SaveGame { }
}

/*
 * Declares the voting-phase and music-track enums, valued 0 to 2 in order.
 */
namespace Alranix.REPO.Repo64
{
    internal enum Repo64Phase
    {
        Loading,
        Voting,
        Resolving
    }

    internal enum Repo64MusicTrack
    {
        Hub,
        Cutscene,
        Course
    }
}

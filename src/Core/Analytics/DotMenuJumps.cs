/*
 * Names five dot-menu destinations, which are passed to the analytics call for dot-menu jumps.
 */
namespace Core.Analytics
{
    public enum DotMenuJumps
    {
        Ratings,
        Targets,
        Options,
        TV,
        Mail
    }
}

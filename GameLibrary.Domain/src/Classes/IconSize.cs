/*
 * Two icon sizes: Small as 0 and Large as 1.
 */
namespace GameLibrary.Domain.Classes
{
    public enum IconSize
    {
        Small = 0,
        Large = 1
    }
}

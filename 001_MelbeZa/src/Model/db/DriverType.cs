/*
 * Driver kinds; OPOS is pinned to 1, so default(DriverType), 0, names no member.
 */
namespace MelbeZa.Model.db
{
    public enum DriverType
    {
        OPOS = 1,
    }
}

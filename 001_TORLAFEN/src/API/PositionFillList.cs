/*
 * Names a basic list of position fills, adding no members.
 */
namespace TORLAFEN.API
{
    using TORLAFEN.API.Bases;

    public class PositionFillList : BasicList<PositionFill>
    {
    }
}

using TORLAFEN.API.Bases;

namespace TORLAFEN.API
{
  /// <summary>
  /// IDList of positions.
  /// </summary>
  public class PositionIDList : IDList<Contract, Position>
  {
  }

  /// <summary>
  /// List of positions.
  /// </summary>
  public class PositionList : BasicList<Position>
  {
  }
}

/*
 * Declares an enumerable of position wrappers that can be looked up by Contract or by Position.
 */
using System.Collections.Generic;

using TORLAFEN.Data;

namespace TORLAFEN.API
{
	/// <summary>
	/// <para>IPositionWrapper Accessor.</para>
	/// </summary>
	public interface IPositionWrapperList : IEnumerable<IPositionWrapper>
	{
		IPositionWrapper this[Contract contract] { get; }
		IPositionWrapper this[Position position] { get; }
	}
}

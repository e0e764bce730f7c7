/*
 * Callback signature, hidden from IntelliSense, for compound position group changes with the
 * affected leg.
 */
using System.ComponentModel;

namespace TORLAFEN.API
{
	[EditorBrowsable(EditorBrowsableState.Never)]
	public delegate void OnCompoundPositionGroupChangedEvent(CompoundPositionGroup compoundPositionGroup, CompoundLegPosition compoundLegPosition);
}

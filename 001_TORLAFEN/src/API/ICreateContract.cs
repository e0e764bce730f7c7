/*
 * Internal factory for building Contract objects, either from data with a parent and legs, or as
 * forwards.
 */
using System.Collections.Generic;

using TORLAFEN.Data;

namespace TORLAFEN.API
{
	internal interface ICreateContract
	{
		Contract Create(Core core, Data.Contract contract, Contract parent, List<Leg> legs, BaseContract baseContract);
		Contract CreateForward(Data.Contract contract, BaseContract baseContract);
	}
}

/*
 * Collection of Commission entries keyed by CommissionType, adding no members.
 */
using TORLAFEN.Data;
using TORLAFEN.API.Bases;

namespace TORLAFEN.API
{
    public class CommissionList: IDList<CommissionType, Commission>
    {       
    }
}

using System;

namespace TORLAFEN.API.OSM
{
   /// <summary>
   /// Base of <see cref="TORLAFEN.API.PostAllocationBlock"/>: the type that the remoting slot of
   /// OnPostAllocationEvent (ReDelegateOnPostAllocationEvent) takes, so the slot binds to the
   /// event's delegate. A block crosses to a remote client by reference.
   /// </summary>
   public abstract class PostAllocationBlock : MarshalByRefObject
   {
   }
}

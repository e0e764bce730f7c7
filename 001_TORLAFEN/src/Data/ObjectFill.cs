/*
 * Fill action and fill type codes, a binary read/write contract, and single-property key
 * interfaces. Each key interface exposes one Key, an int except for the DateTime and string ones.
 */
using System;
using System.IO;

#pragma warning disable 1591
namespace TORLAFEN.Data
{
	public enum FillAction
	{
		Add = 0,
		Delete = 1
	}

    public enum FillType
    {
        General = 0,
        SameSide = 1,
        /// <summary>
        /// Obsolete
        /// </summary>
        [Obsolete]
            SpreadMain=1,
        Opposite = 2,
        /// <summary>
        /// Obsolete
        /// </summary>
        [Obsolete]
            SpreadPair = 2,
        FillPosition = 3,
        
    }

	public interface IObjectSerializable
	{
		/// <summary>
		/// Read must consume exactly the fields that Write emits, in the same order, or later reads
		/// on the stream go out of step.
		/// </summary>
		void Read(BinaryReader r);
		void Write(BinaryWriter w);
	}

	internal interface IIDKey
	{int Key {get;}}
	internal interface IAccountIDKey
	{int Key {get;}}
	internal interface IContractIDKey
	{int Key {get;}}
    internal interface IDateKey
    { DateTime Key { get;} } //GMT time 
    internal interface IParentIDKey
    { int Key { get; }}

    internal interface INameKey
    {string Key{ get;}}
}

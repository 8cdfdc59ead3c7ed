/*
 * Serializable 128-bit connector id stored as two ulongs; equality compares both halves, and the
 * all-zero Invalid value marks an id that Mediator.CheckConnector has not yet assigned.
 */
using UnityEngine;

namespace VALTERO.NodeBasedLevelEditing.Connectors
{
[System.Serializable]
public struct Point
{
	public ulong id0, id1;

	public override bool Equals(object obj)
	{
		var b = ((Point)obj);
		return b.id1 == this.id1 && b.id0 == this.id0;
	}

	public override int GetHashCode()
	{
		return (int)(id0 ^ id1);
	}

	public static bool operator==(Point l, Point r)
	{
		return l.id0 == r.id0 && l.id1 == r.id1;
	}

	public static bool operator!=(Point l, Point r)
	{
		return l.id0 != r.id0 || l.id1 != r.id1;
	}

	public override string ToString()
	{
		return string.Format("{0:X}-{1:X}", id0, id1);
	}

	public static readonly Point Invalid = new Point{id0=0,id1=0};
}
}

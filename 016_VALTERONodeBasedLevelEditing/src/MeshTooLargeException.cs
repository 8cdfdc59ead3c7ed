/*
 * Signals that a generated mesh grows too large and carries the vertex capacity it expected, both
 * in the message and in ExpectedVertexCapacity.
 */
using System;

namespace VALTERO.NodeBasedLevelEditing
{
public class MeshTooLargeException : Exception
{
	public MeshTooLargeException(long expectedVertexCapacity)
		: base(string.Format("The mesh grows too large, expecting space for {0} vertices", expectedVertexCapacity))
	{
		ExpectedVertexCapacity = expectedVertexCapacity;
	}

	public long ExpectedVertexCapacity { get; private set; }
}
}

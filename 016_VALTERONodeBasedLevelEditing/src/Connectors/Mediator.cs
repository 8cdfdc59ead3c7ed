/*
 * Keeps a global list of IProvider objects that expose connector points, gives ids to unset
 * points, and resolves a Point to its evaluated data by scanning every registered provider.
 * Providers add and remove themselves through RegisterProvider and UnregisterProvider, and Moved
 * lets listeners react when a connector point moves.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace VALTERO.NodeBasedLevelEditing.Connectors
{
/// <summary>
/// Snapshot of one connector point as a provider reports it; position, tangent and up are in
/// baseTransform's local space, and WorldPosition converts the position on each read.
/// </summary>
public struct EvaluatedPoint
{
	public Point point;
	public Transform baseTransform;
	public Vector3 localPosition, localTangent, localUp;

	public Vector3 WorldPosition { get { return baseTransform.TransformPoint(localPosition); } }
}

public static class Mediator
{
	private static List<IProvider> gAllProviders = new List<IProvider>();

	public struct ConnectorPointMovedArgs
	{
		public EvaluatedPoint evaluatedPoint;
	}

	/// <summary>
	/// Only the all-zero pair (Point.Invalid) gets a new id, so ids already assigned are kept; the
	/// 16 Guid bytes are split into two 8-byte halves.
	/// </summary>
	public static void CheckConnector(ref Point p)
	{
		if (p.id0 == 0 && p.id1 == 0)
		{
			Guid g = Guid.NewGuid();
			var bytes = g.ToByteArray();

			p.id0 = BitConverter.ToUInt64(bytes, 0);
			p.id1 = BitConverter.ToUInt64(bytes, 8);
		}
	}

	/// <summary>
	/// Linear scan over every provider and each of its points; returns null when no provider
	/// reports an equal point.
	/// </summary>
	public static EvaluatedPoint? FindPoint(Point p)
	{
		foreach(var prov in gAllProviders)
		{
			for(int i = 0; i < prov.ConnectorPointCount; i++)
			{
				if (prov is UnityEngine.Object && (prov as UnityEngine.Object) == null)
				{
					Debug.LogError("A provider has been destroyed, but still exists in provider list!", prov as UnityEngine.Object);
					continue;
				}

				var res = prov.GetPoint(i);
				if (res.point == p)
					return res;
			}
		}

		return null;
	}

	public static List<IProvider> AllProviders { get { return gAllProviders; } }

	public static void RegisterProvider(IProvider provider)
	{
		gAllProviders.Add(provider);
	}

	public static void UnregisterProvider(IProvider provider)
	{
		gAllProviders.Remove(provider);
	}
		

	//obvious event, make sure to redraw whatever needed
	public static event Action<ConnectorPointMovedArgs> Moved;
	public static void OnMoved(ConnectorPointMovedArgs p)
	{
		if (Moved != null)
			Moved(p);
	}
}
}

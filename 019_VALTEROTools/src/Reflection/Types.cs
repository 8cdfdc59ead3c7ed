using System;
using System.Collections.Generic;
using System.Reflection;

namespace VALTERO.Tools.Reflection
{
	public static class Types
	{
		/// <summary>
		/// Every type of every assembly loaded in the current domain; assemblies whose types cannot
		/// all be loaded give the ones that can.
		/// </summary>
		public static IEnumerable<Type> GetAllTypes()
		{
			foreach( Assembly assembly in AppDomain.CurrentDomain.GetAssemblies() )
			{
				Type[] types;
				try
				{
					types = assembly.GetTypes();
				}
				catch( ReflectionTypeLoadException e )
				{
					types = Array.FindAll( e.Types, t => t != null );
				}
				foreach( Type type in types )
					yield return type;
			}
		}
	}
}

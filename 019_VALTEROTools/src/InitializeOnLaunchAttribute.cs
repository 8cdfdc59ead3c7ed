/*
 * Marks classes whose static constructors InitializeAll forces to run. Only classes in the
 * executing assembly that carry the attribute directly are scanned.
 */
using System;
using System.Runtime.CompilerServices;

namespace VALTERO.Tools
{
	[AttributeUsage(AttributeTargets.Class)]
	public class InitializeOnLaunchAttribute : Attribute
	{
		public static void InitializeAll()
		{
			var asm = System.Reflection.Assembly.GetExecutingAssembly();
			var types = asm.GetTypes();
			foreach (var t in types)
			{
				if (t.IsClass)
				{
					var attrs = (InitializeOnLaunchAttribute[])t.GetCustomAttributes(typeof(InitializeOnLaunchAttribute), false);
					if (attrs.Length > 0)
					{
						try
						{
							// Exceptions thrown by a static constructor are discarded so that the
							// remaining types still initialize.
							RuntimeHelpers.RunClassConstructor(t.TypeHandle);
						}
						catch (Exception)
						{
						}
					}
				}
			}
		}
	}
}

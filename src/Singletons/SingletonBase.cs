/*
 * On the first call to Instance, creates one shared object of the type that
 * Globals.ResolveLeafType picks from SingletonBase and the types in its assembly. Activator needs
 * a public parameterless constructor on that type. One static field serves all subclasses.
 */
using Core;
using System;

namespace Singletons {
	public class SingletonBase {
		private static SingletonBase instance;

		public static SingletonBase Instance() {
			if (instance == null) instance = CreateInstance();
			return instance;
		}

		private static SingletonBase CreateInstance() {
			Type type1 = typeof(SingletonBase);
			Type type = Globals.ResolveLeafType(type1, type1.Assembly.GetTypes(), true);
			return (SingletonBase)Activator.CreateInstance(type);
		}
	}
}

/*
 * Wraps two caller-supplied enumerators as an IBuildOp, returning the same stored prepare and
 * apply instances on every call rather than fresh ones.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace VALTERO.CharacterCreator
{
	public class DelegatedBuildOp : IBuildOp
	{
		private readonly IEnumerator prepare;
		private readonly IEnumerator apply;

		public DelegatedBuildOp(IEnumerator prepare, IEnumerator apply)
		{
			this.prepare = prepare;
			this.apply = apply;
		}

		public IEnumerator AsyncPrepareRoutine()
		{
			return prepare;
		}

		public IEnumerator SyncApplyRoutine()
		{
			return apply;
		}
	}
}

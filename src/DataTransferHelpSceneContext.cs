/*
 * Empty context for the help scene; PreLoad completes at once.
 */
using UnityEngine;
using System.Collections;

public class DataTransferHelpSceneContext : ISceneContext
{
	public IEnumerator PreLoad()
	{
		yield break;
	}
}

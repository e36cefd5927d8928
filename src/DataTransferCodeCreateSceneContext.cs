/*
 * Scene context with no preloading: PreLoad finishes at once without yielding any work.
 */
using UnityEngine;
using System.Collections;

public class DataTransferCodeCreateSceneContext : ISceneContext
{
	public IEnumerator PreLoad()
	{
		yield break;
	}
}

// Stand-in for the Partytrack install tracker: start only logs.
using UnityEngine;

public static class Partytrack
{
	public static void start(int appId, string appKey)
	{
		Debug.Log("Partytrack.start " + appId);
	}
}

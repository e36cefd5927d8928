// Stand-in for the iTween tweening library: MoveTo jumps to its end when its time has passed and
// then sends its oncomplete message, as the tween would at its end.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class iTween
{
	static readonly List<iTween> running = new List<iTween>();

	GameObject target;

	public static Hashtable Hash(params object[] args)
	{
		var table = new Hashtable();
		for (int i = 0; i + 1 < args.Length; i += 2) table[args[i]] = args[i + 1];
		return table;
	}

	public static void MoveTo(GameObject target, Hashtable args)
	{
		var tween = new iTween { target = target };
		running.Add(tween);
		float time = args.Contains("time") ? Convert.ToSingle(args["time"]) : 1f;
		UnityEngine.StandIn.Player.Delay(time, () =>
		{
			if (!running.Remove(tween) || target == null) return;
			var p = target.transform.position;
			if (args.Contains("x")) p.x = Convert.ToSingle(args["x"]);
			if (args.Contains("y")) p.y = Convert.ToSingle(args["y"]);
			if (args.Contains("z")) p.z = Convert.ToSingle(args["z"]);
			target.transform.position = p;
			var message = args["oncomplete"] as string;
			var receiver = args["oncompletetarget"] as GameObject ?? target;
			if (message != null && receiver != null) receiver.SendMessage(message, args["oncompleteparams"], SendMessageOptions.DontRequireReceiver);
		});
	}

	public static int Count(GameObject target)
	{
		return running.Count(t => t.target == target);
	}

	public static void Stop(GameObject target)
	{
		running.RemoveAll(t => t.target == target);
	}
}
